/*
 * Runs automatic login on startup and handles the result. On success it loads localised text and
 * either starts the first campaign level or loads the Main scene. On failure it shows an error
 * panel whose retry button does something different for each recorded error type. errorType,
 * written on failure, is the state that TryLoginOrGoToStore later reads.
 */
namespace WelriTra
{
	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections;
	using WelriTra.Data;

	public class AutoLogin : MonoBehaviour
	{
		[SerializeField] private RectTransform _errorPanel;
		[SerializeField] private Text _errorMessage;
		[SerializeField] private Button _retryButton;
		[SerializeField] private Text _retryButtonText;

		private string errorType;

		private void Start()
		{
			// The image cache is cleared only when the preference is missing; the current client
			// version is then stored, so later launches keep the cache.
			float lastInstalledVersion = PlayerPrefs.GetFloat("lastInstalledVersion", -1);
			if (lastInstalledVersion < 0)
			{
				WelriTra.Data.CardImageFetcher.ClearImagesCache();
			}
			PlayerPrefs.SetFloat("lastInstalledVersion", GameConstants.ClientVersion);
			TryLogin();
		}

		private void OnLoginSuccess()
		{
			// A user name or email that starts with "lazy", in any letter case, turns SetLazyHack
			// on; any other turns it off.
			if (ServerConnection.EmailOrUsername.ToLower().StartsWith("lazy"))
			{
				ServerConnection.SetLazyHack(true);
			}
			else
			{
				ServerConnection.SetLazyHack(false);
			}
			
			Localisation.GetAllLocalisedText();
			if (ShouldLoadTutorial())
			{
				// A player with no completed levels goes straight to the first level of the first
				// star of the first campaign.
				Game.PlayLevel(ServerConnection.Map.Campaigns[0].Stars[0].Levels[0], -1);
			}
			else
			{
				Loading.LoadScene("Main");
			}

			// Runs after the scene load or level start has been requested, using the logged-in
			// player's id.
			FyberService.Instance.Init(ServerConnection.PlayerInfo.PlayerId);
		}

		private void OnLoginFailure(string message)
		{
			// This failure message returns at once, so no error panel is shown.
			if (message == "Unexpected response data")
			{
				return;
			}
			
			_errorPanel.gameObject.SetActive(true);
			// Kept so that the retry button knows which action to take.
			errorType = message;
			// A connection error is shown at once; other errors go through the coroutine, which
			// waits for localisation data first.
			if (message == "CONNEXION_ERROR")
			{
				message = Localisation.GetLocalisedConnexionErrorMsg();
						
				_retryButton.gameObject.SetActive(true);
				_retryButtonText.text = Localisation.GetLocalisedRetryButton();
				
				_errorMessage.text = message;
			}
			else
			{
				StartCoroutine(DispalyErrorMessage(message));
			}
		}

		private IEnumerator DispalyErrorMessage(string message)
		{
			// Waits one frame at a time until Localisation has finished loading, so that the
			// localised texts below are available.
			while (Localisation.LoadingData)
			{   
				yield return null;
			}
			
			if (message == "UPDATE_APP")
			{
				message = Localisation.GetFormattedText("start_warning_update_app");
				_retryButton.gameObject.SetActive(true);
				_retryButtonText.text = Localisation.GetFormattedText("start_go_to_store_button");
			}
			else if (message == "CONNEXION_ERROR")
			{
				message = Localisation.GetLocalisedConnexionErrorMsg();
						
				_retryButton.gameObject.SetActive(true);
				_retryButtonText.text = Localisation.GetLocalisedRetryButton();
			}
			else if(ConnectionWatcher.IsInternetReachable)
			{
				_retryButton.gameObject.SetActive(true);
				_retryButtonText.text = Localisation.GetFormattedText("login_login_button");
			}
			else if (ServerConnection.ApiPath.Contains("192.168"))
			{
				_retryButton.gameObject.SetActive(true);
			}
			else
			{
				_retryButton.gameObject.SetActive(false);
			}
					
			_errorMessage.text = message;
		}

		public void GoToStorePage()
		{
			Application.OpenURL("market://details?id=com.example.spellsofgenesis");
		}
		
		private static bool ShouldLoadTutorial()
		{
			return ServerConnection.PlayerInfo.CompletedLevels.Length == 0;
		}

		public void TryLoginOrGoToStore()
		{
			// Each branch needs the internet to be reachable; when it is not, pressing retry does
			// nothing.
			if (errorType == "CONNEXION_ERROR" && ConnectionWatcher.IsInternetReachable)
			{
				_errorMessage.text = "...";
				_retryButton.gameObject.SetActive(false);
				TryLogin();
			}
			else if (errorType == "UPDATE_APP" && ConnectionWatcher.IsInternetReachable)
			{
				_errorMessage.text = "...";
				_retryButton.gameObject.SetActive(false);
				GoToStorePage();
			}
			else if (errorType == "CREDENTIAL_ISSUE" && ConnectionWatcher.IsInternetReachable)
			{
				_errorMessage.text = "...";
				_retryButton.gameObject.SetActive(false);
				LoadLoginScene();
			}
			else if (ConnectionWatcher.IsInternetReachable)
			{
				_errorMessage.text = "...";
				_retryButton.gameObject.SetActive(false);
				LoadLoginScene();
			}
		}
		
		private void TryLogin()
		{
			// Localised text is only requested while online; the login attempt itself is made
			// either way.
			if (ConnectionWatcher.IsInternetReachable)
			{
				Localisation.GetAllLocalisedText();
			}
			
			Login.AutoLogin(OnLoginSuccess, OnLoginFailure);
		}
		
		private void LoadLoginScene()
		{
			Loading.LoadScene("Login");
		}
	}
}
