/*
 * On start, checks whether the player just won a level that is in their completed levels and that
 * ends one of the configured campaigns. If so, and the dialog has not been rated yet, it shows the
 * rate-app prompt through RateBox. The controller also acts as RateBox's alert adapter: it shows
 * its own dialog popup and calls the positive handler only for an Ok response.
 */
using PaperPlaneTools;
using WelriTra.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WelriTra {

	public class RateMeController : MonoBehaviour, IAlertPlatformAdapter {
		public string appStoreAppId;
		public string playStoreAppBundleId;
		public int[] askForCampaigns;
		public DialogPopup rateMePopup;

		void Start()
		{
			if (ServerConnection.PlayerInfo == null) {
				Debug.LogWarning ("Couldn't start RateMeController");
				return;
			}

			int levelId = Game.LastLevelId;
			bool playerHasWon = Game.LastLevelWasWon;
			// There are no braces, so this condition guards the whole following if. A negative id
			// means there is no last level to check.
			if (levelId >= 0 && playerHasWon && ServerConnection.PlayerInfo.CompletedLevels.Contains (levelId))
			if (ShouldAskForLevelId (levelId)) {
				Debug.LogWarning ("The player has just won a game. " + levelId);
				if (!RateBox.Instance.Statistics.DialogIsRated) {
					//Request to show the Alert dialog if appropriate. 
					RateBox.Instance.Init(RateBox.GetStoreUrl(appStoreAppId,playStoreAppBundleId)); 
					RateBox.Instance.AlertAdapter = this;
					RateBox.Instance.ForceShow ("Rate Me", "Congratulation! Would you help us by rating Spells of Genesis?", "rate", "later", null); 
				}
			}
		}

		bool ShouldAskForLevelId(int id)
		{
			// Campaign numbers are 1-based: e.g. 2 looks up index 1. Numbers outside the list give
			// null and are dropped.
			IEnumerable<Campaign> validCampaigns = askForCampaigns.Select (campaignNumber => ServerConnection.Map.Campaigns.GetItemOrNull (campaignNumber - 1))
				.Where (c => c != null);
			
			// A campaign's end level is the last level of its first star group.
			IEnumerable<int> campaignsEndLevelIds = validCampaigns.Select (c => c.Stars.First ().Levels.Last ().Id);
			return campaignsEndLevelIds.Contains (id);
		}

		#region IAlertPlatformAdapter implementation
		public void SetOnDismiss (Action action)
		{
			// Each call adds another listener; earlier ones are not removed.
			rateMePopup.OnCloseCallback.AddListener (action.Invoke);
		}

		public void Show (Alert alert)
		{
			print ("shoing");
			rateMePopup.Callback = (DialogPopup.Response response) => {
				// Any response other than Ok does nothing here.
				if (response == DialogPopup.Response.Ok) {
					alert.PositiveButton.Handler.Invoke ();
				}
			};
			PopupDisplayer.Instance.DisplayPopup (rateMePopup);
		}

		public void Dismiss ()
		{
			if (rateMePopup != null && !rateMePopup.closed) {
				rateMePopup.Close ();
			}
		}

		public void HandleEvent (string name, string value)
		{
			// irrelevant for us
			Debug.Log("recieved event " + name + " with value " + value);
		}
		#endregion
	}
}
