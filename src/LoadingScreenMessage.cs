/*
 * Shows a message prefab from the Resources folder once per run and hides it after a left or right
 * mouse click. Start instantiates the prefab under the configured parent, then starts a coroutine
 * that creates a Loading.Waiter, waits for the click, deactivates the message and completes the
 * waiter.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadingScreenMessage : MonoBehaviour
{
	[SerializeField]
	private string _prefabName = "Reset Message";

	[SerializeField]
	private Transform _parentTransform;

	/// <summary>
	/// Static, so the message is shown by only the first instance whose prefab loads; a failed load
	/// leaves it false so a later instance can try again.
	/// </summary>
	private static bool alreadyDisplayed = false;
	private GameObject _instantiatedMessage;

	private void Start()
	{
		if (!alreadyDisplayed && LoadPrefab())
		{
			alreadyDisplayed = true;
			StartCoroutine(WaitForUserInput());
		}
	}

	private bool LoadPrefab()
	{
		GameObject resource = Resources.Load($"Loading screen prefabs/{_prefabName}") as GameObject;
		if (resource == null)
		{
			Debug.LogErrorFormat("Could not load and instantiate prefab \"{0}\"", _prefabName);
			return false;
		}

		_instantiatedMessage = Instantiate(resource, _parentTransform, false);

		return true;
	}

	private IEnumerator WaitForUserInput()
	{
		var waiter = new Loading.Waiter("user input (soft launch message)");
		yield return new WaitUntil(() => Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1));
		// The instance is deactivated rather than destroyed, so it stays in the hierarchy.
		_instantiatedMessage.SetActive(false);
		waiter.Complete();
	}
}
