// Plain stand-in for the UniLocalNotification plug-in: the device's notification service can't be had
// here. It keeps what is registered, so the game's scheduling can be read back.
using System.Collections.Generic;

public static class UniLocalNotification
{
	public class Notification
	{
		public int DelaySeconds;
		public string Message;
		public string Title;
	}

	static readonly List<Notification> s_Registered = new List<Notification>();

	public static bool IsInitialized { get; private set; }

	public static IList<Notification> Registered { get { return s_Registered.AsReadOnly(); } }

	public static void Initialize()
	{
		IsInitialized = true;
	}

	public static bool IsLocalNotificationPermitted()
	{
		return true;
	}

	public static void Register(int delaySeconds, string message, string title)
	{
		s_Registered.Add(new Notification { DelaySeconds = delaySeconds, Message = message, Title = title });
	}

	public static void CancelAll()
	{
		s_Registered.Clear();
	}

	public static void OpenAppSetting()
	{
		UnityEngine.Debug.Log("UniLocalNotification.OpenAppSetting");
	}
}
