/*
 * Hides this object at start unless debug mode and debug UIs are both on.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugUiElement : MonoBehaviour {

	void Start () {
        gameObject.SetActive(WelriTra.DebugOptions.DebugModeEnabled && WelriTra.DebugOptions.ShowDebugUIs);
    }
}
