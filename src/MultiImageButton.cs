/*
 * A Button that tints every Graphic under its target graphic's parent, the target itself included,
 * instead of the target alone. DoStateTransition picks the color for the new selection state, and
 * ColorTween cross-fades each cached graphic to it; only the color-tint transition is supported.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class MultiImageButton : Button
{
    #region Fields
    UnityEngine.UI.Graphic[] m_graphics;
    #endregion

    #region Protected Properties
    protected Graphic[] Graphics
    {
        get
        {
            // Filled on first use and then kept, so graphics added under the parent later are not
            // tinted.
            if(m_graphics == null)
            {
                m_graphics = targetGraphic.transform.parent.GetComponentsInChildren<Graphic>();
            }

            return m_graphics;
        }
    }
    #endregion

    #region Public Functions
    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        Color color;
        switch(state)
        {
        case SelectionState.Normal:
            color = colors.normalColor;
            break;
        case SelectionState.Highlighted:
            color = colors.highlightedColor;
            break;
        case SelectionState.Pressed:
            color = colors.pressedColor;
            break;
        case SelectionState.Disabled:
            color = colors.disabledColor;
            break;
        // Any state not listed above falls back to black.
        default:
            color = Color.black;
            break;
        }

        // An inactive button skips the transition entirely, so a non-tint transition throws only
        // once the button is active.
        if(gameObject.activeInHierarchy)
        {
            switch(transition)
            {
            case Transition.ColorTint:
                ColorTween(color * colors.colorMultiplier, instant); 
                break;
            default:
                throw new System.NotSupportedException();
            }
        }
    }
    #endregion

    #region Private Functions
    private void ColorTween(Color targetColor, bool instant)
    {
        // Checked before Graphics is read, because that lookup goes through targetGraphic's
        // transform.
        if(targetGraphic == null)
        {
            return;
        }
        foreach(var g in Graphics)
        {
            // An instant change uses a zero duration; the fade ignores time scale and blends alpha
            // as well.
            g.CrossFadeColor(targetColor, instant ? 0f : colors.fadeDuration, true, true);
        }
    }
    #endregion
}
