/*
 * Removes itself from its game object when Start runs, on the first frame it is active.
 */
using UnityEngine;

namespace Tools
{
    public class DisableInEditorPlayMode : MonoBehaviour
    {
        public Behaviour[] Components;
        public bool SelfDestroyGameObject = true;

        void Start()
        {
            Destroy(this);
        }
    }
}
