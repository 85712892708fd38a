/*
 * Plays projectile sound effects, one public method per clip. The methods take no parameters, so
 * each can be hooked up as a listener on a parameterless event. Every method goes through Play,
 * which plays the clip at this object's transform through the game's shared playback.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace WelriTra
{
    public class ProjectileSounds : MonoBehaviour
    {
        public AudioClip WallCollisionSound;
        public AudioClip HitEnemyNoDamageSound;
        public AudioClip HitEnemyWithDamagesSound;
        public AudioClip HitPlayerWithDamagesSound;
        public AudioClip FrozeSound;
        public AudioClip DieSound;
        public AudioClip BonusTriggeredSound;

        public void PlayWallCollisionSound() { Play(WallCollisionSound, nameof(WallCollisionSound)); }

        public void PlayHitEnemyNoDamageSound() { Play(HitEnemyNoDamageSound, nameof(HitEnemyNoDamageSound)); }
        public void PlayHitEnemyWithDamagesSound() { Play(HitEnemyWithDamagesSound, nameof(HitEnemyWithDamagesSound)); }
        public void PlayHitPlayerWithDamagesSound() { Play(HitPlayerWithDamagesSound, nameof(HitPlayerWithDamagesSound)); }

        public void PlayFrozeSound() { Play(FrozeSound, nameof(FrozeSound)); }
        public void PlayDieSound() { Play(DieSound, nameof(DieSound)); }
        public void PlayBonusTriggeredSound() { Play(BonusTriggeredSound, nameof(BonusTriggeredSound)); }

        /// <summary>
        /// fieldName is used only in the warning: a null clip logs which field is empty and on
        /// which object, and nothing is played.
        /// </summary>
        private void Play(AudioClip clip, string fieldName)
        {
            if (clip == null)
                Debug.LogWarning($"No clip to play for {fieldName} on {name}");
            else
                Game.Instance.PlayClipAtPosition(clip, transform);
        }
    }
}
