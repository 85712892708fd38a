/*
 * Plays enemy sound effects. Each public method passes one clip assigned in the inspector, with
 * its field name, to the shared Play helper. Play hands the clip to the game's positional playback
 * at this object's transform.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace WelriTra
{
    public class EnemySounds : MonoBehaviour
    {
        public AudioClip WallCollisionSound;
        public AudioClip HitEnemyNoDamageSound;
        public AudioClip HitEnemyWithDamagesSound;
        public AudioClip DieSound;
        public AudioClip ProjectileShotSound;

        public void PlayWallCollisionSound() { Play(WallCollisionSound, nameof(WallCollisionSound)); }

        public void PlayHitEnemyNoDamageSound() { Play(HitEnemyNoDamageSound, nameof(HitEnemyNoDamageSound)); }
        public void PlayHitEnemyWithDamagesSound() { Play(HitEnemyWithDamagesSound, nameof(HitEnemyWithDamagesSound)); }

        public void PlayDieSound() { Play(DieSound, nameof(DieSound)); }
        public void PlayProjectileShotSound() { Play(ProjectileShotSound, nameof(ProjectileShotSound)); }

        /// <summary>
        /// A missing clip is not an error: Play logs a warning naming the field and this
        /// GameObject, then plays nothing.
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
