// The popup displayer of a scene and the popup prefabs it shows, as the scene files hold them.
using UnityEngine;
using UnityEngine.UI;
using WelriTra;
using static Host.Scenes;

namespace Host
{
	/// <summary>
	/// Builds the scene's popup displayer and every popup it refers to.
	/// </summary>
	public static class Popups
	{
		/// <summary>The scene's PopupDisplayer, under the given object, with its prefabs.</summary>
		public static PopupDisplayer NewDisplayer(RectTransform parent)
		{
			var displayer = parent.gameObject.AddComponent<PopupDisplayer>();
			// The shared background starts fully transparent.
			var background = NewUI("Background", parent).gameObject.AddComponent<CanvasGroup>();
			background.alpha = 0f;
			Set(displayer, "_background", background);
			Set(displayer, "_messagePopup", NewInfoPopup("Message Popup"));
			Set(displayer, "_errorPopup", NewInfoPopup("Error Popup"));
			Set(displayer, "_connectionErrorPopup", NewConnexionIssuePopup());
			// The dialog is built with a null parent, so it becomes a prefab. The quit popup gets
			// the parent, so it becomes an inactive object in the scene.
			Set(displayer, "_dialogPopopPrefab", NewDialogPopup("Dialog Popup", null));
			var quit = NewDialogPopup("Quit Popup", parent);
			Label(quit.transform.Find("Title"), "Quit");
			Label(quit.transform.Find("Message"), "Do you want to quit the game?");
			// These paths work because NewDialogPopup names each button after its field without
			// the underscore.
			Localise(quit.transform.Find("okButton/Text"), "std_ok");
			Localise(quit.transform.Find("cancelButton/Text"), "std_cancel");
			((Button)Get(quit, "_okButton")).onClick.AddPersistentListener(parent.GetComponentsInParent<HelperEventMethods>(true)[0], "QuitApplication");
			((Button)Get(quit, "_cancelButton")).onClick.AddPersistentListener(quit, "Close");
			Set(displayer, "_quitPopup", quit);
			// Most of these are prefabs with no parent. The currency reward popup is different: it
			// is built under the parent as a scene object.
			Set(displayer, "_currencyRewardPopup", NewCurrencyRewardPopup(parent));
			Set(displayer, "_achievementPopupPrefab", PlayerPage.NewAchievementInfoPopup());
			Set(displayer, "_questPopupPrefab", PlayerPage.NewQuestPopup());
			Set(displayer, "_notificationPopupPrefab", Notifications.NewServerNotificationPopup());
			// The wallet popups are assigned to the displayer inside this call, so nothing is
			// returned.
			Notifications.NewWalletPopups(displayer);
			return displayer;
		}

		/// <summary>The rewards just received: a message and a slot (icon and amount) for each.</summary>
		static PopupCurrencyReward NewCurrencyRewardPopup(Transform parent)
		{
			var root = NewPopupRoot("Currency Reward Popup", parent);
			var popup = root.gameObject.AddComponent<PopupCurrencyReward>();
			Set(popup, "_message", NewUI("Message", root).gameObject.AddComponent<Text>());
			var slots = new GameObject[3];
			for (int i = 0; i < slots.Length; i++)
			{
				var slot = NewUI("Reward " + i, root);
				slot.gameObject.AddComponent<Image>();
				NewUI("Amount", slot).gameObject.AddComponent<Text>();
				slot.gameObject.SetActive(false);
				slots[i] = slot.gameObject;
			}
			Set(popup, "_rewards", slots);
			NewCloseButton(popup);
			return popup;
		}

		/// <summary>A popup's root: it fades and scales in and out as it is shown and hidden.</summary>
		internal static RectTransform NewPopupRoot(string name, Transform parent)
		{
			RectTransform root;
			// With no parent, the root becomes a prefab and stays active. Under a parent, it
			// becomes a scene child that starts inactive.
			if (parent == null)
				root = Engine.NewPrefab(name).AddComponent<RectTransform>();
			else
			{
				root = NewUI(name, parent);
				root.gameObject.SetActive(false);
			}
			// Every popup root, prefab or scene object, gets a PopupTransition.
			root.gameObject.AddComponent<PopupTransition>();
			return root;
		}

		internal static Button NewCloseButton(Popup popup, string name = "Close Button")
		{
			var button = NewUI(name, popup.transform).gameObject.AddComponent<Button>();
			// The button calls Close on the popup it belongs to.
			button.onClick.AddPersistentListener(popup, "Close");
			NewUI("Text", button.transform).gameObject.AddComponent<Text>();
			return button;
		}

		public static PopupInfo NewInfoPopup(string name)
		{
			var root = NewPopupRoot(name, null);
			var popup = root.gameObject.AddComponent<PopupInfo>();
			Set(popup, "_message", NewUI("Message", root).gameObject.AddComponent<Text>());
			var close = NewCloseButton(popup);
			Localise(close.transform.Find("Text"), "std_ok");
			Set(popup, "_button", close);
			Set(popup, "_scrollRect", NewUI("Scroll", root).gameObject.AddComponent<ScrollRect>());
			return popup;
		}

		static PopupConnexionIssue NewConnexionIssuePopup()
		{
			var root = NewPopupRoot("Connection Issue Popup", null);
			var popup = root.gameObject.AddComponent<PopupConnexionIssue>();
			Set(popup, "_message", NewUI("Message", root).gameObject.AddComponent<Text>());
			// The retry button is a close button under another name. The popup is given its Text,
			// found with inactive children included.
			Set(popup, "_buttonRetry", NewCloseButton(popup, "Retry Button").GetComponentInChildren<Text>(true));
			return popup;
		}

		/// <summary>A dialog with its title, message, OK and Cancel buttons: a prefab, or an object of the scene under the parent.</summary>
		public static DialogPopup NewDialogPopup(string name, Transform parent)
		{
			return NewDialogPopup<DialogPopup>(name, parent);
		}

		/// <summary>
		/// This method is generic so subclasses of DialogPopup can share the same title, message
		/// and button layout.
		/// </summary>
		internal static T NewDialogPopup<T>(string name, Transform parent) where T : DialogPopup
		{
			var root = NewPopupRoot(name, parent);
			var popup = root.gameObject.AddComponent<T>();
			Set(popup, "_popupTitle", NewUI("Title", root).gameObject.AddComponent<Text>());
			Set(popup, "_message", NewUI("Message", root).gameObject.AddComponent<Text>());
			foreach (var button in new[] { "_okButton", "_cancelButton" })
			{
				// Button children are named "okButton" and "cancelButton", each with a Text child.
				var b = NewUI(button.TrimStart('_'), root).gameObject.AddComponent<Button>();
				NewUI("Text", b.transform).gameObject.AddComponent<Text>();
				Set(popup, button, b);
			}
			return popup;
		}
	}
}
