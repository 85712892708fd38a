/*
 * Serializable UnityEvent taking a GameObject, so it can show in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class UnityEventWithGameObject : UnityEvent< GameObject >
{
}
