/*
 * Drives the main menu and its UI components against an in-process game server. Most tests start a
 * player past the tutorial, act through clicks, key presses, queued taps or direct calls, and run
 * frames until the menu, popups, audio mixer or ServerConnection reach the expected state. Some
 * tests build components on bare GameObjects without starting the game, to check tweens, the
 * carousel and the panel slider on their own. Static settings that a test changes, such as
 * Engine.FrameStep or the multiplayer flag, are put back in a finally block, because all tests
 * share one static world.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace WelriTra.Tests
{
	public class MenuTests : GameTest
	{
		/// <summary>The main menu of a player past the tutorial.</summary>
		void OpenMain()
		{
			// Five completed levels also mark both level achievements as claimed: 5 / 2 and 5 / 4
			// are each at least 1, capped at 1.
			StartAsPlayer(1, 2, 3, 4, 5);
			Run(2);
		}

		[Fact]
		public void PopupsStackAndCloseInOrder()
		{
			OpenMain();
			MainScreen.Instance.ShowPageByName("Player Page");
			// Waits until the Player Page's loading indicator is hidden, so its quests are listed
			// before one is clicked.
			RunUntil(() => !Find<RectTransform>("Player Page").Find("Loading").gameObject.activeSelf);
			var info = PopupMessageManager.NewInfoPopup("Hello");
			bool ok = false;
			// The okButton is checked below to read Yes, and the last argument runs when it is
			// clicked.
			var dialog = PopupDisplayer.Instance.NewDialogPopup("Sure?", "Title", "No", "Yes", null, () => ok = true);
			// An achievement's details wait until no popup is left.
			Click(Find<AchievementPanel>("Quests").transform.Find("Info Button"));
			Run(1);

			// The newest popup is on top, and the one below it is hidden until the top one closes.
			Assert.Same(dialog, PopupDisplayer.Instance.CurrentPopup);
			Assert.False(info.gameObject.activeSelf);
			Assert.Equal("Yes", dialog.GetComponentsInChildren<Text>().First(t => t.transform.parent.name == "okButton").text);

			// The ok callback runs within the click; the info popup is current again one frame
			// later.
			Click(dialog.GetComponentsInChildren<Button>().First(b => b.name == "okButton"));
			Assert.True(ok);
			Run(1);
			Assert.Same(info, PopupDisplayer.Instance.CurrentPopup);
			Assert.True(info.gameObject.activeSelf);

			// Closing the last popup clears IsDisplayingPopup at once, while the popup object
			// deactivates over later frames. Only after that does the waiting achievement popup
			// open.
			Click(info.GetComponentInChildren<Button>());
			Assert.False(PopupDisplayer.Instance.IsDisplayingPopup);
			RunUntil(() => !info.gameObject.activeSelf);
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is AchievementInfoPopup);
			Assert.Equal("Questing", PopupDisplayer.Instance.CurrentPopup.transform.Find("Popup Title").GetComponent<Text>().text);
			Assert.Equal("Complete 1 more quest.", PopupDisplayer.Instance.CurrentPopup.transform.Find("Info").GetComponent<Text>().text);
			// An achievement's details are heard though another popup opens in the same frame, and a
			// closed popup goes two seconds later.
			bool achievementOpened = false;
			// The handler stays on the static event; GameTest clears such handlers before the next
			// test.
			GameEvents.AchievPopupOpened += () => achievementOpened = true;
			// Opens the achievement popup prefab and an info popup in the same frame.
			PopupDisplayer.Instance.DisplayNewPopup((Popup)Host.Scenes.Get(PopupDisplayer.Instance, "_achievementPopupPrefab"));
			PopupMessageManager.NewInfoPopup("Hello again");
			Run(2);
			Assert.True(achievementOpened);
			// Unity's overloaded == makes a destroyed object compare equal to null, so this waits
			// until the closed info popup is destroyed.
			RunUntil(() => info == null);
		}

		[Fact]
		public void TheConnectionIssuePopupRetrySendsThePendingRequestsAgain()
		{
			OpenMain();
			// The server account gets 10 more gold than the client knows, so a successful refresh
			// shows in PlayerInfo.
			int gold = ServerConnection.PlayerInfo.Gold;
			Server.Api.Accounts[ServerConnection.EmailOrUsername].Gold = gold + 10;

			// With the network off, every http request in WWW fails with a host-resolution error.
			// This brings up the connection-issue popup and leaves the client's gold unchanged.
			Engine.NetworkReachable = false;
			ServerConnection.RefreshPlayerInfo();
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is PopupConnexionIssue);
			var popup = (PopupConnexionIssue)PopupDisplayer.Instance.CurrentPopup;
			Assert.Equal(gold, ServerConnection.PlayerInfo.Gold);

			Engine.NetworkReachable = true;
			// Retry sends the failed request again. It now succeeds, updates the gold, and the
			// popup reports Success!.
			Click(popup.GetComponentsInChildren<Button>().First(b => b.name == "Retry Button"));
			RunUntil(() => ServerConnection.PlayerInfo.Gold == gold + 10);
			Assert.Equal("Success!", popup.Message);
		}

		[Fact]
		public void TheMainMenuRefreshesThePlayerInfoEveryFiveMinutes()
		{
			OpenMain();
			var account = Server.Api.Accounts[ServerConnection.EmailOrUsername];
			account.Gold += 10;
			// Ten seconds per frame: 31 frames advance the game clock by 310 seconds, past the
			// five-minute refresh period.
			Engine.FrameStep = 10f;
			try
			{
				Run(31);
			}
			finally
			{
				// Restored even on failure, so later tests run at one sixtieth of a second per
				// frame.
				Engine.FrameStep = 1f / 60f;
			}
			// The refresh request still needs real frames to complete, now at the normal step.
			RunUntil(() => ServerConnection.PlayerInfo.Gold == account.Gold);
		}

		[Fact]
		public void MainMenuPagesSlideAndHearTheirShowAndHideEvents()
		{
			OpenMain();
			var screen = MainScreen.Instance;
			var events = new List<string>();
			// Adds listeners to the private show and hide UnityEvents of three pages. Each records
			// an entry such as Team Page shown or Map Page hidden.
			foreach (var page in new[] { "Map Page", "Team Page", "Player Page" })
			{
				var receiver = Find<ShowHidePageEventReciever>(page);
				var name = page;
				foreach (var field in new[] { "_onShowPage", "_onHidePage" })
					((UnityEngine.Events.UnityEvent)typeof(ShowHidePageEventReciever).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(receiver))
						.AddListener(() => events.Add(name + field.Replace("_onShowPage", " shown").Replace("_onHidePage", " hidden")));
			}
			new GameObject("Tutorial Manager").AddComponent<Tutorial.TutorialManager>();

			// The player's finger reaches no button of a sub page waiting above the screen, nor of a
			// main page never shown beside it, and taps what is on screen from the frame after it is
			// found there.
			int gold = ServerConnection.PlayerInfo.Gold;
			// Taps reads its lines from a private queue; filling that queue directly feeds three
			// taps by object path.
			var taps = new Host.Taps();
			var lines = (System.Collections.Concurrent.ConcurrentQueue<string>)typeof(Host.Taps).GetField("_lines", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(taps);
			lines.Enqueue("Multiplayer Page/Duels Button");
			lines.Enqueue("Gold Summon Button");
			lines.Enqueue("Team Button");
			// Runs 1202 frames, each after a Next call. The first two taps must hit nothing: no
			// duels popup opens, and the gold, which a gold summon would spend, is unchanged.
			for (int i = 0; i <= 1201; i++)
			{
				taps.Next();
				Engine.RunFrame();
			}
			Assert.False(Find<PvpPopup>("Pvp Popup").gameObject.activeInHierarchy);
			Assert.Equal(gold, ServerConnection.PlayerInfo.Gold);
			// One more Next and frame: no page event has fired yet.
			taps.Next();
			Engine.RunFrame();
			Assert.Empty(events);
			taps.Next();
			RunUntil(() => events.Contains("Map Page hidden"));
			// The new page's show event comes before the old page's hide event, and the shown page
			// slides to an anchored position of zero.
			Assert.Equal("Team Page shown", events.First());
			Assert.Equal("Team Page", screen.CurrentPage.name);
			Assert.Equal(Vector2.zero, Find<RectTransform>("Team Page").anchoredPosition);
			events.Clear();
			screen.ShowPageByName("Player Page");
			RunUntil(() => events.Contains("Team Page hidden"));
			Assert.Equal(Vector2.zero, Find<RectTransform>("Player Page").anchoredPosition);
			// One page's toggle is on, and tapping it again from a sub page keeps it on and shows its page.
			Click(Find<Toggle>("Team Button"));
			RunUntil(() => events.Contains("Player Page hidden"));
			Assert.Equal("Team Page", screen.CurrentPage.name);
			// Only toggles in a group count, and exactly one of them, Team Button, is on.
			Assert.Equal(new[] { "Team Button" }, Object.FindObjectsOfType<Toggle>().Where(t => t.isOn && t.group != null).Select(t => t.name));
			// Another page's toggle, pressed and left without a click, shows its value again.
			var shop = Find<Toggle>("Shop Button");
			var selected = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
			// Gives Shop Button's ToggleSwapSprite a known selected sprite, so the press can be
			// checked against it.
			Host.Scenes.Set(shop.GetComponent<ToggleSwapSprite>(), "_selectedSprite", selected);
			var press = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
			// Pointer down shows the selected sprite as an override. Pointer up with no click then
			// leaves the toggle off and clears the override.
			UnityEngine.EventSystems.ExecuteEvents.Execute(shop.gameObject, press, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
			Assert.Same(selected, shop.image.overrideSprite);
			UnityEngine.EventSystems.ExecuteEvents.Execute(shop.gameObject, press, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
			Assert.False(shop.isOn);
			Assert.Null(shop.image.overrideSprite);

			events.Clear();
			screen.ShowPageByName("Player Page");
			RunUntil(() => events.Contains("Team Page hidden"));

			// The back key goes from a sub page to its main page, then to the start page, where it
			// asks to quit.
			Engine.PressKey(KeyCode.Escape);
			RunUntil(() => events.Contains("Player Page hidden"));
			Assert.Equal("Team Page", screen.CurrentPage.name);
			// The sub page is back above the screen.
			Assert.Equal(new Vector2(0f, 2559f), Find<RectTransform>("Player Page").anchoredPosition);
			// From Team Page the back key reaches Map Page, the start page, within one frame.
			Engine.PressKey(KeyCode.Escape);
			Run(1);
			Assert.Equal("Map Page", screen.CurrentPage.name);
			// On the start page the back key opens the quit popup, whose ok button asks the engine
			// to quit.
			Engine.PressKey(KeyCode.Escape);
			Run(1);
			Assert.Same(PopupDisplayer.Instance.QuitPopup, PopupDisplayer.Instance.CurrentPopup);
			Click(PopupDisplayer.Instance.QuitPopup.transform.Find("okButton"));
			Assert.True(Engine.QuitRequested);
		}

		[Fact]
		public void SettingsKeepTheVolumesAndMutesAndShowTheButtonsOfTheScene()
		{
			OpenMain();
			var panel = Find<RectTransform>("Settings Panel");
			Click(Find<Button>("Settings Button"));
			Assert.True(panel.gameObject.activeSelf);
			var menu = panel.GetComponent<SettingsMenu>();
			// The music slider starts at full volume.
			Assert.Equal(1f, menu.musicSlider.value);

			// Slider and toggle write straight to the mixer. 0.5 on the slider gives 20 ×
			// log10(0.5) ≈ -6.021 dB, checked to three decimals, and turning the FX toggle on
			// mutes at -80 dB.
			menu.musicSlider.value = 0.5f;
			menu.FXToggle.isOn = true;
			var mixer = (AudioMixer)Resources.Load("AudioMixer");
			float db;
			Assert.True(mixer.GetFloat("MusicVolume", out db));
			Assert.Equal(20f * Mathf.Log10(0.5f), db, 3);
			Assert.True(mixer.GetFloat("SoundFXVolume", out db));
			Assert.Equal(-80f, db);
			// MusicManager holds the same values as the mixer.
			Assert.Equal(0.5f, MusicManager.MusicVolume);
			Assert.True(MusicManager.SoundFXMute);

			// Turning FX off sets the mixer back to 0 dB.
			menu.FXToggle.isOn = false;
			Assert.True(mixer.GetFloat("SoundFXVolume", out db));
			Assert.Equal(0f, db);

			// In the main menu, with no tutorial running: the links and the login, not the retreat.
			Assert.True(Find<SettingsButton>("leaderboard Button").gameObject.activeSelf);
			Assert.True(Find<SettingsButton>("login Button").gameObject.activeSelf);
			Assert.False(Find<SettingsButton>("retreat Button").gameObject.activeSelf);
			Assert.False(Find<SettingsButton>("quitTutorial Button").gameObject.activeSelf);
		}

		[Fact]
		public void WithMultiplayerOffTheRaidButtonStaysHiddenOnceTheRaidIsReached()
		{
			// A static constant; the finally block turns multiplayer back on for later tests.
			GameSettings.GameConstants._enableMultiplayer = false;
			try
			{
				// The third campaign's first star opens the raids.
				StartAsPlayer(1, 2, 3, 4, 5, 6, 7, 8);
				Run(2);
				// Eight completed levels unlock the raid, yet with multiplayer off its button must
				// not show.
				Assert.True(MapUtility.IsRaidUnlocked());
				// The map page shown again looks at the unlocks again.
				MainScreen.Instance.ShowPageByName("Shop Page");
				// Sixty frames after each page change let the pages finish moving before the map
				// page's button is checked.
				Run(60);
				MainScreen.Instance.ShowPageByName("Map Page");
				Run(60);
				// The map page's private _multiplayerButton must stay inactive.
				Assert.False(((Transform)Host.Scenes.Get(Object.FindObjectOfType<MapPage>(), "_multiplayerButton")).gameObject.activeSelf);
			}
			finally
			{
				GameSettings.GameConstants._enableMultiplayer = true;
			}
		}

		[Fact]
		public void TheMenuMusicPlaysOnWhenTheMenuIsOpenedAgain()
		{
			OpenMain();
			var mixer = (AudioMixer)Resources.Load("AudioMixer");
			float db = -80f;
			// Waits until the menu music is playing and the mixer's music volume is at 0 dB.
			RunUntil(() => MusicManager.Instance.GetComponent<AudioSource>().clip.name == "Menu Music" && mixer.GetFloat("MusicVolume", out db) && db == 0f);
			// Reopens Main through the Loading scene; 200 frames later the music volume must still
			// be 0 dB.
			Open("Main");
			Run(200);
			Assert.True(mixer.GetFloat("MusicVolume", out db));
			Assert.Equal(0f, db);
		}

		[Fact]
		public void TweensReachTheirTargetAndCallBack()
		{
			var host = new GameObject("Host").AddComponent<RectTransform>();
			var runner = host.gameObject.AddComponent<ShowHidePageEventReciever>();
			var moved = Host.Scenes.NewUI("Moved", host);
			var group = moved.gameObject.AddComponent<CanvasGroup>();
			int callbacks = 0;

			// Three tweens on the same RectTransform and its CanvasGroup, each counting its
			// callback; none may call back within five frames.
			SmoothDampTween.StartNew(runner, moved, new Vector3(300f, 200f, 0f), 0.05f, float.PositiveInfinity, true, () => callbacks++);
			ScaleTween.StartNew(runner, moved, AnimationCurve.Linear(0f, 0f, 1f, 2f), 0.2f, () => callbacks++);
			FadeGroupTween.StartNew(runner, group, AnimationCurve.Linear(0f, 1f, 1f, 0f), 0.2f, () => callbacks++);
			// At 1/60 s per frame, five frames are about 0.083 s. The 0.2 s fade is therefore
			// under halfway, with alpha near 0.58, inside the checked range.
			Run(5);
			Assert.Equal(0, callbacks);
			Assert.InRange(group.alpha, 0.01f, 0.99f);

			// At the end the move has reached its target, the linear 0-to-2 curve leaves the scale
			// at 2, and the fade leaves alpha at 0.
			RunUntil(() => callbacks == 3);
			Assert.Equal(new Vector2(300f, 200f), moved.anchoredPosition);
			Assert.Equal(Vector3.one * 2f, moved.localScale);
			Assert.Equal(0f, group.alpha);

			// A card moved to a position is back to its size there; so is one that starts where its
			// target stands but for the depth.
			var card = Host.Scenes.NewUI("Card", host);
			// MoveCardTween must end at scale one, within three decimals, both for a point target
			// and for a target RectTransform placed 10 units deeper on the same spot.
			MoveCardTween.StartNew(runner, card, new Vector3(300f, 200f, 0f), 0.05f, float.PositiveInfinity, true, () => callbacks++);
			RunUntil(() => callbacks == 4);
			Assert.Equal(new Vector2(300f, 200f), card.anchoredPosition);
			Assert.Equal(1f, card.localScale.x, 3);
			var target = Host.Scenes.NewUI("Target", host);
			target.position = card.position + Vector3.forward * 10f;
			MoveCardTween.StartNew(runner, card, target, 0.05f, float.PositiveInfinity, true, () => callbacks++);
			RunUntil(() => callbacks == 5);
			Assert.Equal(1f, card.localScale.x, 3);
		}

		[Fact]
		public void CarouselBringsTheChosenItemToTheCentre()
		{
			var carousel = new GameObject("Carousel").AddComponent<Carousel>();
			// Four children, each with a Button assigned to its CarouselClickableItem.
			for (int i = 0; i < 4; i++)
			{
				var item = new GameObject("Item " + i);
				item.transform.SetParent(carousel.transform);
				Host.Scenes.Set(item.AddComponent<CarouselClickableItem>(), "_button", item.AddComponent<Button>());
			}
			int selected = -1;
			carousel._selectedItemChange.AddListener(i => selected = i);
			Run(1);

			// Dragged a little past its first item, it moves no faster than the finger.
			var drag = new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(0.3f, 0f) };
			((UnityEngine.EventSystems.IBeginDragHandler)carousel).OnBeginDrag(drag);
			((UnityEngine.EventSystems.IDragHandler)carousel).OnDrag(drag);
			Run(2);
			// After a 0.3 drag and two frames, the private _position must stay between 0 and
			// 0.041.
			Assert.InRange((float)Host.Scenes.Get(carousel, "_position"), 0f, 0.041f);
			((UnityEngine.EventSystems.IPointerUpHandler)carousel).OnPointerUp(new UnityEngine.EventSystems.PointerEventData(null));

			// Clicking item 2 centres it: its local x ends within 0.05 of zero, with item 3 more
			// than 0.5 to the right and item 1 more than 0.5 to the left.
			Click(carousel.transform.GetChild(2).GetComponent<Button>());
			RunUntil(() => Mathf.Abs(carousel.transform.GetChild(2).localPosition.x) < 0.05f);
			Assert.True(carousel.transform.GetChild(3).localPosition.x > 0.5f);
			Assert.True(carousel.transform.GetChild(1).localPosition.x < -0.5f);
		}

		[Fact]
		public void PanelSliderShowsOnePanelAtATime()
		{
			var slider = new GameObject("Slider");
			// Kept inactive while the component is added and its _panels assigned. In Unity, Awake
			// and OnEnable of a component on an inactive object wait until it is activated, so
			// they see the panels.
			slider.SetActive(false);
			var rect = slider.AddComponent<RectTransform>();
			rect.sizeDelta = new Vector2(800f, 600f);
			var panels = Enumerable.Range(0, 3).Select(i => Host.Scenes.NewUI("Panel " + i, rect)).ToArray();
			foreach (var p in panels)
				p.gameObject.AddComponent<CanvasGroup>();
			var panelSlider = slider.AddComponent<PanelSlider>();
			panelSlider._panels = panels;
			slider.SetActive(true);
			Run(1);

			// Moving to panel 2 of three 800-wide panels puts panel 0 two widths to the left, at
			// -1600, faded to alpha 0.
			panelSlider.MoveTo(2);
			RunUntil(() => panels[2].anchoredPosition == Vector2.zero && panels[2].GetComponent<CanvasGroup>().alpha == 1f);
			Assert.Equal(new Vector2(-1600f, 0f), panels[0].anchoredPosition);
			Assert.Equal(0f, panels[0].GetComponent<CanvasGroup>().alpha);
			Assert.Equal(2, panelSlider.CurrentPanelIndex);
		}

		[Fact]
		public void TheSecretButtonUnlocksTheDebugOptionsWhichChangeTheServerAndTheLanguage()
		{
			OpenMain();
			Click(Find<Button>("Settings Button"));
			var secret = Find<SecretButton>("Title");
			// Four clicks on the title leave debug mode locked; the fifth unlocks it and shows the
			// Debug Panel.
			for (int i = 0; i < 4; i++)
				Click(secret);
			Assert.False(DebugOptions.DebugModeUnlocked);
			Click(secret);
			Assert.True(DebugOptions.DebugModeUnlocked);
			Assert.True(Find<RectTransform>("Debug Panel").gameObject.activeInHierarchy);

			// No game was played: there is nothing to replay.
			Click(Find<Button>("ReplayLastGame Button"));
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is PopupInfo);
			Assert.Equal("No replay to show.", ((PopupInfo)PopupDisplayer.Instance.CurrentPopup).Message);

			// The console lists what the log captured.
			Debug.LogWarning("A warning for the console");
			// Raises the show event on the Debug Panel's children so the console rebuilds its
			// entries, each prefixed with its log type in brackets.
			DisplayEvents.CallInChildren<IShowEvent>(Find<RectTransform>("Debug Panel"));
			Assert.Contains(Find<RectTransform>("Entries").GetComponentsInChildren<Text>(), t => t.text.StartsWith("[Warning] A warning for the console"));

			// The switch goes from English to the next language; the dropdown to the one chosen.
			Find<DebugOptions>("Debug Options").SwitchLanguage();
			Assert.Equal("French", Localisation.Language);
			var language = Find<Dropdown>("Language");
			// Setting the dropdown's value applies the chosen language at once.
			language.value = language.options.FindIndex(o => o.text == "German");
			Assert.Equal("German", Localisation.Language);

			// A second server on another free port, disposed when the block ends.
			using (var other = GameServer.Server.Start(FreePort()))
			{
				Type("Path", other.Url);
				// Changing the path updates ServerConnection.ApiPath and sends the game back to
				// the Start scene.
				Click(Find<Button>("Change Path"));
				Assert.Equal(other.Url, ServerConnection.ApiPath);
				RunUntil(() => Loading.CurrentScene == "Start");
			}
		}

		[Fact]
		public void LinksOpenThroughTheBrowserAndTheLeaderboardLoadsInTheWebView()
		{
			OpenMain();
			var opened = new List<string>();
			// Keeps the addresses from log messages that start with the Application.OpenURL:
			// prefix; Substring drops that prefix's 21 characters, space included.
			Application.LogCallback log = (message, stack, type) => { if (message.StartsWith("Application.OpenURL: ")) opened.Add(message.Substring(21)); };
			Application.logMessageReceived += log;
			try
			{
				Click(Find<Button>("Settings Button"));
				Click(Find<Button>("community Button"));
				Click(Find<Button>("guide Button"));
				Assert.Equal(new[] { "https://game.example/community", "https://game.example/game_tutorial" }, opened);
			}
			finally
			{
				// Removed in finally so the handler does not outlive the test.
				Application.logMessageReceived -= log;
			}

			MainScreen.Instance.ShowPageByName("Leaderboard Page");
			// Waits until the web view is visible; its address must carry the player's username.
			RunUntil(() => Object.FindObjectOfType<WebViewObject>().GetVisibility());
			Assert.Equal("https://game.example/index.php?action=leaderboard_in_game&user=" + ServerConnection.EmailOrUsername, Object.FindObjectOfType<WebViewObject>().Url);
			// The web view fills the page.
			Assert.Equal(new[] { 0, 0, 0, 0 }, Object.FindObjectOfType<WebViewObject>().Margins);
		}
	}
}
