/*
 * Serializable UnityEvent taking a Vector3, so it can show in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class UnityEventWithVector3 : UnityEvent< Vector3 >
{
}
