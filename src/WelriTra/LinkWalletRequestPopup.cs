namespace WelriTra {
	using UnityEngine;
	
	public class LinkWalletRequestPopup : Popup {
		public void StartLinkWalletProcess() {
			// Hands the link request to the shared controller, then closes this popup.
			LinkWalletController.Instance.AskLink();
			Close();
		}
	}
}
