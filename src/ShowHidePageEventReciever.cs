/*
 * Forwards four page lifecycle calls to UnityEvents assigned in the inspector, so show, hide,
 * show-finished and hide-started reactions can be wired there. The interfaces are implemented
 * explicitly, so callers reach these only through an interface reference, and unassigned events
 * are skipped.
 */
using UnityEngine;
using UnityEngine.Events;

public class ShowHidePageEventReciever : MonoBehaviour, IShowEvent, IHideEvent, IShowFinishedEvent, IHideStartedEvent 
{
	[SerializeField] private UnityEvent _onShowPage;
	[SerializeField] private UnityEvent _onHidePage;
	[SerializeField] private UnityEvent _onShowFinishedEvent;
	[SerializeField] private UnityEvent _onHideStartedEvent;

	void IShowEvent.Show()
	{
		if (_onShowPage != null)
		{
			_onShowPage.Invoke();
		}
	}

	void IHideEvent.Hide()
	{
		if (_onHidePage != null)
		{
			_onHidePage.Invoke();
		}
	}

	void IShowFinishedEvent.ShowFinished()
	{
		if (_onShowFinishedEvent != null)
		{
			_onShowFinishedEvent.Invoke();
		}
	}

	void IHideStartedEvent.HideStarted()
	{
		if (_onHideStartedEvent != null)
		{
			_onHideStartedEvent.Invoke();
		}
	}
}
