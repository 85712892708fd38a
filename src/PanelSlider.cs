/*
 * Lays a row of panels side by side, one parent width apart, and slides them so the chosen one
 * sits at the origin, fading it in and the rest out. Awake reads the width and makes one
 * position-tween slot and one fade-tween slot per panel. MoveTo finishes whatever tweens are
 * stored and starts new ones in the same slots.
 */
using UnityEngine;

public class PanelSlider : MonoBehaviour
{
	public RectTransform[] _panels;

	public int _startIndex;

	private int _currentPanelIndex;

	private float _width;

    private SmoothDampTween[] currentTweens;

    private FadeGroupTween[] currentFadeTweens;

    private void Awake()
    {
        // The width is read once, so later size changes of the parent do not change the spacing.
        _width = GetComponent<RectTransform>().rect.width;
        currentTweens = new SmoothDampTween[_panels.Length];
        currentFadeTweens = new FadeGroupTween[_panels.Length];
        foreach (RectTransform panel in _panels)
        {
            panel.gameObject.SetActive(true);
        }
    }

	private void OnEnable()
	{
		MoveTo(_startIndex);
		MoveTo(_startIndex);
	}

    public int CurrentPanelIndex { get { return _currentPanelIndex; } set { _currentPanelIndex = value; } }

    public void MoveTo(int panelIndex)
	{
		_currentPanelIndex = panelIndex;

        foreach(SmoothDampTween tween in currentTweens)
            tween.SafeWrapToEnd();

        foreach(FadeGroupTween tween in currentFadeTweens)
            tween.SafeWrapToEnd();

        for (int i = 0; i < _panels.Length; i++)
        {
            RectTransform panel = _panels[i];
            // Offset in widths from the target: with width 800 and panelIndex 1, panel 0 goes to
            // -800, panel 1 to 0 and panel 2 to 800.
            int index = i - panelIndex;
            Vector2 v = new Vector2(_width * index, 0);
            currentTweens[i] = SmoothDampTween.StartNew(this, panel, v, 0.14f, System.Single.PositiveInfinity, true);
            TweenAlpha(panel, i, panelIndex);
        }
	}

    private void TweenAlpha(RectTransform panel, int i, int targetIndex)
    {
        bool selected = i == targetIndex;
        CanvasGroup cg = panel.GetComponent<CanvasGroup>();
        // The fade starts from the group's current alpha, so an interrupted fade goes on without a
        // jump.
        float startValue = cg.alpha;
        float targetValue = selected ? 1 : 0;
        currentFadeTweens[i] = FadeGroupTween.StartNew(this, cg, AnimationCurve.Linear(0, startValue, 1, targetValue), 0.3f);
    }
}
