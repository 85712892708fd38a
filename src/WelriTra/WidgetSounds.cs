/*
 * Plays one triggered-sound clip at this object's position through the game's shared playback. If
 * no clip is assigned, it logs a warning naming the field and the object instead.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace WelriTra
{
    public class WidgetSounds : MonoBehaviour
    {
        public AudioClip TriggeredSound;

        public void PlayTriggeredSound() { Play(TriggeredSound, nameof(TriggeredSound)); }

        private void Play(AudioClip clip, string fieldName)
        {
            if (clip == null)
                Debug.LogWarning($"No clip to play for {fieldName} on {name}");
            else
                Game.Instance.PlayClipAtPosition(clip, transform);
        }
    }
}
