/*
 * Deactivates this game object whenever the app runs on the chosen platform.
 */
using UnityEngine;

public class HideForPlatform : MonoBehaviour
{
	public RuntimePlatform _hideForPlatform;

	void Awake()
	{
		Refresh();
	}

	public void Refresh()
	{
		gameObject.SetActive(!(Application.platform == _hideForPlatform));
	}
}
