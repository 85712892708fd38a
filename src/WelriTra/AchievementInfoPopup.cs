/*
 * Fills a popup that describes one achievement and its reward from an
 * AchievementProgressClaimable, and closes it. RefreshInfo pushes the kind into an embedded
 * AchievementPanel, which sets up and supplies the title. It then writes the description and a
 * reward taken from the pending rewards first, otherwise from the upcoming ones. Close goes
 * through RequestClose and, for popups opened automatically, also starts a move tween and a scale
 * tween toward a scene object found by name.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
	public class AchievementInfoPopup : Popup
	{
		[SerializeField]
		private Text _info;
		[SerializeField]
		private Text _title;
		[SerializeField]
		private Text _rewardText;
		[SerializeField]
		private Image _rewardImage;
		[SerializeField]
		private AchievementPanel _achievement;
		[SerializeField]
		private Button _okButton;
		[SerializeField]
		private Button _claimButton;
		[SerializeField]
		private AnimationCurve _scaleTweenCurve = AnimationCurve.Linear(1f, 1f, 0f, 0f);

		private bool _autoPopup;

		private RectTransform _dampTweenTarget;
		private SmoothDampTween _smoothDampTween;
		private ScaleTween _scaleTween;

		public Button ClaimButton => _claimButton;

		public void RefreshInfo(Data.AchievementKind kind, Data.AchievementProgressClaimable achievProgress, bool autoPopup = false)
		{
			// Setting Kind runs the panel's InitializeAchivementPrefab, which sets the Title read
			// two lines below.
			_achievement.Kind = kind;
			_achievement.Refresh(achievProgress);
			_title.text = _achievement.Title;
			UpdateDescriptions(kind, achievProgress);

			UpdateReward(GetReward(achievProgress));

			// Stored for Close, which animates only when this is true.
			_autoPopup = autoPopup;

			//Disable ok button if pending rewards exist
			if (achievProgress.PendingRewards != null)
			{
				_okButton.gameObject.SetActive(false);
			}
			else
			{
				_okButton.gameObject.SetActive(true);
			}

		}

		public override void Close()
		{
			RequestClose();
			if ( _autoPopup)
			{
				// The lookup is by exact object name at close time; if nothing matches, an error
				// is logged and no animation runs.
				GameObject panelDamp = GameObject.Find("Image - Pending Claims");
				if (panelDamp == null)
				{
					Debug.LogError("Object not found for popup close animation.");
					return;
				}
				_dampTweenTarget = panelDamp.GetComponent<RectTransform>();
				_smoothDampTween = SmoothDampTween.StartNew(this, GetComponent<RectTransform>(), _dampTweenTarget, 0.15f);
				_scaleTween = ScaleTween.StartNew(this, GetComponent<RectTransform>(), _scaleTweenCurve, 0.15f);
			}
		}

		public void RequestClose()
		{
			// AllowClosing comes from Popup; when it is false this method does nothing.
			if (AllowClosing)
			{
				OnClose();
				PopupDisplayer.Instance.ClosePopup(this);
			}
		}

		private Data.Reward GetReward(Data.AchievementProgressClaimable achievProgress)
		{
			Data.Reward reward = null;
			if (achievProgress.PendingRewards != null)
			{
				// Only the first reward of the first pending entry is shown.
				reward = achievProgress.PendingRewards[0].Rewards.FirstOrDefault();
			}
			//Otherwise, show the next reward the player can claim after claiming the pending one
			else if (achievProgress.NextRewards != null)
			{
				reward = achievProgress.NextRewards.FirstOrDefault();
			}
			// Null when neither list is set; UpdateReward then hides both reward fields and logs a
			// warning.
			return reward;
		}

		private void UpdateReward(Data.Reward reward)
		{
			if (reward == null)
			{
				_rewardText.enabled = false;
				_rewardImage.enabled = false;
				Debug.LogWarning("A null reward was passed to the Achievement popup.");
				return;
			}

			_rewardText.enabled = true;

			Data.RewardType rewardType = reward.Type;
			Sprite sprite = GameSettings.CurrencyGuiData.GetSprite(rewardType);
			// Card rewards never use a currency sprite, even when one is found.
			if (sprite != null && rewardType != Data.RewardType.Card)
			{
				_rewardImage.enabled = true;
				_rewardImage.sprite = sprite;
				_rewardText.text = Localisation.Number(reward.Value);
			}
			else if (rewardType == Data.RewardType.Card)
			{
				_rewardImage.enabled = false;
				// The text key is built from the card type name in lower case, appended to
				// "gamevoc_card_".
				string cardName = Localisation.GetRawText("gamevoc_card_" + reward.CardType.ToString().ToLower());
				_rewardText.text = Localisation.GetFormattedText("achiev_card_reward_message", cardName);
			}
			else
			{
				_rewardText.enabled = false;
				_rewardImage.enabled = false;
				Debug.LogWarning("Reward type not recognized by popup: " + reward.Type);
			}
		}

		private void UpdateDescriptions(Data.AchievementKind kind, Data.AchievementProgressClaimable achievProgress)
		{
			// This is the gap between the two tier limits, not the points still missing: limits
			// 100 and 250 give 150.
			int remainPoints = achievProgress.CurrentLimit - achievProgress.PreviousLimit;

			// Pending rewards take precedence over both the final text and the remaining-points
			// text.
			if (achievProgress.PendingRewards != null)
			{
				_info.text = Localisation.GetFormattedText("popup_achievement_congrats");
			}
			else if (remainPoints == 0)
			{
				_info.text = Localisation.GetFormattedText("popup_achievement_finalCongrats");
				_achievement._claimButton.gameObject.SetActive(false);
				_okButton.gameObject.SetActive(false);
			}
			else
			{
                string remainPointsStr = remainPoints.ToString();
				switch (kind)
				{
					case Data.AchievementKind.MountainMiners:
					case Data.AchievementKind.TownsOfTrade:
					case Data.AchievementKind.MechAndMagic:
						// Star kinds show the next level instead: Level 2 gives "3 " followed by
						// the star word with the plural suffix for 3.
						remainPointsStr = (achievProgress.Level + 1).ToString();
						remainPointsStr += " ";
                        remainPointsStr += Localisation.GetRawText("gamevoc_star" + Localisation.GetPluralSuffix(achievProgress.Level + 1));
						break;
					case Data.AchievementKind.CompleteFirstTwoLevels:
					case Data.AchievementKind.CompleteFirstFourLevels:
					case Data.AchievementKind.UpgradeCard:
						// These kinds pass an empty argument to the text.
						remainPointsStr = string.Empty;
						break;
				}

				// The listed kinds choose a singular or plural key from remainPoints, not from the
				// star string; for example, Quests with 150 uses "achievKind_info_Quests" plus
				// GetPluralSuffix(150).
				switch (kind)
                {
					case Data.AchievementKind.Quests:
					case Data.AchievementKind.Crystallize:
					case Data.AchievementKind.Fusion:
					case Data.AchievementKind.Lair:
					case Data.AchievementKind.Blockchain:
					case Data.AchievementKind.Askian:
						_info.text = Localisation.GetFormattedText("achievKind_info_" + kind.ToString() + Localisation.GetPluralSuffix(remainPoints), remainPointsStr);
						break;
					default:
						_info.text = Localisation.GetFormattedText("achievKind_info_" + kind.ToString(), remainPointsStr);
						break;
				}
			}
		}
	}
}
