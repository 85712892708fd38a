/*
 * Popup with one button per wallet app. Each asks the shared controller to link that app, then
 * closes the popup.
 */
namespace WelriTra {
	using UnityEngine;
	using UnityEngine.UI;

	public class LinkWalletMenuPopup : Popup {
		[SerializeField]
		private GameObject _bookOfOrbGroup;
		[SerializeField]
		private Button _bookOfOrbButton;

		public void LinkToBoo() {
			LinkWalletController.Instance.LinkToApp(LinkWalletController.App.BookOfOrbs);
			Close();
		}

		public void LinkToIndis() {
			LinkWalletController.Instance.LinkToApp(LinkWalletController.App.IndisquareWallet);
			Close();
		}
	}
}
