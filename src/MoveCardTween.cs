/*
 * Moves a card RectTransform toward a position or toward another RectTransform through the
 * SmoothDampTween base, and swells its scale in a sine arc while it travels. Start records the
 * distance to cover. Each Evaluate lets the base move the card, then compares the remaining
 * distance with that recorded distance, so the card is at scale 1 at both ends and peaks at 2
 * halfway. The StartNew overloads build the tween and start it at once unless told not to.
 */
using UnityEngine;
using System;

public class MoveCardTween : SmoothDampTween
{
	protected float _totalDistance;

	protected MoveCardTween(MonoBehaviour behaviour, RectTransform transform, RectTransform targetTransform, Vector3 targetPosition, float smoothAmount, float maxSpeed, bool startImmediately, Action callback = null)
		: base(behaviour, transform, targetTransform, targetPosition, smoothAmount, maxSpeed, startImmediately, callback)
	{
	}

	protected override float MinDelta
	{
		get
		{
			return 0.0001f;
		}
	}

	public override void Start()
	{
		// Recorded before the base starts so every later Evaluate has the full distance to divide
		// by; Vector2.Distance ignores z.
		_totalDistance = Vector2.Distance(ShouldUseAnchoredPos ? _transform.anchoredPosition3D : _transform.position, TargetPosCurrent);
		base.Start();
	}

	protected override void Evaluate(float deltaTime)
	{
		base.Evaluate(deltaTime);

		float currentDistance = Vector2.Distance(ShouldUseAnchoredPos ? _transform.anchoredPosition3D : _transform.position, TargetPosCurrent);
		// Goes from 1 at the start to 0 on arrival; a zero start distance counts as arrived.
		float progress = _totalDistance > 0f ? currentDistance / _totalDistance : 0f;

		// Traced by progress: 1 gives sin(π) = 0 and scale 1, 0.5 gives scale 2, 0.25 gives about
		// 1.71, and 0 gives 1 again.
		float scale = 1f + Mathf.Sin(progress * Mathf.PI);

		_transform.localScale = Vector3.one * scale;
	}

	protected override bool ShouldEnd()
	{
		return base.ShouldEnd();
	}

	///<summary>
	///Returns a tween set up to do the animation
	///</summary>
	public static MoveCardTween StartNew(MonoBehaviour behaviour, RectTransform transform, Vector3 targetPosition, 
		float smoothAmount, float maxSpeed = Mathf.Infinity, bool startImmediately = true, Action callback = null)
	{
		return StartNewWithTransformOrPosition(behaviour, transform, null, targetPosition, smoothAmount, maxSpeed, startImmediately, callback);
	}

	public static MoveCardTween StartNew(MonoBehaviour behaviour, RectTransform transform, RectTransform targetRectTransform, 
		float smoothAmount, float maxSpeed = Mathf.Infinity, bool startImmediately = true, Action callback = null)
	{
		if(targetRectTransform == null)
		{
			// Only the RectTransform overload needs a target. The position overload passes a null
			// transform, and its target is then an anchored position.
			throw new ArgumentNullException("targetRectTransform");
		}

		return StartNewWithTransformOrPosition(behaviour, transform, targetRectTransform, Vector3.zero, smoothAmount, maxSpeed, startImmediately, callback);
	}

	private static MoveCardTween StartNewWithTransformOrPosition(MonoBehaviour behaviour, RectTransform transform, RectTransform targetTransform, Vector3 targetPosition, 
		float smoothAmount, float maxSpeed, bool startImmediately, Action callback = null)
	{
		MoveCardTween tween = new MoveCardTween(behaviour, transform, targetTransform, targetPosition, smoothAmount, maxSpeed, startImmediately, callback);
		// Without startImmediately the caller must call Start, which also records the distance;
		// until then _totalDistance is 0 and Evaluate holds the scale at 1.
		if(startImmediately)
			tween.Start();
		return tween;
	}
}
