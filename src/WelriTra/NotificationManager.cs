/*
 * Schedules local device notifications from server-provided entries and from stamina and raid
 * refill times. One NotificationManager persists across scenes (none on WebGL), fetches the
 * server's scheduled notifications in Start and localises their text. Whenever the app pauses or
 * quits with the notification plugin initialised, it cancels everything pending and registers each
 * future notification whose type the player has not switched off. LocalNotification counts down
 * from its own creation time. After a won level, on the Main scene, a permission popup is shown
 * depending on level ids and saved settings.
 */
namespace WelriTra {
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using Tools;

	#region LocalNotification

	/// <summary>
	/// Title and Message come from JSON as localisation keys and are replaced with localised text
	/// after retrieval; RemainingTime is read from the remainingTime field.
	/// </summary>
	[System.Serializable]
	public class LocalNotification {
		#region Variables
		[JsonSerializable]
		public string Title;
		[JsonSerializable]
		public string Message;
		[JsonSerializable("remainingTime")]
		private int RemainingTime;

		/// <summary>
		/// Set in the parameterless constructor, which the other constructor chains to, so
		/// TimeToNotif counts down from when the object was built.
		/// </summary>
		private System.DateTime CreationTime;

		/// <summary>
		/// Sales applies when the JSON omits the type; the other constructor sets its own type
		/// argument instead.
		/// </summary>
		[JsonSerializableOptional]
		public LocalNotificationType Type = LocalNotificationType.Sales;
		#endregion // Variables

		#region Creation
		public LocalNotification(int remainingTime, string message, string title, LocalNotificationType type = LocalNotificationType.Defaut) : this() {
			RemainingTime = remainingTime;
			Message = message;
			Title = title;
			Type = type;
		}

		/// <summary>
		/// DO NOT USE THIS CONSTRUCTOR EXTERNALY, IT'S ONLY FOR SERIALIZATION
		/// </summary>
		public LocalNotification() {
			CreationTime = System.DateTime.UtcNow;
		}
		#endregion // Creation

		#region Properties
		public int TimeToNotif {
			get {
				// For example, RemainingTime 3600 and 100.7 seconds elapsed give 3600 - 100 =
				// 3500; the cast truncates, and the value drops to zero or below once the time has
				// passed.
				double difference = ((System.DateTime.UtcNow) - CreationTime).TotalSeconds;
				return RemainingTime - (int) difference;
			}
		}
		#endregion // Properties

		public override string ToString() {
			return string.Format("[LocalNotification] Title: {0}, Message: {1}, TimeToNotif: {2}, Type: {3}", this.Title, this.Message, this.TimeToNotif, this.Type);
		}
	}

	#endregion // LocalNotification

	public class NotificationManager : MonoBehaviour {
		#region Fields
		/// <summary>
		/// Level ids whose win may trigger the permission popup when notifications are off.
		/// </summary>
		[SerializeField]
		private int[] _askForLevels;

		/// <summary>
		/// Once this level id is completed, the popup is shown if it has never been requested.
		/// </summary>
		[SerializeField]
		private int _lastLevelToCheck;

		/// <summary>
		/// Null until the server list arrives, then replaced as a whole.
		/// </summary>
		private static LocalNotification[] _scheduledNotifications;

		/// <summary>
		/// Refilled with stamina and raid entries on every schedule refresh.
		/// </summary>
		private static List<LocalNotification> _defaultNotifications = new List<LocalNotification>();
		#endregion // Fields

		public void TestSpam() {}

		/// <summary>
		/// CancelAll right after Initialize clears previously pending notifications before new ones
		/// are registered.
		/// </summary>
		public void InitializeLocalNotificaiton() {
			UniLocalNotification.Initialize();
			UniLocalNotification.CancelAll();
		}

		#region Init
		void Awake() {
			// A second instance or a WebGL build removes only this component, not its GameObject.
			if (FindObjectsOfType<NotificationManager>().Count() > 1 || Application.platform == RuntimePlatform.WebGLPlayer) {
				Destroy(this);
			} else {
				DontDestroyOnLoad(this);
				// On Android the plugin is initialised at once; elsewhere only after the
				// permission popup has been shown, since initialising can bring up a permission
				// request.
				if (PlayerPrefs.GetInt("notif_permission_requested", 0) == 1 || Application.platform == RuntimePlatform.Android) {
					InitializeLocalNotificaiton();
				}
			}
		}

		void Start() {
			RetriveScheduledNotifications();
			Loading.OnSceneActivated += OnSceneLoaded;
		}
		#endregion // Init

		#region Scheduling
		void OnApplicationQuit() {
			// only refresh if already initialized (to avoid permission popups)
			if (UniLocalNotification.IsInitialized) {
				RefreshNotificationSchedule();
			}
		}

		void OnApplicationPause(bool isPaused) {
			if (isPaused && UniLocalNotification.IsInitialized) {
				RefreshNotificationSchedule();
			}
		}

		void OnSceneLoaded(string scene) {
			if (scene == "Main") {
				CheckAndDisplayPermissionPopup();
			}
		}

		void RetriveScheduledNotifications() {
			Dictionary<string, object> param = new Dictionary<string, object>();
			// The request sends no parameters, and the response goes to
			// OnRetrivedSchedulednotifications.
			IServerAction action = new ServerAction("list_scheduled_notifications", ServerConnection.ApiPath, param, OnRetrivedSchedulednotifications, null);
			ActionManager.ExecuteAction(action);
		}

		void OnRetrivedSchedulednotifications(Dictionary<string, object> data) {
			if (data == null || !data.ContainsKey("scheduledNotifications")) {
				Debug.LogError("ScheduleNotifications dict is null or does not contain the scheduledNotifications key.");
				return;
			}

			IList<object> rawNotifications = data["scheduledNotifications"] as IList<object>;
			LocalNotification[] notifications = Tools.JsonSerialization.DeserializeFlaggedPropertiesToArray<LocalNotification>(rawNotifications, true, true);

			foreach (var notif in notifications) {
				// Keys from the server are swapped for their localised text here, before anything
				// is registered.
				notif.Title = Localisation.GetFormattedText(notif.Title);
				notif.Message = Localisation.GetFormattedText(notif.Message);
			}
			_scheduledNotifications = notifications;
		}

		void OnRetriveScheduledFailure(ErrorResponse error) {
			Debug.Log(error);
		}

		void RefreshNotificationSchedule() {
			// Cancelling first means each refresh starts from an empty schedule; if notifications
			// are not permitted, nothing is registered again.
			UniLocalNotification.CancelAll();
			if (UniLocalNotification.IsLocalNotificationPermitted()) {
				UpdateDefaultNotifications();
				RegisterPendingNotifications();
			}
		}
		
		void UpdateDefaultNotifications() {
			// Clearing prevents stamina and raid entries from piling up across refreshes; without
			// PlayerInfo, the list stays empty.
			_defaultNotifications.Clear();

			if (ServerConnection.PlayerInfo != null) {
				PrepareStaminaNotification();
				PrepareRaidNotification();
			}
		}

		void RegisterPendingNotifications() {
			var allNotifications = new List<LocalNotification>();
			if (_scheduledNotifications != null) {
				allNotifications.AddRange(_scheduledNotifications);
			}
			if (_defaultNotifications != null) {
				allNotifications.AddRange(_defaultNotifications);
			}

			// Entries with TimeToNotif of 0 or less are dropped, and the rest are registered
			// soonest first.
			var validNotifications = allNotifications
				.Where((notif) => {
						return notif.TimeToNotif > 0;
					})
				.OrderBy((notif) => {
						return notif.TimeToNotif;
					});
					
			foreach (var notif in validNotifications) {
				// The PlayerPrefs key is the type name; a missing key counts as enabled, and 0
				// means the player turned that type off.
				if (PlayerPrefs.GetInt(notif.Type.ToString(), 1) == 1) {
					Debug.LogWarning("Registered " + notif.ToString());
					UniLocalNotification.Register(notif.TimeToNotif, notif.Message, notif.Title);
				}
			}
		}
		#endregion // Scheduling

		#region Notif Providers
		void PrepareStaminaNotification() {
			// Skipped when StaminaNextGain is 0 or less.
			if (ServerConnection.PlayerInfo.StaminaNextGain > 0) {
				int remainingToRefill = ServerConnection.PlayerInfo.MaxStamina - ServerConnection.PlayerInfo.Stamina;
				// The first point arrives after StaminaNextGain seconds and each further point one
				// refill period later; for example, MaxStamina 10, Stamina 7, next gain 120 and
				// rate 300 give 120 + 2 * 300 = 720.
				int totalRemainingTime = ServerConnection.PlayerInfo.StaminaNextGain + (remainingToRefill - 1) * ServerConnection.GameConstantsData.staminaRefillRate;
				string notifTitle = Localisation.GetFormattedText("local_notif_stamina_title");
				string playerName = ServerConnection.IsLazyAccount ? Localisation.GetFormattedText("gamevoc_adventurer") : ServerConnection.EmailOrUsername;
				// Integer Random.Range excludes its upper bound, so message variant 1, 2 or 3 is
				// picked.
				string notifMessage = Localisation.GetFormattedText("local_notif_stamina_message_" + Random.Range(1, 4).ToString(), playerName);
				var notif = new LocalNotification(totalRemainingTime, notifMessage, notifTitle, LocalNotificationType.stamina_notif);
				_defaultNotifications.Add(notif);
			}
		}

		void PrepareRaidNotification() {
			if (ServerConnection.PlayerInfo.ScoutsNextGain > 0) {
				int remainingToRefill = ServerConnection.PlayerInfo.MaxScouts - ServerConnection.PlayerInfo.Scouts;
				// The same refill formula as stamina, using the scout counts and scoutsRefillRate.
				int totalRemainingTime = ServerConnection.PlayerInfo.ScoutsNextGain + (remainingToRefill - 1) * ServerConnection.GameConstantsData.scoutsRefillRate;
				string notifTitle = Localisation.GetFormattedText("local_notif_raid_title");
				string playerName = ServerConnection.IsLazyAccount ? Localisation.GetFormattedText("gamevoc_adventurer") : ServerConnection.EmailOrUsername;
				// Range(1, 1) yields 1, so variant 1 is always used.
				string notifMessage = Localisation.GetFormattedText("local_notif_raid_message_" + Random.Range(1, 1).ToString(), playerName);
				var notif = new LocalNotification(totalRemainingTime, notifMessage, notifTitle, LocalNotificationType.raid_notif);
				_defaultNotifications.Add(notif);
			}
		}
		#endregion // Notif Providers

		/// <summary>
		/// Notifications count as off when the plugin is uninitialised, when they are not
		/// permitted, or when all three types are disabled in PlayerPrefs.
		/// </summary>
		void CheckAndDisplayPermissionPopup() {
			// uninitialized or everything disabled
			bool isPermissionOff = !(UniLocalNotification.IsInitialized ? UniLocalNotification.IsLocalNotificationPermitted() : false) || IsEverythingDisabled();

			// A negative LastLevelId means no level has been played yet.
			bool isLevelPlayed = Game.LastLevelId >= 0;
			bool isLevelToAskPermission = _askForLevels.Contains(Game.LastLevelId);

			// True only while the popup has never been requested and _lastLevelToCheck is among
			// the completed levels.
			bool wasFinalLevelPlayed = PlayerPrefs.GetInt("notif_permission_requested", 0) == 0 && ServerConnection.PlayerInfo.CompletedLevels.Contains(_lastLevelToCheck);

			if (isLevelPlayed && Game.LastLevelWasWon) {
				// Because && binds tighter than ||, the popup shows on the final-level condition
				// alone, or when notifications are off and the last level is in _askForLevels.
				if (wasFinalLevelPlayed || isPermissionOff && isLevelToAskPermission) {
					PopupDisplayer.Instance.DisplayPopup(PopupDisplayer.Instance.NotifPermisssionPopup);
					// Saving this flag makes Awake initialise notifications on later launches and
					// stops the final-level condition from firing again.
					PlayerPrefs.SetInt("notif_permission_requested", 1);
				}
			}
		}

		private bool IsEverythingDisabled() {
			// Missing keys default to 1, so an unset type counts as on.
			bool isStaminaOn = PlayerPrefs.GetInt(LocalNotificationType.stamina_notif.ToString(), 1) == 0 ? false : true;
			var isRaidOn = PlayerPrefs.GetInt(LocalNotificationType.raid_notif.ToString(), 1) == 0 ? false : true;
			var isSalesOn = PlayerPrefs.GetInt(LocalNotificationType.Sales.ToString(), 1) == 0 ? false : true;

			return !isStaminaOn && !isRaidOn && !isSalesOn;
		}
	}
}
