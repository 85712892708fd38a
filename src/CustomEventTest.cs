/*
 * Pairs a sender that fires each of the four display events through DisplayEvents.CallInChildren
 * on its own transform with a receiver that logs every event it gets, tagged with its game
 * object's name. Placing receivers under the sender shows in the log which objects each call
 * reaches.
 */
using UnityEngine;

/// <summary>
/// Used to test the CallInChildren method of DisplayEvents
/// </summary>
public class CustomEventTest : MonoBehaviour
{
	public void CallShowEvent()
	{
		DisplayEvents.CallInChildren<IShowEvent>(this.transform);
	}

	public void CallShowFinishedEvent()
	{
		DisplayEvents.CallInChildren<IShowFinishedEvent>(this.transform);
	}

	public void CallHideStartedEvent()
	{
		DisplayEvents.CallInChildren<IHideStartedEvent>(this.transform);
	}

	public void CallHideEvent()
	{
		DisplayEvents.CallInChildren<IHideEvent>(this.transform);
	}
}

/// <summary>
/// The interfaces are implemented explicitly, so these handlers can be called only through the
/// interface types, not as public members of the class.
/// </summary>
public class CustomEventTestReciever : MonoBehaviour, IShowEvent, IShowFinishedEvent, IHideStartedEvent, IHideEvent
{
	void IShowEvent.Show()
	{
		Debug.LogFormat("{0}: Show", this.gameObject.name);
	}

	void IShowFinishedEvent.ShowFinished()
	{
		Debug.LogFormat("{0}: Show finished", this.gameObject.name);
	}

	void IHideStartedEvent.HideStarted()
	{
		Debug.LogFormat("{0}: Hide started", this.gameObject.name);
	}

	void IHideEvent.Hide()
	{
		Debug.LogFormat("{0}: Hide", this.gameObject.name);
	}
}
