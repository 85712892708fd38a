/*
 * Drives a RectTransform's uniform local scale along an animation curve over _duration. Time is
 * unscaled time multiplied by the debug animation time scale. StartNew fills the fields and starts
 * the tween. ShouldEnd compares elapsed time with _duration, Evaluate samples the curve at elapsed
 * time over _duration, and Finish snaps the scale to the curve's value at 1.
 */
using UnityEngine;

public class ScaleTween : TweenAnimation {

	[SerializeField]
	protected AnimationCurve _scaleCurve;
	
	protected RectTransform _transform;
	protected float _startTime;
	protected float _duration;

	protected ScaleTween(MonoBehaviour behaviour) : base(behaviour) {}

	public override void Start () {
		_startTime = Time.unscaledTime * WelriTra.DebugOptions.AnimationTimeScale;
		base.Start();
	}

	protected override bool ShouldEnd() {
		return Time.unscaledTime * WelriTra.DebugOptions.AnimationTimeScale - _startTime >= _duration;
	}

	protected override void Finish () {
		_transform.localScale = Vector3.one * _scaleCurve.Evaluate(1);
		base.Finish();
	}

	protected override void Evaluate (float deltaTime) {
		float time = Time.unscaledTime * WelriTra.DebugOptions.AnimationTimeScale - _startTime;
		// The curve is read at normalised time, so 0.3 elapsed of a 0.6 duration samples it at
		// 0.5.
		_transform.localScale = Vector3.one * _scaleCurve.Evaluate(time / _duration);
	}

	public static ScaleTween StartNew(MonoBehaviour behaviour, RectTransform transform, AnimationCurve scaleCurve, float duration, System.Action callback = null) {
		ScaleTween tween = new ScaleTween(behaviour);
		tween._transform = transform;
		tween._scaleCurve = scaleCurve;
		tween._duration = duration;
		tween._callback = callback;
		tween.Start();
		return tween;
	}
}
