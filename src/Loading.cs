/*
 * Loads a target scene through an additive "Loading" scene and shows it only once every registered
 * Waiter has completed. LoadScene records the target, hides the current scene's SceneActivation
 * roots and adds the Loading scene. That scene's Start unloads the previous scene and loads the
 * target additively. Waiters add themselves to a shared static list, and each Complete asks
 * ActivateIfReady whether all are done. When they are, it shows the new scene's roots, raises
 * OnSceneActivated and empties the lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using WelriTra;
using System.Linq;

public class Loading : MonoBehaviour
{
	public class LoadCommand
	{
		public string SceneName { get; set; }
		public List<Waiter> Waiters { get; set; }

		public float UnloadTime { get; private set; }
		public float LoadTime { get; private set; }
		public float SceneActivationTime { get; private set; }
	}

	public class Waiter
	{
		public Waiter(string debugName)
		{
			Name = debugName;
			// Names act as unique keys. A duplicate goes to _prolematicWaiters instead, so it
			// never holds back activation, though its Complete still runs a readiness check.
			if (_waiters.Where(w => w.Name == debugName).Count() > 0)
			{
				Debug.LogWarning(debugName + " already present in the waiter list, skipping.");
				Loading._prolematicWaiters.Add(this);
			}
			else
			{
				Debug.Log("[Loading] Adding waiter " + debugName);
				Loading._waiters.Add(this);
			}
		}

		public string Name { get; private set; }
		public bool Completed { get; private set; }

		public void Complete()
		{
			if (!Completed)
			{
				Completed = true;
				// Whichever waiter completes last performs the activation.
				Loading.ActivateIfReady();	
			}
		}
	}

	public static LoadCommand CurrentCommand { get; private set; }

	public static event Action<string> OnSceneActivated;

	static bool _shouldDesactivateNextScene = false;

	public static string CurrentScene
	{
		get
		{
			string s = _lastLoadedScene;
			if (s == null)
				s = SceneManager.GetActiveScene().name;
			return s;
		}
	}

	static Scene _previousScene;
	static string _targetSceneName;

	public static void LoadScene(string name)
	{
		_shouldDesactivateNextScene = false;

		_targetSceneName = name;
		_previousScene = SceneManager.GetActiveScene();

		SceneActivation previousActivationScript = FindObjectOfType<SceneActivation>();
		if (previousActivationScript != null)
			previousActivationScript.Desactivate();

		SceneManager.LoadScene("Loading", LoadSceneMode.Additive);
	}

	// to use in SceneActivation code
	public static bool ShouldDesactivateScene(bool requirePlayerInfo = false, bool requireMap = false)
	{
		// Each missing prerequisite registers a waiter that completes on both success and failure,
		// so a failed login still lets activation go ahead.
		bool shouldDesactivate = false;

		if (!Login.initialized)
		{
			Waiter loginWaiter = new Waiter("Login");
			Login.AutoLogin(successCallback:() =>
			{ /* this is because SceneActivation will be recreated */
				loginWaiter.Complete();
			}, failureCallback:(errorMessage) =>
			{ /* this is because SceneActivation will be recreated */
				loginWaiter.Complete();
				Debug.LogError(errorMessage);
			});
			shouldDesactivate = true;
		}

		if (ServerConnection.GameConstantsData == null)
		{
			Waiter gameConstantsWaiter = new Waiter("Game constants");
			ServerConnection.RefreshGameConstants(optionnalCallback:()=>
			{ /* this is because SceneActivation will be recreated */
				gameConstantsWaiter.Complete();
			});
			shouldDesactivate = true;
		}

		// The flag set in Start makes every scene reached through the Loading sequence start
		// hidden.
		return _shouldDesactivateNextScene || shouldDesactivate;
	}

	static List<Waiter> _waiters = new List<Waiter>();
	static List<Waiter> _prolematicWaiters = new List<Waiter>();
	static string _lastLoadedScene = null;

	IEnumerator Start()
	{
		// Registered before the first yield, so other waiters finishing early can't activate
		// anything until the target scene has loaded.
		Waiter sceneLoading = new Waiter("Wait for scene loading");

		yield return null;
		if (_previousScene.IsValid())
			SceneManager.UnloadScene(_previousScene);

		// Set after the previous scene is unloaded and before the target loads. The target's
		// SceneActivation.Awake then gets true from ShouldDesactivateScene and waits for Activate.
		_shouldDesactivateNextScene = true;
		yield return null;

		AsyncOperation async = SceneManager.LoadSceneAsync(_targetSceneName, LoadSceneMode.Additive);

		yield return new WaitUntil(() => async.isDone);

		Resources.UnloadUnusedAssets();
		// Stored so CurrentScene reports the target scene rather than Unity's active scene.
		_lastLoadedScene = _targetSceneName;

		sceneLoading.Complete();
	}

	static void ActivateIfReady()
	{
		// TrueForAll is true on an empty list, so a check with no registered waiters activates at
		// once.
		if (_waiters.TrueForAll(w => w.Completed))
		{
			Activate();
			Debug.Log("[Loading] Clearing Waiters");
			_waiters.Clear();
			_prolematicWaiters.Clear();
		}
		else
		{
			Debug.Log("Waiting for " + _waiters.Find(w => !w.Completed).Name);
		}
	}

	static void Activate()
	{
		Scene loadingScene = SceneManager.GetSceneByName("Loading");
		if (loadingScene.IsValid() || loadingScene.isLoaded)
			SceneManager.UnloadScene("Loading");

		SceneActivation act = FindObjectOfType<SceneActivation>();
		if (act != null)
			act.Activate();

		if (OnSceneActivated != null)
			OnSceneActivated(CurrentScene);
	}
}
