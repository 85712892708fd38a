/*
 * Slides the button horizontally with a SmoothDampTween, to x = -100 to show it and x = 300 to
 * hide it, keeping y and z.
 */
using UnityEngine;

public class ButtonSettingsMenu : MonoBehaviour
{
	private SmoothDampTween	_tween;

	private float	_outXPos = 300f;
	private float	_startPos = -100f;

	public void ShowButton()
	{
		HideOrShowButton(true);
	}

	public void HideButton()
	{
		HideOrShowButton(false);
	}

	public void HideOrShowButton(bool show)
	{
		gameObject.SetActive(true);

		var pos	= GetComponent<RectTransform>().anchoredPosition3D;
		pos.x	= show ? _startPos : _outXPos;

		// Any running tween is wrapped to its end first, so the new one starts from a settled
		// position.
		if (_tween != null)
		{
			_tween.WrapToEnd();
		}

		_tween		= SmoothDampTween.StartNew(this, GetComponent<RectTransform>(), pos, 0.1f, float.PositiveInfinity, true, null);
	}
}
