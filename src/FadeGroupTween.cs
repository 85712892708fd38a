/*
 * Fades a CanvasGroup's alpha along an AnimationCurve over a set duration, stepped by the
 * TweenAnimation base through ShouldEnd, Evaluate and Finish. Time is unscaled time multiplied by
 * the debug animation time scale, so Time.timeScale does not slow it. Both static factories set
 * the group, curve, duration and callback, then call Start.
 */
using System;
using UnityEngine;

public class FadeGroupTween : TweenAnimation
{
	/// <summary>
	/// Protected, so instances come only from StartNew or StartNewLazy.
	/// </summary>
	protected FadeGroupTween(MonoBehaviour behaviour) : base(behaviour)
	{
	}

	public override void Start()
	{
		// The start time uses the same scaled units as ShouldEnd and Evaluate. With a scale of 2
		// and a duration of 1, the tween ends after half a real second.
		this._startTime = Time.unscaledTime * WelriTra.DebugOptions.AnimationTimeScale;
		base.Start();
	}

	protected override bool ShouldEnd()
	{
		return Time.unscaledTime * WelriTra.DebugOptions.AnimationTimeScale - this._startTime >= this._duration;
	}

	protected override void Finish()
	{
		// Snaps to the curve's end value, because the last Evaluate may have run at a fraction
		// below 1.
		this._canvasGroup.alpha = this._opacityCurve.Evaluate(1f);
		base.Finish();
	}

	protected override void Evaluate(float deltaTime)
	{
		float elapsed = Time.unscaledTime * WelriTra.DebugOptions.AnimationTimeScale - this._startTime;
		this._canvasGroup.alpha = this._opacityCurve.Evaluate(elapsed / this._duration);
	}

	public static FadeGroupTween StartNew(MonoBehaviour behaviour, CanvasGroup canvasGroup, AnimationCurve opacityCurve, float duration, Action callback = null)
	{
		FadeGroupTween tween = new FadeGroupTween(behaviour)
		{
			_canvasGroup = canvasGroup,
			_opacityCurve = opacityCurve,
			_duration = duration,
			_callback = callback
		};
		tween.Start();
		return tween;
	}

	/// <summary>
	/// A non-null tween is reused: its settings are overwritten and Start runs again, which resets
	/// the start time.
	/// </summary>
	public static FadeGroupTween StartNewLazy(FadeGroupTween tween, MonoBehaviour behaviour, CanvasGroup canvasGroup, AnimationCurve opacityCurve, float duration, Action callback = null)
	{
		if (tween == null)
		{
			tween = new FadeGroupTween(behaviour);
		}
		tween._canvasGroup = canvasGroup;
		tween._opacityCurve = opacityCurve;
		tween._duration = duration;
		tween._callback = callback;
		tween.Start();
		return tween;
	}

	[SerializeField]
	protected CanvasGroup _canvasGroup;

	[SerializeField]
	protected AnimationCurve _opacityCurve;

	protected float _startTime;

	protected float _duration;
}
