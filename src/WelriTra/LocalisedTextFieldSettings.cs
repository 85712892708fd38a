/*
 * Mirrors a UI Text field's alignment when the language is Arabic. Awake saves the authored
 * alignment and derives a mirrored one, then each localisation data update swaps between the two.
 */
namespace WelriTra {
	using UnityEngine;
	using UnityEngine.UI;

	[RequireComponent(typeof(Text))]
	public class LocalisedTextFieldSettings : MonoBehaviour {

		private Text textField;
		private TextAnchor defaultAlignment;
		private TextAnchor arabicAlignment;
		private string currentSetting = "Default";

		private void Awake() {
			Localisation.localisationDataUpdated += UpdateTextFieldSettings;
			textField = GetComponent<Text>();
			StoreAlignments();
		}

		private void OnDestroy() {
			Localisation.localisationDataUpdated -= UpdateTextFieldSettings;
		}

		/// <summary>
		/// The alignment changes only when the language crosses into or out of Arabic, as tracked
		/// by currentSetting, so repeated updates in the same language leave it alone.
		/// </summary>
		private void UpdateTextFieldSettings() {
			if (Localisation.Language == "Arabic" && currentSetting != "Arabic") {
				textField.alignment = arabicAlignment;
				currentSetting = "Arabic";
			} else if (Localisation.Language != "Arabic" && currentSetting == "Arabic") {
				textField.alignment = defaultAlignment;
				currentSetting = "Default";
			}
		}

		private void StoreAlignments() {
			defaultAlignment = textField.alignment;
			// Only LowerLeft, MiddleRight and UpperLeft are mirrored; any other anchor, such as
			// MiddleCenter, stays the same in Arabic.
			if (defaultAlignment == TextAnchor.LowerLeft) {
				arabicAlignment = TextAnchor.LowerRight;
			} else if (defaultAlignment == TextAnchor.MiddleRight) {
				arabicAlignment = TextAnchor.MiddleLeft;
			} else if (defaultAlignment == TextAnchor.UpperLeft) {
				arabicAlignment = TextAnchor.UpperRight;
			} else {
				arabicAlignment = defaultAlignment;
			}
		}
	}
}
