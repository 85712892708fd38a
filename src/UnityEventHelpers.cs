#region

using UnityEngine.Events;

#endregion

/**
 * Helper class that could be owned by MonoBehavior instances that have UnityEvents, for initializing the
 * event with an empty list of listeners if needed.
 */
public static class UnityEventHelpers
{
	/**
	 * Function for ensuring a possibly null UnityEvent is initialized before use.
	 *
	 * When we used to serialize these, they would always be backed. Since this very rarely actually has users in
	 * the editor adding listeners etc, we led to special-case initializing these the first time they were accessed.
	 *
	 * @param someEvent the reference to the event we're ensuring to be initialized
	 * @returns the new value of the event parameter
	 */
	public static UnityEvent SafeCreate(ref UnityEvent someEvent)
	{
		if (someEvent == null)
		{
			someEvent = new UnityEvent();
		}

		// Returning the field lets a caller chain AddListener in the same expression.
		return someEvent;
	}

	/// <summary>
	/// Same lazy creation for any UnityEventBase subtype with a parameterless constructor, so typed
	/// events can also be created on first use.
	/// </summary>
	public static EventT SafeCreate<EventT>(ref EventT someEvent) where EventT : UnityEventBase, new ()
	{
		if (someEvent == null)
		{
			someEvent = new EventT();
		}

		return someEvent;
	}
}
