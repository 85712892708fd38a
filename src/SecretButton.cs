/*
 * Unlocks debug mode on this button's fifth click and on every click after it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SecretButton : MonoBehaviour {
	int StepLeft = 5;
	void Awake() => GetComponent<Button>().onClick.AddListener(() => {
		--StepLeft;
		if( StepLeft <= 0 ) {
			WelriTra.DebugOptions.UnlockDebugMode();
		}
	} );
}
