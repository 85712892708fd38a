/*
 * Eases a UI bar's width each frame toward a clamped 0–1 target, using the width the bar has at
 * Start as full size.
 */
using UnityEngine;

public class ProgressBar : MonoBehaviour {
	[Tooltip("The bar should be at it's max size at initialization time (max size in the scene).")]
	[SerializeField]
	RectTransform _bar;
	float _fullWidth;

	[Range(0f, 1f)]
	[SerializeField]
	float _target;
	[SerializeField]
	float _minWidth;

	public float Progress {
		get { return _target; }
		set { _target = Mathf.Clamp01(value); }
	}

	void Start() {
		_fullWidth = _bar.rect.width;
		_bar.pivot = new Vector2(0, 0.5f);
	}

	void Update() {
		// Any target above zero maps onto the range from _minWidth to full width: full 200, min 20
		// and target 0.5 give 110, while zero gives an empty bar.
		float width = _target <= 0 ? 0 : (_fullWidth - _minWidth) * _target + _minWidth;

		float current = _bar.rect.width;

		current = Mathf.Lerp (current, width, 0.4f);
		_bar.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, current);
	}
}
