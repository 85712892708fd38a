/*
 * Animates a popup when the displayer sends show or hide events. Showing fades its canvas group
 * from 0 to 1 and plays a scale tween along a curve. With the default curve, the scale starts at
 * 20% and grows to full over the duration. Hiding stops click blocking at once, tells children the
 * hide has started, and fades alpha to 0. The object is deactivated only when that fade completes.
 * Disabling the object jumps any scale tween to its end.
 */
using Mathf = UnityEngine.Mathf;
using Time = UnityEngine.Time;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System;
using System.Collections;
using Tools;
using WelriTra;

[RequireComponent(typeof(CanvasGroup))]
public class PopupTransition : MonoBehaviour, IShowEvent, IHideEvent
{
    [SerializeField] protected float _duration = 0.2f;
    [SerializeField] protected AnimationCurve _scaleCurve = AnimationCurve.Linear(0,0.2f, 1,1);

    protected CanvasGroup _canvasGroup;
    protected CoroutineHandler _fadeRoutine;

    protected virtual void In()
    {
        _canvasGroup.alpha = 0;
        _canvasGroup.blocksRaycasts = true;

        // A fade-out still running is stopped without its end, which would deactivate the popup
        // being shown again.
        _fadeRoutine.SafeStop(true);
        // The completion action sets alpha to 1 so the popup is fully opaque even if the fade is
        // stopped later with its end run.
        _fadeRoutine = new CoroutineHandler(this, FadeBackground(1, _duration), () => { _canvasGroup.alpha = 1; }).Start();

        _scaleTween.SafeWrapToEnd();
        _scaleTween = ScaleTween.StartNew(this, GetComponent<RectTransform>(), _scaleCurve, _duration);
    }

    protected virtual void Out()
    {
        _canvasGroup.blocksRaycasts = false;

        // A fade-in still running is stopped before fading out from the current alpha.
        _fadeRoutine.SafeStop();

        DisplayEvents.CallInChildren<IHideStartedEvent>(transform);
        _fadeRoutine = new CoroutineHandler(this, FadeBackground(0, _duration), () => { gameObject.SetActive(false); }).Start();
    }
    
    protected IEnumerator FadeBackground(float toAlpha, float duration, Action callback = null)
    {
        while (_canvasGroup.alpha != toAlpha)
        {
            _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, toAlpha, Time.unscaledDeltaTime * DebugOptions.AnimationTimeScale * (1 / duration));
            yield return null;
        }
    }

    protected void SetScale(float scale)
    {
        transform.localScale = Vector3.one*scale;
    }

    protected ScaleTween _scaleTween;
    protected void OnDisable()
    {
        _scaleTween.SafeWrapToEnd();
    }

    protected void Awake()
    {
        // Cached once. The fade and show logic assume the required CanvasGroup is present.
        if (_canvasGroup == null)
            _canvasGroup = GetComponent<CanvasGroup>();
    }

    void IHideEvent.Hide() {
        Out();
    }

    void IShowEvent.Show() {
        In();
    }
}
