/*
 * Moves a RectTransform toward a goal with Vector3.SmoothDamp, either to a fixed anchored position
 * or toward another RectTransform's world position. The static StartNew overloads build the tween
 * and by default start it, and Start clears the damping velocity before handing off to the base
 * animation. Each Evaluate step advances one frame of damping. ShouldEnd reports arrival once
 * every axis is within MinDelta, and Finish then snaps exactly onto the goal. Whether a target
 * transform was given decides which coordinate space each of these methods uses.
 */
using UnityEngine;

[System.Serializable]
public class SmoothDampTween : TweenAnimation
{
    /// <summary>
    /// Smoothing time passed to SmoothDamp; larger values make the approach to the goal slower.
    /// </summary>
    protected float          _smoothAmount;

    /// <summary>
    /// Speed cap for SmoothDamp; both StartNew overloads default it to Mathf.Infinity, meaning no
    /// cap.
    /// </summary>
    protected float          _maxSpeed;
    protected RectTransform _transform;          // Transform we are animating.

    protected Vector3        _targetAnchoredPos;        // Position we are forcing it to go to.
    protected RectTransform _targetTransform;          // Position we are forcing it to go to.
    protected Vector3        _currentVelocity   = Vector3.zero;    // Used during the damping routine.

    /// <summary>
    /// Per-axis tolerance used by ApproximatelyEqual, in the units of whichever space is being
    /// compared; subclasses may override it.
    /// </summary>
    protected virtual float MinDelta { get { return 1; } }
    /// <summary>
    /// Reads the target's world position on every access, so a target that moves is followed while
    /// the tween runs.
    /// </summary>
    protected Vector3 TargetPosCurrent
    {
        get { return (_targetTransform != null) ? _targetTransform.position : _targetAnchoredPos; }
    }
    protected bool ShouldUseAnchoredPos
    {
        get { return _targetTransform == null; }
    }

    protected SmoothDampTween(MonoBehaviour behaviour, RectTransform transform, RectTransform targetTransform, Vector3 targetPosition, float smoothAmount, float maxSpeed, bool startImmediately, System.Action callback = null)
        : base(behaviour)
    {
        _transform = transform;
        _targetAnchoredPos = targetPosition;
        _targetTransform = targetTransform;

        _smoothAmount = smoothAmount;
        _maxSpeed = maxSpeed;
        _callback = callback;
    }

    protected SmoothDampTween()
    {
    }

    public override void Start()
    {
        // Clearing the velocity keeps a restarted tween from inheriting speed left over from its
        // previous run.
        _currentVelocity = Vector3.zero;
        base.Start(); // call this last
    }

    protected override void Evaluate(float deltaTime)
    {
        if (ShouldUseAnchoredPos)
            _transform.anchoredPosition3D = Vector3.SmoothDamp(_transform.anchoredPosition3D, _targetAnchoredPos, ref _currentVelocity, _smoothAmount, _maxSpeed, deltaTime);
        else
            _transform.position = Vector3.SmoothDamp(_transform.position, TargetPosCurrent, ref _currentVelocity, _smoothAmount, _maxSpeed, deltaTime);
    }

    // Start will call this to know when to stop.
    protected override bool ShouldEnd()
    {
        if (ShouldUseAnchoredPos)
            return ApproximatelyEqual(_transform.anchoredPosition3D, _targetAnchoredPos);
        return ApproximatelyEqual(_transform.position, _targetTransform.position);
    }

    protected override void Finish()
    {
        if (ShouldUseAnchoredPos)
            _transform.anchoredPosition3D = _targetAnchoredPos;
        else
            _transform.position = _targetTransform.position;

        base.Finish();
    }

    /// <summary>
    /// With MinDelta 1, (0.4, -0.9, 0) counts as equal to the origin, while (1, 0, 0) does not
    /// because the comparison is strict.
    /// </summary>
    bool ApproximatelyEqual(Vector3 a, Vector3 b)
    {
        return Mathf.Abs(a.x - b.x) < MinDelta
        && Mathf.Abs(a.y - b.y) < MinDelta
        && Mathf.Abs(a.z - b.z) < MinDelta;
    }

    public static SmoothDampTween StartNew(MonoBehaviour behaviour, RectTransform transform, Vector3 targetPosition, float smoothAmount, float maxSpeed = Mathf.Infinity, bool startImmediately = true, System.Action callback = null)
    {
        return StartNewWithTransformOrPosition(behaviour, transform, null, targetPosition, smoothAmount, maxSpeed, startImmediately, callback);
    }

    public static SmoothDampTween StartNew(MonoBehaviour behaviour, RectTransform transform, RectTransform targetRectTransform, float smoothAmount, float maxSpeed = Mathf.Infinity, bool startImmediately = true, System.Action callback = null)
    {
        // Without this check a null target would switch the tween to anchored mode and send it
        // toward Vector3.zero.
        if (targetRectTransform == null)
            throw new System.ArgumentNullException("targetRectTransform");
        return StartNewWithTransformOrPosition(behaviour, transform, targetRectTransform, Vector3.zero, smoothAmount, maxSpeed, startImmediately, callback);
    }

    // Using given transform, we Smoothly Damp that transforms position from the start position to the targetPosition.
    private static SmoothDampTween StartNewWithTransformOrPosition(MonoBehaviour behaviour, RectTransform transform, RectTransform targetTransform, Vector3 targetPosition, float smoothAmount, float maxSpeed, bool startImmediately, System.Action callback = null)
    {
        var tween = new SmoothDampTween(behaviour, transform, targetTransform, targetPosition, smoothAmount, maxSpeed, startImmediately, callback);
        if (startImmediately)
            tween.Start();
        return tween;
    }
}
