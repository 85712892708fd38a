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
			var root = Popups.NewPopupRoot("Server Notification Popup", null);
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
			var root = Popups.NewPopupRoot("Notification Settings Popup", displayer.transform);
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
			Popups.NewCloseButton(settings);

			var askRoot = Popups.NewPopupRoot("Notification Permission Popup", displayer.transform);
			var ask = askRoot.gameObject.AddComponent<NotifPermissionPopup>();
			Set(ask, "_notifSettingsPopup", settings);
			Label(NewUI("Message", askRoot), "Do you want to be told when your stamina is full and your scouts are back?");
			Localise(NewButton("Yes Button", askRoot, ask, "OpenSettingsInfos").transform.Find("Text"), "std_yes");
			Localise(NewButton("No Button", askRoot, ask, "OpenCloseInfos").transform.Find("Text"), "std_no");
			Set(displayer, "_notifPermissionPopup", ask);
			return settings;
		}

		/// <summary>The choice of the wallet app to link, and the popup that proposes the link: prefabs.</summary>
		public static void NewWalletPopups(PopupDisplayer displayer)
		{
			var menu = Popups.NewPopupRoot("Link Wallet Menu Popup", null);
			var menuPopup = menu.gameObject.AddComponent<LinkWalletMenuPopup>();
			Set(menuPopup, "_bookOfOrbGroup", NewUI("Book Of Orbs", menu).gameObject);
			var bookOfOrbs = NewButton("Book Of Orbs Button", menu, menuPopup, "LinkToBoo");
			Label(bookOfOrbs.transform.Find("Text"), "Book of Orbs");
			Set(menuPopup, "_bookOfOrbButton", bookOfOrbs);
			Label(NewButton("Indiesquare Button", menu, menuPopup, "LinkToIndis").transform.Find("Text"), "IndieSquare Wallet");
			Popups.NewCloseButton(menuPopup);
			Set(displayer, "_linkWalletMenuPopup", menuPopup);

			var request = Popups.NewPopupRoot("Link Wallet Request Popup", null);
			var requestPopup = request.gameObject.AddComponent<LinkWalletRequestPopup>();
			NewButton("Link Button", request, requestPopup, "StartLinkWalletProcess");
			Popups.NewCloseButton(requestPopup);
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
