/*
 * Pulses the alpha of the active Graphics on this object and its children over unscaled time. It
 * can stop after a set number of cycles, after which alpha stays at 1. Disabling the component
 * also restores alpha to 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
	public class Blink : MonoBehaviour
	{
		[SerializeField]
		private float _duration = 1f;
		[SerializeField]
		private AnimationCurve _curve = AnimationCurve.EaseInOut(0, 0, 1, 1);
		[Header("0 means infinty")]
		[SerializeField]
		private int _repeatIterationCount;

		private float _startTime;
		private Graphic[] _graphics = new Graphic[0];

		public void Restart()
		{
			if (this != null)
			{
				enabled = true;
				_startTime = Time.unscaledTime;
				// Only active Graphics are collected, and only here, so children added or
				// activated later are not pulsed until Restart runs again.
				_graphics = GetComponentsInChildren<Graphic>();
			}
		}

		private void Start()
		{
			Restart();
		}

		private void Update()
		{
			float t = Time.unscaledTime - _startTime;
			// Example: a count of 3 with a duration of 1 stops pulsing after 3 s.
			if (_repeatIterationCount > 0 && t >= _duration * _repeatIterationCount)
			{
				SetAlpha(1f);
				return;
			}

			// Each period maps onto a triangle that goes 0 to 2 and folds back. With a duration of
			// 1, t=0.25 and t=0.75 both evaluate the curve at 0.5.
			float time = 2 * Mathf.Repeat(t / _duration, 1);
			var value = _curve.Evaluate(time <= 1f ? time : 2f - time);
			SetAlpha(value);
		}

		private void SetAlpha(float alpha)
		{
			foreach (var graphic in _graphics)
			{
				Color color = graphic.color;
				color.a = alpha;
				graphic.color = color;
			}
		}

		private void OnDisable()
		{
			SetAlpha(1);
		}
	}
}
