/*
 * A smooth-damp position tween that also turns the transform from its start rotation to a target
 * rotation in step with the distance already covered. Start records the rotation and the full
 * distance, then runs the base tween. Each Evaluate moves the position first and then sets the
 * rotation from the distance that remains.
 */
using System;
using UnityEngine;

public class SmoothDampWithRotationTween : SmoothDampTween 
{
    protected float _totalDistance;

    protected Quaternion _startRotation; 
    protected Quaternion _targetRotation;

	protected SmoothDampWithRotationTween(MonoBehaviour behaviour, RectTransform transform, Vector3 targetPosition, float smoothAmount, float maxSpeed, bool startImmediately, Quaternion targetRotation, Action callback = null)
	{
		_behaviour = behaviour;
		_transform = transform;
		_targetAnchoredPos = targetPosition;
		_smoothAmount = smoothAmount;
		_maxSpeed = maxSpeed;
		_callback = callback;
        _targetRotation = targetRotation;
    }

	public override void Start()
    {
        // Both are taken before base.Start, so the fraction is measured from where the tween
        // begins.
        _startRotation = _transform.rotation;
        _totalDistance = DistanceToTarget();
        base.Start();
    }

    protected override void Evaluate(float deltaTime)
    {
        base.Evaluate(deltaTime);

        float dist = DistanceToTarget();
        // Fraction covered: total 100 and remaining 25 give 0.75; Quaternion.Lerp clamps it to the
        // 0 to 1 range.
        float lerpAmount = 1f - dist / _totalDistance;
        _transform.rotation = Quaternion.Lerp(_startRotation, _targetRotation, lerpAmount);
    }

    private float DistanceToTarget()
    {
        return Vector3.Distance(_transform.anchoredPosition3D, _targetAnchoredPos);
    }

    public static new SmoothDampWithRotationTween StartNew(MonoBehaviour behaviour, RectTransform transform, Vector3 targetPosition, float smoothAmount, Quaternion targetRotation,  float maxSpeed = Single.PositiveInfinity, bool startImmediately = true, Action callback = null, bool realTime = false)
    {
        var tween = new SmoothDampWithRotationTween(behaviour, transform, targetPosition, smoothAmount, maxSpeed, startImmediately, targetRotation, callback);
        // Set before Start runs, so the flag is in place from the first step.
        tween._realTime = realTime;

        if(startImmediately == true)
        {
            tween.Start();
        }

        return tween;
    }

}
