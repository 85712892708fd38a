/*
 * Base for step behaviours: Setup caches the sibling TutorialStep, and SetDown does nothing by
 * default.
 */
using UnityEngine;

namespace WelriTra.Tutorial
{
	public abstract class TutorialStepAction : MonoBehaviour
	{
		protected TutorialStep _step;

		public virtual void Setup()
		{
			_step = GetComponent<TutorialStep>();
		}

		public virtual void SetDown()
		{
		}
	}
}
