/*
 * Fills the attached Text with the translation of its key at start and after every localisation
 * update, and unsubscribes when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
	[RequireComponent(typeof(Text))]
	public class LocalisedText : MonoBehaviour
	{
		public string key;

		void Start ()
	    {
			UpdateText ();
			Localisation.localisationDataUpdated += UpdateText;
		}
		
		void OnDestroy ()
	    {
			Localisation.localisationDataUpdated -= UpdateText;
		}
		
		void UpdateText ()
	    {
			string txt = Localisation.GetFormattedText (key);
			// While a fetch is pending the lookup returns the bare key, so the text is blanked. An
			// empty result instead keeps the current text behind a single "$", with any earlier
			// "$" stripped so repeated updates don't stack them.
			if (Localisation.LoadingData)
				txt = string.Empty;
	        else if (txt == null || txt == string.Empty)
				txt = "$" + GetComponent<Text> ().text.TrimStart('$');
	        GetComponent<Text>().text = txt;
		}
	}
}
