/*
 * Simple public methods for UI events to call: scene loads, starting levels, inserting text into
 * an input field, opening web pages, a stamina refill purchase, quitting, and leaving the
 * tutorial. Most pass straight to static services. A few look up scene objects by type when they
 * are called.
 */
namespace WelriTra {
	using System;
	using System.Collections;
	using System.Linq;
	using Tutorial;
	using UnityEngine;
	using UnityEngine.EventSystems;
	using UnityEngine.UI;

	public class HelperEventMethods : MonoBehaviour {
		public void LoadMainScene() {
			// The main scene loads only once player info exists. Otherwise the current scene stays
			// and a warning is logged.
			if (ServerConnection.PlayerInfo != null) {
				Loading.LoadScene("Main");
			} else {
				Debug.LogWarning("Not loading main scene due to null player info. Probably no internet connexion.");
			}
		}
		
		public void LoadPlayScene() {
			Loading.LoadScene("Play");
		}

		public void LoadLoginScene() {
			Loading.LoadScene("Login");
		}

		public void SelectNextInteractable() {
			EventSystem eventSystem = EventSystem.current;
			// Moves selection down through UI navigation, but not while the event system is
			// already changing selection. When nothing lies below, selection stays where it is.
			if (!eventSystem.alreadySelecting) {
				Selectable selectable = eventSystem.currentSelectedGameObject.GetComponent<Selectable>();
				Selectable next = selectable.FindSelectableOnDown();
				if (next != null) {
					eventSystem.SetSelectedGameObject(next.gameObject);
				}
			}
		}

		#region LEVELS scene
		
		public void PlayLevel(int levelId) {
			// The level is fetched asynchronously, and play starts in the callback once it
			// arrives.
			ServerConnection.GetLevel(levelId, delegate(Data.Level level) {
				Game.PlayLevel(level, -1);
			});
		}
		
		public void PlayCustomLevel() {
			Game.PlayCustomLevel();
		}

		#endregion

		#region UI

		public void InsertString(string str) {
			InputField inputField = this.transform.GetComponent<InputField>();
			inputField.text += str;
			// The text is appended at once. Reselecting the field and moving the caret are left to
			// the coroutine below.
			this.StartCoroutine(Select(inputField));
		}
		
		/// <summary>
		/// Each step waits a frame, so the field has processed the selection before the caret is
		/// moved to the end of the text.
		/// </summary>
		private IEnumerator Select(InputField inputField) {
			yield return null;
			EventSystem eventSystem = EventSystem.current;
			eventSystem.SetSelectedGameObject(inputField.gameObject);
			yield return null;
			inputField.MoveTextEnd(true);
		}

		#endregion

		public void OpenUserRegistrationWebPage() {
			Application.OpenURL("https://game.example/register");
		}

		public void OpenForgotPasswordWebPage() {
			Application.OpenURL("https://game.example/forgot_password");
		}

		public void OpenProfileWebPage() {
			Application.OpenURL("https://game.example/profile");
		}

		public void OpenCommunityPage() {
			Application.OpenURL("https://game.example/community");
		}

		public void OpenFeedbackPage() {
			Application.OpenURL("https://feedback.example");
		}

		public void OpenGameguidePage() {
			Application.OpenURL("https://game.example/game_tutorial");
		}

		public void OpenTermsPage() {
			Application.OpenURL("http://studio.example/toc/terms-and-conditions.html");
        }
		
		public void OpenLeaderboardsPage() {
			Application.OpenURL("https://game.example/game_leaderboard&user=" + ServerConnection.EmailOrUsername);
		}

		public void OpenLeaderboardsPageOrWebview() {
			RuntimePlatform platform = Application.platform;

			// Editors and mobile players show the in-app leaderboard page. All other platforms
			// open the leaderboard URL in a browser.
			if (platform == RuntimePlatform.OSXEditor || platform == RuntimePlatform.WindowsEditor || platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android) {
				MainScreen.Instance.ShowPageByName("Leaderboard Page");
			} else {
				string url = "https://game.example/game_leaderboard&user=" + ServerConnection.EmailOrUsername;
				// Browser
				OpenUrlInNewTab(url);
			}
		}

		private void OpenUrlInNewTab(string url) {
			if (Application.platform == RuntimePlatform.WebGLPlayer) {
				// On WebGL the page runs window.open. Backslashes are escaped before double
				// quotes, so the escapes added for quotes are not doubled, and the URL stays
				// inside the JavaScript string literal.
				Application.ExternalEval(@"window.open(""" + url.Replace(@"\", @"\\").Replace(@"""", @"\""") + @""")");
			} else {
				Debug.LogWarning(url);
				Application.OpenURL(url);
			}
		}

		public void RefillStaminaPurchase() {
			WelriTra.Data.Shop shop = FindObjectOfType<ShopScreen>().Shop;
			// The offer is found by its exact name, "Refill Stamina".
			var offer = shop.Offers.FirstOrDefault(o => o.name == "Refill Stamina");
			Debug.LogWarning(offer.name);
			ShopPanel.BuyOffer(offer);
		}

		public void QuitApplication() {
			UnityEngine.Application.Quit();
		}

		public void ExitTutorial() {
			// Leaves the tutorial through the manager's exit path, passing an empty message and
			// false.
			FindObjectOfType<TutorialManager>().TutorialErrorSafeExit(string.Empty, false);
		}
	}
}
