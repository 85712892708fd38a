using UnityEngine;
using ArabicSupport;

public class FixGUITextCS : MonoBehaviour {

	public string text;
	public bool tashkeel = true;
	public bool hinduNumbers = true;

	// Use this for initialization
	void Start () {
		// The text is shaped once at start, so later changes to text are not shown.
		gameObject.GetComponent<GUIText> ().text = ArabicFixer.Fix (text,tashkeel,hinduNumbers);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
