// The messages of the server, the notifications of the device and their settings, the popups of the
// wallet link, and the objects kept across scenes that schedule notifications and report the
// install's attribution.
using UnityEngine;
using UnityEngine.UI;
using WelriTra;
using static Host.Cards;
using static Host.Scenes;

namespace Host
{
	public static class Notifications
	{
		/// <summary>A message of the server, with or without an image, and the button that goes on: a prefab.</summary>
		public static PopupServerNotification NewServerNotificationPopup()
		{
			var root = Engine.NewPrefab("Server Notification Popup").AddComponent<RectTransform>();
			root.gameObject.AddComponent<PopupTransition>();
			var popup = root.gameObject.AddComponent<PopupServerNotification>();
			Set(popup, "title", NewText("Title", root));
			Set(popup, "textNormal", NewText("Text", root));
			Set(popup, "textWithImage", NewText("Text With Image", root));
			Set(popup, "image", NewImage("Image", root));
			Set(popup, "okButton", NewButton("OK Button", root, popup, "ShowNextMessageOrClaimReward"));
			return popup;
		}

		/// <summary>
		/// The settings of the device's notifications, and the popup that asks for them after some
		/// levels; both are popups of the scene.
		/// </summary>
		public static NotificationSettingsPopup NewNotificationPopups(PopupDisplayer displayer)
		{
			var root = NewUI("Notification Settings Popup", displayer.transform);
			root.gameObject.SetActive(false);
			root.gameObject.AddComponent<PopupTransition>();
			var settings = root.gameObject.AddComponent<NotificationSettingsPopup>();
			foreach (var kind in new[] { "Stamina", "Raid", "Leaderboard", "Sales" })
			{
				var toggle = NewUI(kind + " Toggle", root).gameObject.AddComponent<Toggle>();
				NewUI("NotInterractable", toggle.transform);
				toggle.onValueChanged.AddPersistentListener(settings, "Set" + kind + "Notif");
				Set(settings, "_" + kind.ToLower() + "Toggle", toggle);
			}
			Set(settings, "_allNotificationButton", NewButton("All Button", root, settings, "ToggleAllNotification"));
			Set(settings, "_mobileNotificationStatus", NewText("Status", root));
			NewButton("Close Button", root, settings, "Close");

			var askRoot = NewUI("Notification Permission Popup", displayer.transform);
			askRoot.gameObject.SetActive(false);
			askRoot.gameObject.AddComponent<PopupTransition>();
			var ask = askRoot.gameObject.AddComponent<NotifPermissionPopup>();
			Set(ask, "_notifSettingsPopup", settings);
			NewButton("Yes Button", askRoot, ask, "OpenSettingsInfos");
			NewButton("No Button", askRoot, ask, "OpenCloseInfos");
			Set(displayer, "_notifPermissionPopup", ask);
			return settings;
		}

		/// <summary>The choice of the wallet app to link, and the popup that proposes the link: prefabs.</summary>
		public static void NewWalletPopups(PopupDisplayer displayer)
		{
			var menu = Engine.NewPrefab("Link Wallet Menu Popup").AddComponent<RectTransform>();
			menu.gameObject.AddComponent<PopupTransition>();
			var menuPopup = menu.gameObject.AddComponent<LinkWalletMenuPopup>();
			Set(menuPopup, "_bookOfOrbGroup", NewUI("Book Of Orbs", menu).gameObject);
			Set(menuPopup, "_bookOfOrbButton", NewButton("Book Of Orbs Button", menu, menuPopup, "LinkToBoo"));
			NewButton("Indiesquare Button", menu, menuPopup, "LinkToIndis");
			NewButton("Close Button", menu, menuPopup, "Close");
			Set(displayer, "_linkWalletMenuPopup", menuPopup);

			var request = Engine.NewPrefab("Link Wallet Request Popup").AddComponent<RectTransform>();
			request.gameObject.AddComponent<PopupTransition>();
			var requestPopup = request.gameObject.AddComponent<LinkWalletRequestPopup>();
			NewButton("Link Button", request, requestPopup, "StartLinkWalletProcess");
			NewButton("Close Button", request, requestPopup, "Close");
			Set(displayer, "_linkWalletRequestPopup", requestPopup);
		}

		/// <summary>
		/// The objects of the Start scene kept for the whole game that watch the device: the
		/// scheduler of its notifications and the report of the install's attribution.
		/// </summary>
		public static void NewDeviceObjects()
		{
			var manager = new GameObject("Notification Manager").AddComponent<NotificationManager>();
			Set(manager, "_askForLevels", new[] { 3, 6 });
			Set(manager, "_lastLevelToCheck", 2);
			var persistent = new GameObject("Persistent");
			persistent.AddComponent<WelriTra.DontDestroyOnLoad>();
			persistent.AddComponent<AdjustIntegration>();
		}
	}
}
