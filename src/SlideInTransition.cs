/*
 * On Show, snaps to _outPosition and tweens back to the resting local position over 1.3 seconds
 * along the curve; Hide jumps that tween to its end.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SlideInTransition : MonoBehaviour, IShowEvent, IHideEvent, IDisplayEvent
{
	[SerializeField] private Vector2 _outPosition;
	[SerializeField] private CurveTween _transitionTween;
	[SerializeField] private AnimationCurve _animationCurve;

	private Vector2 _inPosition;
	private bool _inPosSet = false;

	void IShowEvent.Show()
	{
		// The resting position is taken on the first Show only, so later Shows never record the
		// out position as home.
		if(_inPosSet == false)
		{
			_inPosition = transform.localPosition;
			_inPosSet = true;
		}

		transform.localPosition = _outPosition;
		_transitionTween = CurveTween.StartNew(this, GetComponent<RectTransform>(), _inPosition, _animationCurve, 1.3f);
	}

	void IHideEvent.Hide()
	{
        _transitionTween.WrapToEnd();
    }
}
