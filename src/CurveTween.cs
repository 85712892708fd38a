using System;
using UnityEngine;

/// <summary>
/// Moves a RectTransform's local position to a target, following a curve over a duration.
/// </summary>
[Serializable]
public class CurveTween : TweenAnimation {

	[SerializeField]
	protected AnimationCurve _curve;

	protected RectTransform _transform;
	protected Vector2 _startPosition;
	protected Vector2 _targetPosition;
	protected float _startTime;
	protected float _duration;

	protected CurveTween() {}

	protected CurveTween(MonoBehaviour behaviour) : base(behaviour) {}

	public override void Start () {
		// The start position is read here, so StartNew sets the transform before calling Start.
		_startPosition = _transform.localPosition;
		// The start time, ShouldEnd and Evaluate all use the same scaled clock. With a scale of 2,
		// a 1-second tween ends after 0.5 real seconds.
		_startTime = Time.unscaledTime * WelriTra.DebugOptions.AnimationTimeScale;
		base.Start();
	}

	protected override bool ShouldEnd() {
		return Time.unscaledTime * WelriTra.DebugOptions.AnimationTimeScale - _startTime >= _duration;
	}

	protected override void Finish () {
		// Snaps to the exact target, since the last Evaluate can stop short of the curve's end.
		SetPosition(_targetPosition);
		base.Finish();
	}

	protected override void Evaluate (float deltaTime) {
		float time = Time.unscaledTime * WelriTra.DebugOptions.AnimationTimeScale - _startTime;
		// Unclamped, so curve values below 0 or above 1 move the transform past the start or the
		// target.
		SetPosition(Vector2.LerpUnclamped(_startPosition, _targetPosition, _curve.Evaluate(time / _duration)));
	}

	void SetPosition(Vector2 position) {
		// Only x and y change. The transform's z is kept.
		_transform.localPosition = new Vector3(position.x, position.y, _transform.localPosition.z);
	}

	public static CurveTween StartNew(MonoBehaviour behaviour, RectTransform transform, Vector2 targetPosition, AnimationCurve curve, float duration, Action callback = null) {
		CurveTween tween = new CurveTween(behaviour);
		tween._transform = transform;
		tween._targetPosition = targetPosition;
		tween._curve = curve;
		tween._duration = duration;
		tween._callback = callback;
		tween.Start();
		return tween;
	}
}
