/*
 * Measures the time from a WillLoadScene call to the next sceneLoaded callback and logs it in
 * seconds. The first call subscribes the scene handlers once, and each call resets and restarts a
 * single shared static stopwatch.
 */
using System.Diagnostics;

using UnityEngine.SceneManagement;

using WelriTra;

public class LoadtimeDiagnostic
{
	private static bool _initialized;
	private static Stopwatch _stopwatch = null;

	public static void WillLoadScene()
	{
		Init();

		if (_stopwatch == null)
		{
			_stopwatch = new Stopwatch();
		}

		_stopwatch.Reset();
		_stopwatch.Start();
	}

	private static void Init()
	{
		if (_initialized)
		{
			return;
		}

		SceneManager.sceneUnloaded += OnSceneUnloaded;
		SceneManager.sceneLoaded += OnSceneLoaded;

		_initialized = true;
	}

	private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (_stopwatch != null)
		{
			// The stopwatch is stopped but not cleared. For example, 1500 ms is logged as 1.5
			// seconds.
			_stopwatch.Stop();

			// print in console:
			LogHandler.LogCustom($"Loaded scene \"{scene.name}\" in {_stopwatch.ElapsedMilliseconds * 0.001} seconds.", LogHandler.CustomLogType.SceneLoadTime);
		}
	}

	private static void OnSceneUnloaded(Scene scene)
	{
	}
}
