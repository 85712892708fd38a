using UnityEngine.EventSystems;

/// <summary>
/// Marker for the page and popup display events that DisplayEvents sends down a hierarchy.
/// </summary>
public interface IDisplayEvent : IEventSystemHandler
{
}

/// <summary>
/// The page or popup holding this component is being shown.
/// </summary>
public interface IShowEvent : IDisplayEvent
{
	void Show();
}

/// <summary>
/// The page or popup holding this component is being hidden.
/// </summary>
public interface IHideEvent : IDisplayEvent
{
	void Hide();
}

/// <summary>
/// The show transition of the page or popup has finished.
/// </summary>
public interface IShowFinishedEvent : IDisplayEvent
{
	void ShowFinished();
}

/// <summary>
/// The hide transition of the page or popup is starting.
/// </summary>
public interface IHideStartedEvent : IDisplayEvent
{
	void HideStarted();
}
