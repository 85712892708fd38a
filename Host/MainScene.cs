// The Main scene (the main menu) and the objects that live across scenes (music, debug options), as
// the scene files would hold them.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelriTra;
using WelriTra.Tutorial;
using static Host.Scenes;

namespace Host
{
	/// <summary>
	/// Builds the scenes' objects in code. The order of the steps in Build matters, because later
	/// builders look up or receive objects that earlier ones made.
	/// </summary>
	public static class MainScene
	{
		/// <summary>The main menu: its pages, the bar that switches them, the settings panel and the popups.</summary>
		public static void Build()
		{
			// The root canvas carries MainScreen and HelperEventMethods itself. Map.MainScreenOf
			// looks for MainScreen on this very object, so both must be added before the map page
			// is built.
			var canvas = NewSceneRoot("Main");
			canvas.sizeDelta = new Vector2(1080f, 1920f);
			var screen = canvas.gameObject.AddComponent<MainScreen>();
			var helper = canvas.gameObject.AddComponent<HelperEventMethods>();

			var mapPage = NewPage("Map Page", canvas);
			var teamPage = NewPage("Team Page", canvas);
			var shopPage = NewPage("Shop Page", canvas);
			var mainPages = new[] { mapPage, teamPage, shopPage };
			// The main pages but the start page wait beside the screen, on the right, where they slide in from.
			teamPage.anchoredPosition = shopPage.anchoredPosition = new Vector2(1080.1f, 0f);
			var leaderboard = NewPage("Leaderboard Page", canvas);
			var evolutionPage = NewPage("Evolution Page", canvas);
			var multiplayerPage = NewPage("Multiplayer Page", canvas);
			var infinityPage = NewPage("Infinity Page", canvas);
			var playerPage = NewPage("Player Page", canvas);
			var subPages = new[] { playerPage, leaderboard, evolutionPage, multiplayerPage, infinityPage };
			// Every page gets a receiver. The evolution page's _onShowPage event is read from its
			// receiver just below.
			foreach (var page in mainPages.Concat(subPages))
				page.gameObject.AddComponent<ShowHidePageEventReciever>();
			// The sub pages wait above the screen, where they drop from, and go back to their main page.
			foreach (var page in subPages)
			{
				page.anchoredPosition = new Vector2(0f, 2559f);
				Cards.NewButton("Back Button", page, screen, "BackToCurrentMainPage");
			}
			// A blank placeholder of the tools shown with the debug options' "Show Debug UIs".
			NewUI("Debug UI", canvas).gameObject.AddComponent<DebugUiElement>();

			// The evolution screen is built first because the team page takes it. The evolution
			// page's show event is then wired to the screen's Show method.
			var evolution = Cards.NewEvolutionScreen(evolutionPage);
			((UnityEngine.Events.UnityEvent)Get(evolutionPage.GetComponent<ShowHidePageEventReciever>(), "_onShowPage")).AddPersistentListener(evolution, "Show");
			Cards.NewTeamPage(teamPage, evolution, screen);
			// The web view object is a scene root outside the canvas. The leaderboard's Web View
			// Rect fills the leaderboard page.
			var webView = new GameObject("Web View").AddComponent<WebViewObject>();
			var leaderboardPage = leaderboard.gameObject.AddComponent<LeaderboardPage>();
			Set(leaderboardPage, "_webView", webView);
			Set(leaderboardPage, "_webviewRect", NewPage("Web View Rect", leaderboard));

			Set(screen, "_mainPages", mainPages);
			Set(screen, "_subPages", subPages);
			// The map page is the start page, which matches it being the one main page left on
			// screen.
			Set(screen, "_startPage", mapPage);
			var bottomBar = NewUI("Bottom Bar", canvas).gameObject.AddComponent<ToggleGroup>();
			var mapButton = NewPageToggle("Map Button", bottomBar, screen, "Map Page");
			var teamButton = NewPageToggle("Team Button", bottomBar, screen, "Team Page");
			var shopButton = NewPageToggle("Shop Button", bottomBar, screen, "Shop Page");
			// The map toggle starts on, matching the start page. The group then keeps at most one
			// page toggle on at a time.
			Set(mapButton, "m_IsOn", true);
			Set(screen, "_mapButton", mapButton.gameObject.AddComponent<ToggleSwapSprite>());
			Set(screen, "_teamButton", teamButton.gameObject.AddComponent<ToggleSwapSprite>());
			Set(screen, "_shopButton", shopButton.gameObject.AddComponent<ToggleSwapSprite>());
			var loadingScreen = NewUI("Level Loading Screen", canvas);
			loadingScreen.gameObject.SetActive(false);
			Set(screen, "_levelLoadingScreen", loadingScreen);

			// The settings panel is made before the map page, which receives its button. It is
			// also made before the popups, so its notification popup is set later through its
			// SettingsMenu.
			var settings = NewSettingsPanel(canvas, screen, helper);
			var settingsButton = NewUI("Settings Button", canvas).gameObject.AddComponent<Button>();
			// The click passes the panel itself to OpenPanel.
			settingsButton.onClick.AddPersistentListener(screen, "OpenPanel", settings);

			Map.NewMapPage(mapPage, canvas, settingsButton);

			// The displayer is created after the pages, the settings panel and the loading screen.
			// That makes it a later sibling on the canvas, so it draws above all of them.
			var displayer = Popups.NewDisplayer(NewUI("Popups", canvas));
			Set(screen, "_campaignPanel", Map.NewCampaignPanel(displayer.transform, helper));
			Set(settings.GetComponent<SettingsMenu>(), "_notificationSettingsPopup", Notifications.NewNotificationPopups(displayer));
			var pvpPopup = Modes.NewPvpPopup(displayer.transform);
			Set(screen, "_pvpPopup", pvpPopup);
			Modes.NewMultiplayerPage(multiplayerPage, pvpPopup);
			Modes.NewInfinityPage(infinityPage);
			PlayerPage.NewPlayerPage(playerPage);
			// The player bar must exist before the tutorial lookups below. Those lookups find its
			// Player Button, TopGold, TopGems and TopCrystals children by name.
			var bar = PlayerPage.NewPlayerInfoBar(canvas, screen);
			Set(screen, "_levelUpPopup", PlayerPage.NewLevelUpPopup("Level Up Popup", displayer.transform));
			Set(screen, "_pvpLevelUp", PlayerPage.NewLevelUpPopup("Pvp Level Up Popup", displayer.transform));
			Set(screen, "_pvpLevelDown", PlayerPage.NewLevelUpPopup("Pvp Level Down Popup", displayer.transform));
			// The summon popup comes first because the summon screen needs it, and the displayer
			// also holds it.
			var summonPopup = Cards.NewSummonPopup(displayer.transform);
			Set(displayer, "_summonPopup", summonPopup);
			Cards.NewSummonScreen(shopPage, summonPopup);
			Shop.NewShopPage(shopPage, screen);
			Set(screen, "_freeGemsAdPopups", Shop.NewFreeGemsAdPopup(displayer.transform));
			NewRateMe(canvas, displayer.transform);
			// Each tutorial entry pairs a ButtonName with a button made above. The looked-up names
			// must be direct children of the bar or of the team page, because FindButton searches
			// only there.
			Tutorial.NewTutorialPlayer(canvas, (ButtonName.Settings, settingsButton), (ButtonName.MapPage, mapButton), (ButtonName.TeamPage, teamButton),
				(ButtonName.ShopPage, shopButton), (ButtonName.PlayerPage, FindButton(bar, "Player Button")), (ButtonName.CrystaliseButton, FindButton(teamPage, "Crystallize Button")),
				(ButtonName.TopGold, FindButton(bar, "TopGold")), (ButtonName.TopGems, FindButton(bar, "TopGems")), (ButtonName.TopCrystals, FindButton(bar, "TopCrystals")));
		}

		/// <summary>
		/// transform.Find matches a direct child name or a slash-separated path. When nothing
		/// matches it returns null, and the GetComponent call then throws a NullReferenceException.
		/// </summary>
		static Button FindButton(Component parent, string name)
		{
			return parent.transform.Find(name).GetComponent<Button>();
		}

		/// <summary>
		/// After the last level of a campaign is won, the dialog that asks to rate the game in the
		/// store (the app's own page); either of its buttons closes it.
		/// </summary>
		static void NewRateMe(RectTransform canvas, Transform displayer)
		{
			var rateMe = NewUI("Rate Me", canvas).gameObject.AddComponent<RateMeController>();
			// The store page is named by the running app's own identifier.
			rateMe.playStoreAppBundleId = Application.identifier;
			// The dialog is offered for campaigns 1, 2 and 3.
			rateMe.askForCampaigns = new[] { 1, 2, 3 };
			rateMe.rateMePopup = Popups.NewDialogPopup("Rate Me Popup", displayer);
			// The paths Title, Message, okButton/Text and cancelButton/Text must exist in the
			// dialog NewDialogPopup makes, or Find returns null.
			Label(rateMe.rateMePopup.transform.Find("Title"), "Rate the game");
			Label(rateMe.rateMePopup.transform.Find("Message"), "Congratulations! Would you help us by rating the game?");
			Label(rateMe.rateMePopup.transform.Find("okButton/Text"), "Rate");
			Label(rateMe.rateMePopup.transform.Find("cancelButton/Text"), "Later");
			// Passing true also reaches inactive buttons, so both buttons close the dialog on top
			// of anything else they are wired to.
			foreach (var button in rateMe.rateMePopup.GetComponentsInChildren<Button>(true))
				button.onClick.AddPersistentListener(rateMe.rateMePopup, "Close");
		}

		/// <summary>A page of the main menu, the size of the screen.</summary>
		static RectTransform NewPage(string name, RectTransform canvas)
		{
			var page = NewUI(name, canvas);
			// Anchors spanning 0 to 1 with a zero size delta make the page exactly fill its
			// parent, which for the canvas is 1080 by 1920 as set in Build.
			page.anchorMin = Vector2.zero;
			page.anchorMax = Vector2.one;
			page.sizeDelta = Vector2.zero;
			return page;
		}

		/// <summary>A toggle of the bottom bar, one of its group, showing its page when it is switched.</summary>
		static Toggle NewPageToggle(string name, ToggleGroup bar, MainScreen screen, string page)
		{
			var toggle = NewUI(name, bar.transform).gameObject.AddComponent<Toggle>();
			// The toggle gets an Image as its target graphic and an empty Label text. Joining the
			// bar's group lets at most one page toggle be on.
			toggle.targetGraphic = toggle.gameObject.AddComponent<Image>();
			NewUI("Label", toggle.transform).gameObject.AddComponent<Text>();
			toggle.group = bar;
			// Each toggle calls ShowPageByName with the fixed name of its page, as given to
			// NewPage.
			toggle.onValueChanged.AddPersistentListener(screen, "ShowPageByName", page);
			return toggle;
		}

		/// <summary>
		/// The settings panel: music and sound effect volumes and mutes, and the buttons each scene
		/// shows or hides (in a battle, the retreat).
		/// </summary>
		internal static RectTransform NewSettingsPanel(RectTransform canvas, MainScreen screen, HelperEventMethods helper, Game game = null)
		{
			var panel = NewUI("Settings Panel", canvas);
			// The panel is built hidden, to be opened by the settings button.
			panel.gameObject.SetActive(false);
			var menu = panel.gameObject.AddComponent<SettingsMenu>();
			menu.musicSlider = NewUI("Music Slider", panel).gameObject.AddComponent<Slider>();
			menu.musicToggle = NewUI("Music Mute", panel).gameObject.AddComponent<Toggle>();
			menu.FXSlider = NewUI("FX Slider", panel).gameObject.AddComponent<Slider>();
			menu.FXToggle = NewUI("FX Mute", panel).gameObject.AddComponent<Toggle>();
			// The sliders and toggles call SettingsMenu methods by name on every change.
			menu.musicSlider.onValueChanged.AddPersistentListener(menu, "ChangeMusicVolume");
			menu.musicToggle.onValueChanged.AddPersistentListener(menu, "MuteMusic");
			menu.FXSlider.onValueChanged.AddPersistentListener(menu, "ChangeSoundFXVolume");
			menu.FXToggle.onValueChanged.AddPersistentListener(menu, "MuteFX");

			var buttons = NewUI("Buttons", panel);
			Set(menu, "buttonGroup", buttons);
			NewSettingsButton(buttons, SettingsButtons.leaderboard, helper, "OpenLeaderboardsPageOrWebview");
			NewSettingsButton(buttons, SettingsButtons.community, helper, "OpenCommunityPage");
			NewSettingsButton(buttons, SettingsButtons.guide, helper, "OpenGameguidePage");
			NewSettingsButton(buttons, SettingsButtons.login, helper, "LoadLoginScene");
			var retreat = NewSettingsButton(buttons, SettingsButtons.retreat, game, "Retreat");
			if (game != null)
				retreat.onClick.AddPersistentListener(helper, "LoadMainScene");
			NewSettingsButton(buttons, SettingsButtons.quitTutorial, helper, "ExitTutorial");
			NewSettingsButton(buttons, SettingsButtons.notifications, menu, "OpenNotificationSettingsPopup");
			NewSettingsButton(buttons, SettingsButtons.bookOfOrbs, menu, "LinkWalletAction");

			// Substring(4) drops "Open", so "OpenProfileWebPage" becomes the object
			// "ProfileWebPage Button". Each button calls the helper method with the full name.
			foreach (var link in new[] { "OpenProfileWebPage", "OpenFeedbackPage", "OpenTermsPage" })
				NewUI(link.Substring(4) + " Button", panel).gameObject.AddComponent<Button>().onClick.AddPersistentListener(helper, link);

			NewUI("Title", panel).gameObject.AddComponent<Button>().gameObject.AddComponent<SecretButton>();
			var close = NewUI("Close Button", panel).gameObject.AddComponent<Button>();
			// With a MainScreen, Close goes through ClosePanel with the panel as its argument.
			// With a null screen the panel becomes a Popup with a transition instead.
			if (screen != null)
				close.onClick.AddPersistentListener(screen, "ClosePanel", panel);
			else
			{
				// Without the main menu, the panel is a popup of the scene.
				panel.gameObject.AddComponent<PopupTransition>();
				close.onClick.AddPersistentListener(panel.gameObject.AddComponent<Popup>(), "Close");
			}
			return panel;
		}

		static Button NewSettingsButton(RectTransform group, SettingsButtons kind, Object target, string method)
		{
			// The object is named after the enum value, such as "retreat Button", and its
			// SettingsButton is given the same kind. A null target leaves the click unwired.
			var button = NewUI(kind + " Button", group).gameObject.AddComponent<Button>();
			Set(button.gameObject.AddComponent<SettingsButton>(), "button", kind);
			if (target != null)
				button.onClick.AddPersistentListener(target, method);
			return button;
		}

		/// <summary>
		/// The objects of the Start scene that stay for the whole game: the music and the debug
		/// options.
		/// </summary>
		public static void BuildPersistentObjects()
		{
			// The music and debug objects are created with no parent.
			var music = new GameObject("Music Manager");
			music.AddComponent<AudioSource>();
			var musicManager = music.AddComponent<MusicManager>();
			// Resources.Load returns null when no asset named "AudioMixer" is found in a Resources
			// folder.
			Set(musicManager, "_audioMixer", Resources.Load("AudioMixer"));
			// Blank placeholders for the tracks.
			Set(musicManager, "_loadingScreenMusic", new AudioClip { name = "Loading Music" });
			Set(musicManager, "_menuMusic", new AudioClip { name = "Menu Music" });
			Set(musicManager, "_inGameMusic", new AudioClip { name = "Battle Music" });

			// The debug root is made with no parent and gets a Canvas of its own, so it does not
			// depend on the Main scene's canvas.
			var debug = NewUI("Debug Options", null);
			debug.gameObject.AddComponent<Canvas>();
			var options = debug.gameObject.AddComponent<DebugOptions>();
			var panel = NewUI("Debug Panel", debug);
			panel.gameObject.SetActive(false);
			Set(options, "_panel", panel);
			Set(options, "_slowAnimFactor", 0.2f);
			Set(options, "_slowAnimationToggle", NewUI("Slow Animations", panel).gameObject.AddComponent<Toggle>());
			var showDebugUis = NewUI("Show Debug UIs", panel).gameObject.AddComponent<Toggle>();
			showDebugUis.onValueChanged.AddPersistentListener(options, "ShowHideDebugButtons");
			Set(options, "_showDebugUis", showDebugUis);
			var showConsole = NewUI("Show Console", panel).gameObject.AddComponent<Toggle>();
			Set(options, "_showConsole", showConsole);
			Set(options, "_languageDropdown", NewUI("Language", panel).gameObject.AddComponent<Dropdown>());
			Set(options, "placeHolderPath", NewUI("Path Placeholder", panel).gameObject.AddComponent<Text>());
			var pathField = NewUI("Path", panel).gameObject.AddComponent<InputField>();
			var pathText = NewUI("Text", pathField.transform).gameObject.AddComponent<Text>();
			pathField.textComponent = pathText;
			Set(options, "newPath", pathText);
			var changePath = NewUI("Change Path", panel).gameObject.AddComponent<Button>();
			changePath.onClick.AddPersistentListener(options, "ChangePath");
			// Each button is named after its action and calls the DebugOptions method of that
			// name. The Find below relies on this naming to reach "SwitchLanguage Button".
			foreach (var action in new[] { "LogOut", "ClearCache", "DebugText", "SwitchLanguage", "TestListNotification", "NotificationSpamTest", "ReplayLastGame", "Close" })
				NewUI(action + " Button", panel).gameObject.AddComponent<Button>().onClick.AddPersistentListener(options, action);
			var switchLanguage = panel.Find("SwitchLanguage Button").gameObject;
			switchLanguage.SetActive(false);
			Set(options, "_swhichLanguageButton", switchLanguage);
			// The server labels sit under the debug root, not under the hidden panel, so they can
			// show while the panel is closed.
			Set(options, "_serverEndpoint", NewUI("Server Endpoint", debug).gameObject.AddComponent<Text>());
			Set(options, "_serverInstanceName", NewUI("Server Instance", debug).gameObject.AddComponent<Text>());
			Set(options, "_serverInstanceNameBadge", NewUI("Server Badge", debug).gameObject.AddComponent<Image>());

			var console = NewUI("Console", panel);
			var debugConsole = console.gameObject.AddComponent<DebugConsole>();
			var entries = NewUI("Entries", console);
			Set(debugConsole, "_console", console);
			Set(debugConsole, "_container", entries);
			// The entry prefab is a bare RectTransform holding one Line text.
			var entry = Engine.NewPrefab("Entry").AddComponent<RectTransform>();
			NewUI("Line", entry).gameObject.AddComponent<Text>();
			Set(debugConsole, "_entryPrefab", entry);
			Set(options, "_debugConsole", debugConsole);
			// The console toggle starts on; no listener is wired to it here.
			showConsole.isOn = true;
			// The tutorial manager, purchaser and notification objects are built last, alongside
			// the other cross-scene objects.
			Tutorial.NewTutorialManager();
			Shop.NewPurchaser();
			Notifications.NewDeviceObjects();
		}
	}
}
