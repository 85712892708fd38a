/*
 * Fires OnStart once, at the component's first Start, and then removes the component so it never
 * fires again.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Tools
{
    // Destroys itself after calling Start-event
    public class EventOnStart : MonoBehaviour
    {
        public UnityEvent OnStart = new UnityEvent();

        void Start()
        {
            if (OnStart != null)
            {
                OnStart.Invoke();
            }

            Destroy(this);
        }
    }
}
