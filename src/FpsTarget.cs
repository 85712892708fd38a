using UnityEngine;

public class FpsTarget : MonoBehaviour {
    public int vSync;
    public int frameRate = 60;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
        // Reapplied each frame, so inspector edits apply immediately.
        Application.targetFrameRate = frameRate;
        // A nonzero vSync makes Unity ignore targetFrameRate.
        QualitySettings.vSyncCount = vSync;
    }
}
