using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Fires OnLongPress once when the pointer stays down on this object for durationThreshold
/// seconds; releasing or leaving the object before then cancels it.
/// </summary>
public class LongPressEventTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	public float durationThreshold = 1.0f;

	public UnityEvent OnLongPress = new UnityEvent();

	private bool _isPointerDown;
	private bool _longPressTriggered;
	private float _timePressStarted;

	private void Update()
	{
		// Unscaled time, so a paused game does not stop the press from counting.
		if (_isPointerDown && !_longPressTriggered && Time.unscaledTime - _timePressStarted >= durationThreshold)
		{
			_longPressTriggered = true;
			OnLongPress.Invoke();
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		_timePressStarted = Time.unscaledTime;
		_isPointerDown = true;
		_longPressTriggered = false;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		_isPointerDown = false;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		_isPointerDown = false;
	}
}
