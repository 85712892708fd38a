/*
 * Fades sprites and UI images between invisible and fully visible over FadeDuration seconds of
 * unscaled time, raising events at the start and end. Show and Hide each start a coroutine that
 * writes the alpha to every listed renderer once per frame. When the fade ends, the coroutine can
 * destroy faded-out objects and, if RunOnce is set, removes this component.
 */
using UnityEngine.Assertions;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Tools
{
    public class AnimateVisibilityOnEvent : MonoBehaviour
    {
        public SpriteRenderer[] Sprites;
        public Image[] UiImages;
        public bool DestroyGameObjectsOnZeroAlpha = false;
        public float FadeDuration = 0.5f;
        public bool RunOnce = true;

        public UnityEvent AnimationStarted = new UnityEvent();
        public UnityEvent AnimationFinished = new UnityEvent();

        public void Show()
        {
            StartCoroutine(AnimateAlpha(0f, 1f));
        }

        public void Hide()
        {
            StartCoroutine(AnimateAlpha(1f, 0f));
        }


        static void SetAlpha(SpriteRenderer sprite, float alpha, bool? increasing = null)
        {
            sprite.color = ApplyAlpha(sprite.color, alpha, increasing);
        }

        static void SetAlpha(Image uiElem, float alpha, bool? increasing = null)
        {
            uiElem.color = ApplyAlpha(uiElem.color, alpha, increasing);
        }

        static Color ApplyAlpha(Color color, float alpha, bool? increasing)
        {
            // When a direction is given, alpha only moves that way: while fading in from 0 to 1,
            // an element already at 0.8 keeps 0.8 until the lerp passes it.
            if (increasing != null)
                color.a = increasing.Value ? Mathf.Max(color.a, alpha) : Mathf.Min(color.a, alpha);
            else
                color.a = alpha;

            return color;
        }

        IEnumerator AnimateAlpha(float startValue, float endValue)
        {
            if (AnimationStarted != null)
                AnimationStarted.Invoke();

            // A duration no longer than one frame skips the loop and writes the final alpha
            // directly, without the direction clamp.
            if (FadeDuration > Time.unscaledDeltaTime)
            {
                // fading forward or backward
                bool increasing = startValue < endValue;

                float time = 0f;

                while (time < 1f)
                {
                    // Progress is normalised to 0..1. With FadeDuration 0.5 and 0.02 s frames it
                    // grows by 0.04 per frame, taking about 25 frames, and Lerp clamps the last
                    // overshoot to endValue.
                    time += Time.unscaledDeltaTime / FadeDuration;
                    float alpha = Mathf.Lerp(startValue, endValue, time);

                    Sprites.ForEach(s => SetAlpha(s, alpha, increasing));
                    UiImages.ForEach(i => SetAlpha(i, alpha, increasing));

                    yield return null;
                }
            }
            else
            {
                // simply set the target alpha
                Sprites.ForEach(s => SetAlpha(s, endValue));
                UiImages.ForEach(i => SetAlpha(i, endValue));
            }

            if (DestroyGameObjectsOnZeroAlpha && endValue == 0f)
            {
                // Distinct keeps a game object that carries both kinds of renderer from being
                // destroyed twice.
                Sprites.Select(s => s.gameObject).Concat(UiImages.Select(i => i.gameObject)).Distinct().ForEach(go => Destroy(go));
            }

            if (AnimationFinished != null)
                AnimationFinished.Invoke();

            if (RunOnce)
                Destroy(this);
        }
    }
}
