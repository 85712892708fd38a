using UnityEngine;

namespace Tools
{
    /// <summary>
    /// This script has to be put on a GameObject that has an AudioSource a callback is set to play this sound.
    /// </summary>
    public class PlaySoundOnPhysicsEvent : MonoBehaviour
    {
        /// <summary>
        /// Flags, so one component can react to several events, for example OnTriggerEnter |
        /// OnTriggerExit.
        /// </summary>
        [System.Flags]
        public enum EventName
        {
            OnCollisionEnter  = 1 << 0,
            OnCollisionExit   = 1 << 1,
            OnCollisionStay   = 1 << 2,
            OnTriggerEnter    = 1 << 3,
            OnTriggerExit     = 1 << 4,
            OnTriggerStay     = 1 << 5,
        }

        /// <summary>
        /// With no flags set, nothing ever plays.
        /// </summary>
        public EventName Events;

        /// <summary>
        /// Needs an AudioSource on the same GameObject. Plays nothing while
        /// WelriTra.SoundControl.SoundOn is false. Play restarts a clip that is already playing.
        /// </summary>
        void TryPlay(EventName eventName)
        {
            // This is how you test if a flag is set in eventName
            if ((Events & eventName) != 0)
            {
                if (WelriTra.SoundControl.SoundOn)
                    GetComponent<AudioSource>().Play();
            }
        }

        void OnCollisionEnter(Collision collision)
        {
            TryPlay(EventName.OnCollisionEnter);
        }

        /// <summary>
        /// 2D and 3D callbacks map to the same flag, so one setting covers both physics systems.
        /// </summary>
        void OnCollisionEnter2D(Collision2D collision)
        {
            TryPlay(EventName.OnCollisionEnter);
        }

        void OnCollisionExit(Collision collisionInfo)
        {
            TryPlay(EventName.OnCollisionExit);
        }

        void OnCollisionExit2D(Collision2D collisionInfo)
        {
            TryPlay(EventName.OnCollisionExit);
        }

        /// <summary>
        /// Stay callbacks fire every physics step while contact lasts, so the clip restarts each
        /// step.
        /// </summary>
        void OnCollisionStay(Collision collisionInfo)
        {
            TryPlay(EventName.OnCollisionStay);
        }

        void OnCollisionStay2D(Collision2D collisionInfo)
        {
            TryPlay(EventName.OnCollisionStay);
        }

        void OnTriggerEnter(Collider other)
        {
            TryPlay(EventName.OnTriggerEnter);
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            TryPlay(EventName.OnTriggerEnter);
        }

        void OnTriggerExit(Collider other)
        {
            TryPlay(EventName.OnTriggerExit);
        }

        void OnTriggerExit2D(Collider2D other)
        {
            TryPlay(EventName.OnTriggerExit);
        }

        void OnTriggerStay(Collider other)
        {
            TryPlay(EventName.OnTriggerStay);
        }

        void OnTriggerStay2D(Collider2D other)
        {
            TryPlay(EventName.OnTriggerStay);
        }

    }
}
