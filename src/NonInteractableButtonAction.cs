/*
 * Runs a serialized event when the pointer clicks the Button on this object while that button is
 * not interactable, so disabled buttons can still respond.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class NonInteractableButtonAction : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    UnityEvent onUninteractableClick;
    Button _target;

    void Awake()
    {
        _target = GetComponent<Button>();
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        if (!_target.interactable)
        {
            onUninteractableClick.Invoke();
        }
    }
}
