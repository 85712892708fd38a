/*
 * Shows a fixed integer in the attached Text through Localisation.Number. It refreshes at start
 * and on every localisation update, and unsubscribes when destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
	[RequireComponent(typeof(Text))]
	public class LocalisedNumber : MonoBehaviour
	{
		[SerializeField] int number;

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
	        GetComponent<Text>().text = Localisation.Number(number);
		}
	}
}
