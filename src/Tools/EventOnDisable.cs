/*
 * Raises OnDisabled each time the component is disabled, which also happens just before it is
 * destroyed.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Tools
{
    public class EventOnDisable : MonoBehaviour
    {
        public UnityEvent OnDisabled = new UnityEvent();

        void OnDisable()
        {
            if (OnDisabled != null)
                OnDisabled.Invoke();
        }
    }
}
