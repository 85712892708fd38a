/*
 * Destroys the whole game object once its ParticleSystem has stopped emitting and has no live
 * particles left, so finished effects remove themselves.
 */
using UnityEngine;

namespace Tools
{
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleSystemAutoDestroy : MonoBehaviour
    {
        private ParticleSystem particuleSystem;

        void Start()
        {
            particuleSystem = GetComponent<ParticleSystem>();
        }

        void Update()
        {
            if(particuleSystem != null && !particuleSystem.IsAlive())
            {
                Destroy(gameObject);
            }
        }
    }
}
