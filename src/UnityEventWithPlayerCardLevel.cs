/*
 * Serializable UnityEvent taking a PlayerCardLevel, so it can show in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

using WelriTra.Data;

[System.Serializable]
public class UnityEventWithPlayerCardLevel : UnityEvent< PlayerCardLevel >
{
}
