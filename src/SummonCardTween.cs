/*
 * A SmoothDampTween that also drives an AnimateHighlightShader on the moved card. It measures the
 * distance to the target when it starts, then each step turns the remaining distance into a
 * progress fraction and feeds it through _highlightCurve. Start must run before Evaluate, because
 * Evaluate divides by the distance recorded there.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SummonCardTween : SmoothDampTween
{
	protected AnimationCurve	_highlightCurve;
	protected float				_totalDistance;

	protected SummonCardTween(MonoBehaviour behaviour, RectTransform transform, Vector3 targetPosition, float smoothAmount, float maxSpeed, bool startImmediately, AnimationCurve highlightCurve, Action callback = null)
	{
		_behaviour		= behaviour;
		_transform		= transform;
		_targetAnchoredPos	= targetPosition;
		_smoothAmount	= smoothAmount;
		_maxSpeed		= maxSpeed;
		_callback		= callback;
		_highlightCurve	= highlightCurve;
	}

	public override void Start()
	{
		// Recorded before base.Start so the distance is taken from the starting position.
		_totalDistance	= DistanceToTarget();
		base.Start();
	}

	protected override void Evaluate(float deltaTime)
	{
		base.Evaluate(deltaTime);

		var currentDist	= DistanceToTarget();
		// Progress from 0 at the start toward 1 at the target: with a total of 200 and 50 left, 1
		// - 50/200 = 0.75.
		var percentDist	= 1 - currentDist/_totalDistance;
		// The RectTransform must carry an AnimateHighlightShader.
		_transform.GetComponent<AnimateHighlightShader>().Set(_highlightCurve.Evaluate(percentDist));
	}

	private float DistanceToTarget()
	{
		return Vector3.Distance(_transform.anchoredPosition3D, _targetAnchoredPos);
	}

	public static SummonCardTween StartNew(MonoBehaviour behaviour, RectTransform transform, Vector3 targetPosition, float smoothAmount, AnimationCurve highlightCurve, float maxSpeed = float.PositiveInfinity, bool startImmediately = true, Action callback = null, bool realTime = false)
	{
		var tween = new SummonCardTween(behaviour, transform, targetPosition, smoothAmount, maxSpeed, startImmediately, highlightCurve, callback);
		// Set before Start so the first step uses the chosen time mode.
		tween._realTime = realTime;
		if (startImmediately)
		{
			tween.Start();
		}
		return tween;
	}
}
