/*
 * Serializable UnityEvent taking an int, so it can show in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class UnityEventWithInt : UnityEvent< int >
{
}
