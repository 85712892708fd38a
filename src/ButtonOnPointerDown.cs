/*
 * Reacts to a pointer press by playing the AudioSource on the parent object and invoking
 * _onPointerDown, unless an attached Selectable is non-interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class ButtonOnPointerDown : MonoBehaviour, IPointerDownHandler
{
	[SerializeField] private UnityEvent _onPointerDown;
	
	public void OnPointerDown(PointerEventData eventData)
	{
		if (GetComponent<Selectable>() == null
			|| GetComponent<Selectable>() != null && GetComponent<Selectable>().interactable)
		{
			// Needs a parent with an AudioSource.
			transform.parent.GetComponent<AudioSource>().Play();
			_onPointerDown.Invoke();
		}
	}
}
