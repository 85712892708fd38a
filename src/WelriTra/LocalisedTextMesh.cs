/*
 * Keeps a TextMesh showing the localised text for key, setting it in Start and again on each
 * localisation data update until destroyed.
 */
namespace WelriTra {
	using UnityEngine;

	[RequireComponent(typeof(TextMesh))]
	public class LocalisedTextMesh : MonoBehaviour {

		public string key;

		void Start() {
			UpdateText();
			Localisation.localisationDataUpdated += UpdateText;
		}

		void OnDestroy() {
			Localisation.localisationDataUpdated -= UpdateText;
		}

		void UpdateText() {
			GetComponent<TextMesh>().text = Localisation.GetFormattedText(key);
		}
	}
}
