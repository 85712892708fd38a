// Stand-in for the Unity engine (UnityEngine.dll): UnityEngine.SceneManagement. Scenes are not files
// here: the start registers, for each scene name, the objects the scene holds (Engine.RegisterScene).
// Loading, unloading, the active scene and the scene events behave as in Unity.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single = 0,
		Additive = 1
	}

	public struct Scene : IEquatable<Scene>
	{
		readonly int m_Handle;

		internal Scene(SceneData data) { m_Handle = data == null ? 0 : data.handle; }

		SceneData Data { get { return m_Handle == 0 ? null : Engine.FindScene(m_Handle); } }

		public int handle { get { return m_Handle; } }
		public string name { get { return Data?.name; } }
		/// <summary>
		/// The path is built from the name under a fixed folder; Unity reports the scene's real
		/// asset path.
		/// </summary>
		public string path { get { return Data == null ? null : "Assets/Scenes/" + Data.name + ".unity"; } }
		public int buildIndex { get { return Data == null ? -1 : Data.buildIndex; } }
		public bool isLoaded { get { return Data != null && Data.loaded; } }

		public bool IsValid() { return Data != null; }

		public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
		public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
		public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
		public override bool Equals(object other) { return other is Scene s && Equals(s); }
		public override int GetHashCode() { return m_Handle; }
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		internal static void ClearEvents()
		{
			sceneLoaded = null;
			sceneUnloaded = null;
			activeSceneChanged = null;
		}

		internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode) { sceneLoaded?.Invoke(scene, mode); }
		internal static void RaiseSceneUnloaded(Scene scene) { sceneUnloaded?.Invoke(scene); }
		internal static void RaiseActiveSceneChanged(Scene previous, Scene current) { activeSceneChanged?.Invoke(previous, current); }

		public static Scene GetActiveScene() { return new Scene(Engine.ActiveScene); }

		public static bool SetActiveScene(Scene scene)
		{
			var data = Engine.FindScene(scene.handle);
			if (data == null || !data.loaded)
				return false;
			Engine.SetActiveScene(data);
			return true;
		}

		/// <summary>
		/// Only the exact name of a loaded scene matches; Unity also accepts the scene's path.
		/// </summary>
		public static Scene GetSceneByName(string name) { return new Scene(Engine.LoadedScenes.FirstOrDefault(s => s.name == name)); }

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Engine.QueueLoad(sceneName, mode); }

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { Engine.QueueLoad(Engine.SceneNameAt(sceneBuildIndex), mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { return Engine.QueueLoad(sceneName, mode); }

		[Obsolete("Use SceneManager.UnloadSceneAsync.")]
		public static bool UnloadScene(Scene scene)
		{
			var data = Engine.FindScene(scene.handle);
			if (data == null || !data.loaded)
				return false;
			Engine.UnloadNow(data);
			return true;
		}

		[Obsolete("Use SceneManager.UnloadSceneAsync.")]
		public static bool UnloadScene(string sceneName) { return UnloadScene(GetSceneByName(sceneName)); }
	}
}
