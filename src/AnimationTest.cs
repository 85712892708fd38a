/*
 * Test component that, one second after Start, launches a smooth-damp move toward targetPos and a
 * curve-driven scale tween on its own RectTransform.
 */
using UnityEngine;

public class AnimationTest : MonoBehaviour
{
	public Vector3 targetPos;
	public AnimationCurve scaleCurve = AnimationCurve.Linear(1f, 1f, 0f, 0f);
	private SmoothDampTween _smoothDampTween;
	private ScaleTween _scaleTween;

	void Start ()
	{
		// Both delayed actions use the same 1f delay, so the two tweens begin on the same frame
		// and run together.
		this.ExecuteAfterDelay(() =>
		{
			_smoothDampTween = SmoothDampTween.StartNew(this, GetComponent<RectTransform>(), targetPos, 0.5f, float.PositiveInfinity, true, () => print("Hello dwarfs!"));
		}, 1f, false);

		this.ExecuteAfterDelay(() =>
		{
			_scaleTween = ScaleTween.StartNew(this, GetComponent<RectTransform>(), scaleCurve, 0.5f, null);
		}, 1f, false);
	}
}
