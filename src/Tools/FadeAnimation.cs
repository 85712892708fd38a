/*
 * Fades the alpha of a Graphic, and optionally of all its child Graphics, from the alpha it had at
 * Start to a target value over unscaled time. Play or PlayWithDelay sets a start time. Update then
 * interpolates along the curve each frame. When the fade ends, Update clears the start time, fires
 * Done and can remove the component. Animate adds and configures a one-shot instance from code.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Tools
{
	[RequireComponent(typeof(Graphic))]
	public class FadeAnimation : MonoBehaviour
	{
		[SerializeField]
		private float _alpha;

		[SerializeField]
		private float _duration = 1f;

		[SerializeField]
		private bool _animateChildren;

		[SerializeField]
		private AnimationCurve _curve = AnimationCurve.EaseInOut(0, 0, 1, 1);

		[SerializeField]
		private bool _playOnStart;

		[SerializeField]
		private float _playOnStartDelay = 0;

		[SerializeField]
		private bool _autoDestroy = false;

		private Graphic[] _graphics;

		private float _startAlpha;

		/// <summary>
		/// Zero means idle. A positive value is the unscaled time at which the fade begins, so a
		/// delay just moves that time into the future.
		/// </summary>
		private float _startTime;

		public UnityEvent Done = new UnityEvent();

		public void Play()
		{
			PlayWithDelay(0);
		}

		public void PlayWithDelay(float delay)
		{
			if (this != null)
			{
				_startTime = Time.unscaledTime + delay;
			}
		}

		public static void Animate(GameObject goToAnim, float alpha, float duration, float delay = 0, bool selfDestroy = false, System.Action doneCallback = null)
		{
			FadeAnimation anim = goToAnim.AddComponent<FadeAnimation>();
			anim._playOnStart = false;
			anim._alpha = alpha;
			anim._duration = duration;
			// The component is removed when the fade finishes, whatever selfDestroy says.
			// selfDestroy instead decides whether the whole GameObject is destroyed.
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
			var graphic = GetComponent<Graphic>();
			// The start alpha is read once from this object's own Graphic, so child Graphics also
			// fade from that value rather than from their own.
			_startAlpha = graphic.color.a;
			if (_animateChildren)
			{
				_graphics = GetComponentsInChildren<Graphic>(true); // We need to include disabled elements if we want this to work at all.
			}
			else
			{
				_graphics = new[] { graphic };
			}

			if (_playOnStart)
			{
				PlayWithDelay(_playOnStartDelay);
			}
		}

		// Update is called once per frame
		private void Update()
		{
			if (_startTime > 0 && Time.unscaledTime - _startTime > 0)
			{
				// Example: with a duration of 2, at 0.5 s after the start t is 0.25, and the curve
				// value at 0.25 picks the point between the start alpha and the target. A duration
				// of 0 gives infinity, which clamps to 1, so the fade ends in one frame.
				float t = Mathf.Clamp01((Time.unscaledTime - _startTime) / _duration);
				float value = Mathf.Lerp(_startAlpha, _alpha, _curve.Evaluate(t));
				SetAlpha(value);
				if (t >= 1f)
				{
					// Reset before Done fires, so the fade stops repeating until Play sets a new
					// start time.
					_startTime = 0f;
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

		private void SetAlpha(float alpha)
		{
			foreach (Graphic graphic in _graphics)
			{
				if (graphic != null)
				{
					Color color = graphic.color;
					color.a = alpha;
					graphic.color = color;
				}
			}
		}
	}
}
