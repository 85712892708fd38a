using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace WelriTra.Tests
{
	/// <summary>
	/// A test of the game against the game server stand-in, started in-process on a free port. The
	/// game's own static state is put back as at a fresh start.
	/// </summary>
	public abstract class GameTest : Frames
	{
		protected readonly GameServer.Server Server = GameServer.Server.Start(FreePort());

		protected GameTest()
		{
			typeof(Tutorial.TutorialManager).GetProperty("CurrentProgression", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).SetValue(null, null);
			typeof(Tutorial.TutorialManager).GetProperty("CurrentSequence").SetValue(null, Tutorial.TutorialSequence.MapToBattleDefault);
			typeof(DebugOptions).GetProperty("DebugModeUnlocked").SetValue(null, false);
			typeof(GameRecorder).GetProperty("LastReplay").SetValue(null, null);
			// Handlers that objects of an earlier test left on the game's static events.
			foreach (var type in new[] { typeof(GameEvents), typeof(ServerConnection), typeof(Localisation) })
				foreach (var e in type.GetEvents(BindingFlags.Public | BindingFlags.Static))
					type.GetField(e.Name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// Downloads that an earlier test's world left in flight, and the images it kept.
			var fetcher = typeof(Data.CardImageFetcher);
			fetcher.GetField("_activeDownloads", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
			((System.Collections.Generic.HashSet<string>)fetcher.GetField("_pendingImageRequests", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			((System.Collections.IDictionary)fetcher.GetField("_imageCache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			// Popups that an earlier test's game left waiting.
			foreach (var f in typeof(PopupDisplayer).GetFields(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static))
				if (f.FieldType == typeof(bool))
					f.SetValue(null, false);
				else
					f.FieldType.GetMethod("Clear").Invoke(f.GetValue(null), null);
			CampaignPanel.LastPlayedLevelId = -100;
			Game.LastLevelId = -1000;
			typeof(Game).GetField("_selectedOpponent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
			ServerConnection.LogoutAndStartNewLazy();
			ServerConnection.SetMap(null);
			Login.initialized = false;
			Localisation.Language = "English";
			// An ad is found only in the tests that say so.
			FyberService.Instance.SetAdAvailableForTests(false);
			Host.Scenes.Register();
			ServerConnection.ApiPath = Server.Url;
		}

		public override void Dispose()
		{
			base.Dispose();
			Server.Dispose();
		}

		/// <summary>Loads a scene as the game does, through the Loading scene, and waits until it is shown.</summary>
		protected void Open(string scene)
		{
			Loading.LoadScene(scene);
			RunUntil(() => Loading.CurrentScene == scene && !SceneManager.GetSceneByName("Loading").isLoaded);
		}

		/// <summary>Starts the game as the Host does, and waits for the scene the start opens.</summary>
		protected void StartGame(string expectedScene)
		{
			Host.Program.Start(Server.Url);
			RunUntil(() => Loading.CurrentScene == expectedScene && !SceneManager.GetSceneByName("Loading").isLoaded);
		}

		/// <summary>
		/// A returning player with saved credentials and a team of four, who has completed the given
		/// levels, claimed their rewards and read the welcome message.
		/// </summary>
		protected GameServer.Api.Account NewPlayer(params int[] completedLevels)
		{
			var account = Server.Api.NewAccount("player", "password", false);
			account.Collection.Clear();
			account.Deck = new[] { 1011, 1041, 1131, 1141 }.Select(unid => Server.Api.GiveCard(account, unid).Id).ToArray();
			account.Notifications.Clear();
			account.CompletedLevels.AddRange(completedLevels);
			account.ClaimedLevels["completeFirstTwoLevelsAchievement"] = System.Math.Min(1, completedLevels.Length / 2);
			account.ClaimedLevels["completeFirstFourLevelsAchievement"] = System.Math.Min(1, completedLevels.Length / 4);
			ServerConnection.EmailOrUsername = account.Username;
			ServerConnection.Password = "password";
			return account;
		}

		/// <summary>Starts the game as NewPlayer, and waits for the main menu.</summary>
		protected GameServer.Api.Account StartAsPlayer(params int[] completedLevels)
		{
			var account = NewPlayer(completedLevels);
			StartGame("Main");
			return account;
		}

		/// <summary>The object of that name in the loaded scenes, an active one first.</summary>
		protected static T Find<T>(string name) where T : UnityEngine.Component
		{
			return UnityEngine.Object.FindObjectsOfType<T>().Concat(UnityEngine.Resources.FindObjectsOfTypeAll<T>())
				.FirstOrDefault(c => c.name == name && c.gameObject.scene.IsValid());
		}

		/// <summary>Clicks a button as the event system does.</summary>
		protected static void Click(UnityEngine.Component button)
		{
			ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		}

		protected static void Type(string field, string text)
		{
			Find<InputField>(field).text = text;
		}
	}
}
