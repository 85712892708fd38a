/*
 * Scales a transform from its local scale at Start up to a multiple of it over unscaled time. Play
 * or PlayWithDelay sets a start time. Update fires Starting on the first running frame,
 * interpolates the factor along the curve, and at the end clears the start time, fires Done and
 * can remove the component. Animate reuses an existing instance or adds one and configures it for
 * a single run.
 */
using System;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Tools
{
	public class ScaleAnimation : MonoBehaviour
	{
		[SerializeField]
		private float _scale = 2;

		[SerializeField]
		private float _duration = 1f;

		[SerializeField]
		private AnimationCurve _curve = AnimationCurve.EaseInOut(0, 0, 1, 1);

		[SerializeField]
		private bool _playOnStart = false;

		[SerializeField]
		private float _playOnStartDelay = 0;

		[SerializeField]
		private bool _autoDestroy = false;

		/// <summary>
		/// Captured once in Start, and every frame's scale is this value times the factor. Example:
		/// a start of (2,2,2) with _scale 2 ends at (4,4,4).
		/// </summary>
		private Vector3 _startLocalScale;

		public float Duration => _duration;

		private float _startTime;

		public UnityEvent Done = new UnityEvent();
		public UnityEvent Starting = new UnityEvent();

		/// <summary>
		/// Never set back to true, so Starting fires only on the first run of each component
		/// instance.
		/// </summary>
		private bool _starting = true;

		public void Play()
		{
			if (this != null)
			{
				PlayWithDelay(0);
			}
		}

		public void PlayWithDelay(float delay)
		{
			if (this != null)
			{
				_startTime = Time.unscaledTime + delay;
			}
		}

		public static void Animate(GameObject goToAnim, float scale, float duration, float delay = 0, bool selfDestroy = false, Action doneCallback = null)
		{
			ScaleAnimation anim = goToAnim.GetComponent<ScaleAnimation>();
			if (anim == null)
			{
				anim = goToAnim.AddComponent<ScaleAnimation>();
			}

			anim._playOnStart = false;
			anim._scale = scale;
			anim._duration = duration;
			// The component is always removed when the run finishes. selfDestroy only decides
			// whether the GameObject is destroyed too.
			anim._autoDestroy = true;

			anim._startTime = Time.unscaledTime + delay;
			if (selfDestroy || doneCallback != null)
			{
				UnityEventHelpers.SafeCreate(ref anim.Done).AddListener(() =>
				{
					if (selfDestroy && goToAnim != null)
					{
						Destroy(goToAnim);
					}

					if (doneCallback != null)
					{
						doneCallback();
					}
				});
			}
		}

		// Use this for initialization
		private void Start()
		{
			_startLocalScale = transform.localScale;

			if (_playOnStart)
			{
				PlayWithDelay(_playOnStartDelay);
			}
		}

		// Update is called once per frame
		private void Update()
		{
			float t = Time.unscaledTime - _startTime;
			// Zero means idle. A start time that is still ahead (a pending delay) gives a
			// non-positive t and is skipped.
			if (_startTime > 0 && t > 0)
			{
				if (_starting)
				{
					_starting = false;

					if (Starting != null)
					{
						Starting.Invoke();
					}
				}

				t = Mathf.Clamp01((Time.unscaledTime - _startTime) / _duration);
				// The factor runs from 1 to _scale, so a curve value of 0 leaves the original
				// scale.
				float value = Mathf.Lerp(1, _scale, _curve.Evaluate(t));
				transform.localScale = value * _startLocalScale;

				if (t >= 1f)
				{
					_startTime = 0;

					if (Done != null)
					{
						Done.Invoke();
					}

					if (_autoDestroy)
					{
						Destroy(this);
					}
				}
			}
		}
	}
}
