using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Toggle))]
public class ToggleSwapSprite : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    Sprite _selectedSprite;

    Toggle _toggle;

    void Awake()
    {
        _toggle = GetComponent<Toggle>();
        _toggle.onValueChanged.AddListener(ToggleUpdate);
    }


    /// <summary>
    /// A null override makes the image show its own sprite again.
    /// </summary>
    public void ToggleUpdate(bool selected)
    {
        _toggle.image.overrideSprite = selected ? _selectedSprite : null;
    }

    /// <summary>
    /// Shows the selected sprite as soon as the pointer goes down, before the click changes the
    /// toggle value.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        _toggle.image.overrideSprite = _selectedSprite;
    }

    /// <summary>
    /// Shows the toggle's value again when the pointer is lifted; a click that follows changes it.
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        ToggleUpdate(_toggle.isOn);
    }



}
