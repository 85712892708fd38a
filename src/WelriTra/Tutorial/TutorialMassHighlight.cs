/*
 * Step action with a serialized CanvasRenderer target; Setup only runs the base TutorialStepAction
 * setup.
 */
using UnityEngine;

namespace WelriTra.Tutorial
{
    public class TutorialMassHighlight : TutorialStepAction
    {
        [SerializeField]
        private CanvasRenderer _highlightTarget;

        private float memorisedDepth = 0;

        public override void Setup()
        {
            base.Setup();
        }

        public override void SetDown()
        {
        }
    }
}
