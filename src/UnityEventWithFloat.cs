/*
 * Serializable UnityEvent taking a float, so it can show in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class UnityEventWithFloat : UnityEvent< float >
{
}
