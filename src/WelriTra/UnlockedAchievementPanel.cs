/*
 * Popup that reports an unlocked achievement reward in one of two modes and passes the player's
 * choice on to callbacks. ShowForAutoClaimedReward handles only the experience achievement,
 * showing its max-stamina gain with the OK panel; ShowForClaimableReward lists the achievement,
 * level and each reward with the claim-later panel. Claim and Later copy and clear the stored
 * reward and claimed callback before closing, so a second press finds no reward to claim; Claim
 * sends the claim to the server and reports the outcome in the response handler.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using WelriTra.Data;

namespace WelriTra
{
	public class UnlockedAchievementPanel : Popup
	{
		[SerializeField] private Text _message;
		[SerializeField] private RectTransform _claimLaterPanel;
		[SerializeField] private RectTransform _okPanel;

		private ClaimableReward _currentReward;
		private Action<bool> _claimedCallback;
		private Action _closedCallback;

		public void ShowForAutoClaimedReward(ClaimableReward reward, Action optionnalCallback = null)
		{
			// State is reset first so callbacks from an earlier popup never carry over, even when
			// this method returns early.
			_currentReward = null;
			_claimedCallback = null;
			_closedCallback = null;

			// Unity's overloaded comparison makes this false once the component has been
			// destroyed.
			if (this != null && reward != null)
			{
				// Any other achievement skips the popup and calls the callback at once, so the
				// caller's flow goes on.
				if (reward.Achievement != "experienceAchievement")
				{
					if (optionnalCallback != null)
					{
						optionnalCallback();
					}
					return;
				}

				_currentReward = reward;
				_closedCallback = optionnalCallback;

				// First throws if the reward list holds no MaxStamina entry.
				int staminaValue = reward.Rewards.First(r => r.Type == RewardType.MaxStamina).Value;
				_message.text = Localisation.GetFormattedText("achiev_levelUP_staminaMsg", staminaValue);

				_claimLaterPanel.gameObject.SetActive(false);
				_okPanel.gameObject.SetActive(true);

				ShowPopup();
			}
		}

		public void ShowForClaimableReward(ClaimableReward claimableReward, Action<bool> optionnalCallback = null)
		{
			_currentReward = null;
			_claimedCallback = null;
			_closedCallback = null;

			if (this != null && claimableReward != null)
			{
				_currentReward = claimableReward;
				_claimedCallback = optionnalCallback;

				string achievementName = Localisation.GetRawText(claimableReward.Achievement);
				string message = Localisation.GetFormattedText("achiev_unlocked_msg", achievementName);

				message += "\n" + Localisation.GetFormattedText("gamevoc_level_equal", claimableReward.LevelPassed);

				// Aggregate with no seed joins the reward lines with newlines, so rewards "A" and
				// "B" give "A\nB"; an empty list makes it throw.
				message += "\n" + claimableReward.Rewards.
					Select(r => Localisation.GetFormattedText("reward_type_and_value", Localisation.GetRawText(r.Type.ToString()), r.Value)).
					Aggregate((aggr, s) => aggr += "\n" + s);

				_message.text = message;

				_claimLaterPanel.gameObject.SetActive(true);
				_okPanel.gameObject.SetActive(false);

				ShowPopup();
			}
		}

		public void Claim()
		{
			ClaimableReward achievementToClaim = _currentReward;
			Action<bool> claimedHandler = _claimedCallback;
			Action closedHandler = _closedCallback;

			_currentReward = null;
			_claimedCallback = null;

			if (this != null)
			{
				Close();
			}

			// In the auto-claimed mode only the closed handler is set, so it alone runs once the
			// server answers.
			if (achievementToClaim != null)
			{
				// The claimed handler gets false when the server returns an error; the error is
				// shown in a popup first.
				ServerConnection.ClaimUnlockedReward(achievementToClaim, (rewards, errMsg) =>
				{
					if (errMsg != null)
					{
						PopupMessageManager.ShowPopupMessage(errMsg, true, null);
					}

					if (claimedHandler != null)
					{
						claimedHandler(errMsg == null);
					}
					if (closedHandler != null)
					{
						closedHandler();
					}
				});
			}
		}

		public void Later()
		{
			Action<bool> claimedHandler = _claimedCallback;
			Action closedHandler = _closedCallback;

			_currentReward = null;
			_claimedCallback = null;

			if (this != null)
			{
				Close();
			}

			// Later counts as not claimed, so the claimed handler gets false before the closed
			// handler runs.
			if (claimedHandler != null)
			{
				claimedHandler(false);
			}

			if (closedHandler != null)
			{
				closedHandler();
			}
		}
	}
}
