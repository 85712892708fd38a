/*
 * Serializable UnityEvent taking a string, so it can show in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class UnityEventWithString : UnityEvent< string >
{
}
