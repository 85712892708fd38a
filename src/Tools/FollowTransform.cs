/*
 * Copies Target's world position every frame, starting at Start; with no Target the object stays
 * where it is.
 */
using UnityEngine;

namespace Tools
{
    public class FollowTransform : MonoBehaviour
    {
        public Transform Target;


        void Start()
        {
            Update();
        }

        void Update()
        {
            if (Target != null)
            {
                transform.position = Target.position;
            }
        }
    }
}
