/*
 * MonoBehaviour whose private callback logs any received message as two error entries.
 */
using UnityEngine;

public class Mapator : MonoBehaviour {

	void Start () {
	
	}

    private void MessageCallback(string message)
    {
        Debug.LogError("message back:");
        Debug.LogError(message);
    }
}
