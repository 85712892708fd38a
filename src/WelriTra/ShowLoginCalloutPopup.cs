/*
 * Each frame, shows the login callout only while the account is lazy, the current page is not
 * named "Player Page", and reminding is on. CheckRemind turns reminding on once the tutorial's
 * main arc is complete, and DontRemind turns it off.
 */
using UnityEngine;
using WelriTra.Tutorial;

namespace WelriTra
{
	public class ShowLoginCalloutPopup : MonoBehaviour
	{
		[SerializeField]
		private RectTransform _loginCallout;
		private bool _remind = false;

		private void Start()
		{
			LoginPopupCheck();
		}

		void Update()
		{
			LoginPopupCheck();
		}

		void LoginPopupCheck()
		{
			bool show = ServerConnection.IsLazyAccount &&
			            MainScreen.Instance.CurrentPage.name != "Player Page" && _remind;

			_loginCallout.gameObject.SetActive(show);
		}

		public void Remind()
		{
			_remind = true;
		}

		public void DontRemind()
		{
			_remind = false;
		}

		public void CheckRemind()
		{
			if (TutorialManager.IsMainArcComplete && ServerConnection.IsLazyAccount)
			{
				Remind();
			}
		}
	}
}
