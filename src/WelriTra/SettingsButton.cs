/*
 * Tags a GameObject with a SettingsButtons kind that SettingsMenu uses to show or hide it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra {
	public class SettingsButton : MonoBehaviour {
		[SerializeField] private SettingsButtons button;

		public SettingsButtons Button {
			get { return button; }
		}
	}
}
