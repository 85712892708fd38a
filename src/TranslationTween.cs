/*
 * Moves a Transform in a straight line toward a target at a fixed speed, as a TweenAnimation: the
 * base coroutine calls Evaluate each frame until ShouldEnd reports arrival, then Finish runs the
 * callback.
 */
using System;
using UnityEngine;

public class TranslationTween : TweenAnimation
{
	protected Transform _transform;
	protected Vector3 _targetPos;
	protected float _speed;
	protected Action _callback;

	protected TranslationTween(MonoBehaviour behaviour, Transform transform, Vector3 targetPosition,
		float speed, Action callback = null)
		: base(behaviour)
	{
		_transform = transform;
		_targetPos = targetPosition;
		_speed = speed;
		_callback = callback;
	}

	protected TranslationTween(MonoBehaviour behaviour)
	{
	}

	protected override void Evaluate(float deltaTime)
	{
		// MoveTowards never overshoots: with speed 2 and deltaTime 0.5 the step is at most 1 unit,
		// and once the target is within reach it returns the target itself.
		_transform.position = Vector3.MoveTowards(_transform.position, _targetPos, deltaTime * _speed);
	}

	protected override bool ShouldEnd()
	{
		// Because MoveTowards lands exactly on the target, this equality becomes true on the
		// arrival frame and ends the loop.
		return _transform.position == _targetPos;
	}

	protected override void Finish()
	{
		base.Finish();
		if (_callback != null)
		{
			_callback();
		}
	}

	/// <summary>
	/// With startImmediately false, nothing moves until the caller calls Start on the returned
	/// tween.
	/// </summary>
	public static TranslationTween StartNew(MonoBehaviour behaviour, Transform transform, Vector3 targetPosition,
		float speed, bool startImmediately = true, Action callback = null)
	{
		var result = new TranslationTween(behaviour, transform, targetPosition, speed, callback);
		if (startImmediately)
		{
			result.Start();
		}
		return result;
	}
}
