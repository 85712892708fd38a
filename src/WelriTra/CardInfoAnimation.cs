/*
 * Plays a level-up spin on a card and calls back when it is done. LevelUp stores the callback and
 * starts a coroutine that, for _duration seconds, sets the Y rotation from _speedCurve and the
 * shared material's "_HighlightAmount" from _highlightCurve. The completion action given to the
 * coroutine handler snaps the rotation to _endRotation, clears the highlight and calls the stored
 * callback once. OnEnable and IShowEvent.Show both reset the highlight to 0.
 */
namespace WelriTra
{
	using UnityEngine;

	public class CardInfoAnimation : MonoBehaviour, IShowEvent, IDisplayEvent
	{
		public delegate void OnFinished();

		[SerializeField] private float _duration = 5;
		[SerializeField] private float _endRotation = 3600;
		[SerializeField] private float _maxHighlight = 1;
		[SerializeField] private AnimationCurve _speedCurve;
		[SerializeField] private AnimationCurve _highlightCurve;
		[SerializeField] private float _soundEffectDelay = 0.4f; 

		/// <summary>
		/// This is a Material asset, not a per-renderer instance, so every renderer using it sees
		/// the highlight value.
		/// </summary>
		[SerializeField] private Material _sharedMaterial;
		[SerializeField] private AudioSource _soundEffect;

		private Tools.CoroutineHandler _spinningRoutine;
	
		private OnFinished finishedCallback;

		public void LevelUp(OnFinished onFinishedCallback)
		{
			finishedCallback = onFinishedCallback;
			LevelUpAnimationStart();
		}
		
		public void SkipAnimation()
		{
			if (_spinningRoutine != null)
			{
				// Stops the running handler; Stop is called with false.
				_spinningRoutine.Stop(false);
			}
		}

		private void InvokeCallback()
		{
			if (finishedCallback != null)
			{
				finishedCallback();
			}
			// Cleared after the call, so each stored callback runs at most once.
			finishedCallback = null;
		}

		public void LevelUpAnimationStart()
		{
			// A call made while the spin is still running is ignored.
			if (_spinningRoutine == null || !_spinningRoutine.IsRunning)
			{
				_spinningRoutine = new Tools.CoroutineHandler(this, LevelUpAnimation(), () =>
				{
					var rotation = transform.rotation.eulerAngles;
					rotation.y = _endRotation;
					transform.rotation = Quaternion.Euler(rotation);

					_sharedMaterial.SetFloat("_HighlightAmount", 0);

					InvokeCallback();
				});
				_spinningRoutine.Start();
			}
		}

		private System.Collections.IEnumerator LevelUpAnimation()
		{
			// The sound is scheduled through ExecuteAfterDelay with _soundEffectDelay, which
			// defaults to 0.4.
			this.ExecuteAfterDelay(PlaySoundEffect, _soundEffectDelay);

			var startTime = Time.time;

			// Time.time is scaled game time, so the spin follows the time scale.
			while (Time.time - startTime < _duration)
			{
				var currentTime = Time.time - startTime;

				var currentRotation = transform.rotation.eulerAngles;
				// If the speed curve returns 0.3 at this point, Y becomes 0.3 × 3600 = 1080
				// degrees.
				currentRotation.y = _speedCurve.Evaluate(currentTime / _duration) * _endRotation;
				transform.rotation = Quaternion.Euler(currentRotation);

				_sharedMaterial.SetFloat("_HighlightAmount", _highlightCurve.Evaluate(currentTime / _duration) * _maxHighlight); // white highlight 

				yield return null;
			}
		}

		void IShowEvent.Show()
		{
			_sharedMaterial.SetFloat("_HighlightAmount", 0); // white highlight 
		}

		private void PlaySoundEffect()
		{
			// Nothing plays when no AudioSource is assigned.
			if (_soundEffect != null)
			{
				_soundEffect.Play();
			}
		}

		private void OnEnable()
		{
			_sharedMaterial.SetFloat("_HighlightAmount", 0); // white highlight
		}
	}
}
