using System.Collections;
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
			((IList)typeof(Loading).GetField("_waiters", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			((IList)typeof(Loading).GetField("_prolematicWaiters", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
			typeof(Loading).GetField("_lastLoadedScene", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			ServerConnection.ServerRequests.Clear();
			ServerConnection.LogoutAndStartNewLazy();
			ServerConnection.SetMap(null);
			Login.initialized = false;
			Localisation.Language = "English";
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

		protected static T Find<T>(string name) where T : UnityEngine.Component
		{
			foreach (var c in UnityEngine.Resources.FindObjectsOfTypeAll<T>())
				if (c.name == name)
					return c;
			return null;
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
