/*
 * Serializable UnityEvent taking a bool, so it can show in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class UnityEventWithBool : UnityEvent< bool >
{
}
