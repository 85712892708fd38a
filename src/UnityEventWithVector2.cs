/*
 * Serializable UnityEvent taking a Vector2, so it can show in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class UnityEventWithVector2 : UnityEvent< Vector2 >
{
}
