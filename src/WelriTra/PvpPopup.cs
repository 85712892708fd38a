/*
 * A popup that lists PvP opponents together with the player's PvP rank and upcoming rank rewards.
 * Each Refresh resets both cached results and fires two independent server requests. Each callback
 * stores its result and calls UpdateIfReady, so the display is built only once both have arrived,
 * whichever finishes last. While the popup is enabled, Refresh also runs on every player-info
 * update.
 */
using System.Linq;
using WelriTra.Data;
using static WelriTra.Data.Level;
using UnityEngine;

namespace WelriTra
{
	public class PvpPopup : Popup
	{
		[SerializeField]
		public Transform _opponentContainer;

		[SerializeField]
		public Transform _loadingMessage;

		[SerializeField]
		public Transform _scoutPanel;

		[SerializeField]
		public ScoreProgress _pvpRank;

		[SerializeField]
		public RewardDisplay _rewardDisplay;

		private AchievementsStatus _achievementStatus;

		private PvpOpponentData[] _opponents;
		
		private void OnEnable()
		{
			ServerConnection.PlayerInfoUpdated += Refresh;
		}

		private void OnDisable()
		{
			ServerConnection.PlayerInfoUpdated -= Refresh;
		}

		public override void ShowPopup()
		{
			base.ShowPopup();

			// The loading state stays on screen until UpdateDisplay runs after both responses.
			ShowLoading();

			Refresh();
		}

		public void Refresh()
		{
			// Both fields are cleared so that a result left from an earlier refresh cannot pair
			// with only one new response.
			_opponents = null;
			_achievementStatus = null;

			ServerConnection.GetPvpOpponents((opponents, errorMsg) =>
			{
				_opponents = opponents;

				// On an opponent error the popup closes and shows the server message, and the
				// display is never built.
				if(errorMsg != null)
				{
					Close();
					PopupMessageManager.ShowPopupMessage(errorMsg);
					return;
				}

				UpdateIfReady();
			});

			ServerConnection.GetAchievementsAndQuestsStatuses((achievementStatus, questStatus, errorMsg) =>
			{
				_achievementStatus = achievementStatus;

				UpdateIfReady();
			});
		}

		private void UpdateIfReady()
		{
			if(_opponents != null && _achievementStatus != null)
			{
				UpdateDisplay(_opponents, _achievementStatus);
			}
		}

		private void ShowLoading()
		{
			_pvpRank.gameObject.SetActive(false);
			_opponentContainer.gameObject.SetActive(false);
			_loadingMessage.gameObject.SetActive(true);
		}

		private void UpdateDisplay(PvpOpponentData[] opponents, AchievementsStatus achievementStatus)
		{
			if(opponents == null)
			{
				Close();

				return;
			}

			if(achievementStatus != null && achievementStatus.PvpExperienceAchievement != null)
			{
				_pvpRank.gameObject.SetActive(true);
				_pvpRank.Refresh(achievementStatus.PvpExperienceAchievement);

				AchievementProgress progress = achievementStatus.PvpExperienceAchievement;

				Reward[] rewards = progress.NextRewards.ToArray();

				// The reward preview is hidden while this condition holds; it also hides when
				// there are no next rewards.
				bool hasClaimableReard = progress.LastLevelClaimed > progress.Level;

				if(rewards != null && rewards.Length > 0 && !hasClaimableReard)
				{
					_rewardDisplay.gameObject.SetActive(true);
					_rewardDisplay.Refresh(rewards);
				}
				else
				{
					_rewardDisplay.gameObject.SetActive(false);
				}
			}
			else
			{
				_pvpRank.gameObject.SetActive(false);
			}

			_opponentContainer.gameObject.SetActive(true);
			_loadingMessage.gameObject.SetActive(false);

			bool emptySlotExists = false;

			// The argument true includes inactive panels, so slots hidden by an earlier refresh
			// are reused.
			PvpOpponentPanel[] panels = _opponentContainer.GetComponentsInChildren<PvpOpponentPanel>(true);

			for(int i = 0; i < panels.Length; ++i)
			{
				PvpOpponentPanel panel = panels[i];

				// Panels and opponents are paired by index; panels beyond the opponent count get
				// null and hide. Example: three panels and two opponents leave the third hidden
				// and turn the scout panel on.
				PvpOpponentData opponent = opponents.GetItemOrNull(i);

				if(opponent == null)
				{
					emptySlotExists = true;
				}

				panel.Refresh(opponent);
			}

			_scoutPanel.gameObject.SetActive(emptySlotExists);
		}
	}
}
