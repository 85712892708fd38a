/*
 * Fills a quest popup from either a regular quest status or a starter achievement quest, showing
 * name, description, element pin, reward and a progress bar, and wires the claim button. Both
 * refresh methods reset _claimableQuestName. It stays set only when a regular quest is claimable,
 * and ClaimReward uses it to choose the regular claim; otherwise it tries the starter claim. Start
 * records the bar's full width that UpdateProgression scales, so progress drawn before Start has
 * zero width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelriTra.Data;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace WelriTra
{

	/// <summary>
	/// Quest panel.
	/// </summary>
	public class QuestPanel : Popup
	{
		/// <summary>
		/// Pin element sprite.
		/// </summary>
		[Serializable]
		public class PinElementSprite
		{
			public Element element;
			public Sprite sprite;
		}

		[SerializeField]
		private RectTransform _mainPanel;

		[SerializeField]
		private Text _name;
		[SerializeField]
		private Text _description;
		[SerializeField]
		private Text _rewardValue;
		[SerializeField]
		private Image _element;
		[SerializeField]
		private Image _rewardImage;
		[SerializeField]
		private Image _progressionBar;
		[SerializeField]
		private Text _progressValue;
		[SerializeField]
		private Button _claimButton;
		[SerializeField]
		private Text _noQuestText;

		[SerializeField]
		private PinElementSprite[] pinSprites;

		/// <summary>
		/// Bar width as laid out at Start, scaled by the progress fraction in UpdateProgression.
		/// </summary>
		private float _fullProgBarWidth;
		/// <summary>
		/// Name of the regular quest that can be claimed right now, or null; null sends ClaimReward
		/// down the starter-quest path.
		/// </summary>
		private string _claimableQuestName;

		/// <summary>
		/// Last regular quest shown. Refresh(null) and RefreshStarterQuest leave it as it is, and
		/// ShowQuestInfo prefers it over the starter fields whenever it is set.
		/// </summary>
		private QuestStatus _questStatus;
		private AchievementsStatus _starterQuestStatus;
		private AchievementProgressClaimable _startQuestProgress;
		private AchievementKind _starterQuestKind;

		private PlayerScreen _playerScreenRef;

		public Button ClaimButton { get { return _claimButton; } }

		/// <param name="questName">Quest name.</param>
		/// <param name="optionalCallback">
		/// Optional callback to be called after the reward has been claimed.
		/// Argument is true if success, otherwise - false.
		/// </param>
		public static void ShowClaimReward(string questName, Action<bool> optionalCallback = null)
		{
			// The info popup stays up, with no close button, while the server claim runs; the
			// server callback closes it.
			PopupInfo claimRewardPopup = PopupMessageManager.NewInfoPopup(Localisation.GetFormattedText("popup_claimingReward"), false);
			claimRewardPopup.ShowCloseButton = false;

			ServerConnection.ClaimReward(ServerConnection.RewardSource.Quest, questName, (rewards, errMsg) =>
			{
				// Player info is refreshed with no callback whether or not the claim worked.
				ServerConnection.RefreshPlayerInfo(null);
				
				// Closing is enabled right before Close so the popup can be dismissed.
				claimRewardPopup.AllowClosing = true;
				claimRewardPopup.Close();

				if (optionalCallback != null)
				{
					// Success means a null error message, so even an empty message counts as
					// success.
					optionalCallback(errMsg == null);
				}
			});
		}

		/// <summary>
		/// Refresh the specified quest status.
		/// </summary>
		/// <param name="questStatus">Quest status.</param>
		/// <param name="canShowNoQuest">If set to <c>true</c> can show no quest.</param>
		public void Refresh(QuestStatus questStatus, bool canShowNoQuest = false)
		{
			// Unity's overloaded equality makes this false for a destroyed component, so calls on
			// a destroyed panel do nothing.
			if (this != null)
			{
				_claimableQuestName = null;
				
				// The no-quest text needs both a null status and the caller's permission;
				// ClaimReward gives permission only when this panel is the first sibling.
				this._noQuestText.gameObject.SetActive(questStatus == null && canShowNoQuest);
				_mainPanel.gameObject.SetActive(questStatus != null);

				if (questStatus != null)
				{
					_questStatus = questStatus;

					// Needs both the server's Claimable flag and Points at or above CurrentLimit:
					// 7 points of 10 keeps the button hidden even when Claimable is true.
					bool canClaim = questStatus.Claimable &&
									!(questStatus.CurrentLimit > questStatus.Points);

					this._name.text = GetDisplayName(questStatus.Name);
					this._description.text = GetQuestDescription(questStatus);

					// The pin comes from the element whose name starts the quest name; with no
					// match it uses Element.None.
					this._element.sprite = GetPinSpriteForElement(ExtractElementFromName(questStatus.Name));
					this._rewardValue.text = Localisation.Number(questStatus.Reward.Value);
					this._claimButton.gameObject.SetActive(canClaim);

					Sprite rewardSprite = GameSettings.CurrencyGuiData.GetSprite(questStatus.Reward.Type);
					if (rewardSprite != null)
						this._rewardImage.sprite = rewardSprite;
					else
						_rewardImage.gameObject.SetActive(false);

					UpdateProgression(questStatus.Points, questStatus.CurrentLimit);

					// Set last, and only for a claimable quest, so ClaimReward claims nothing the
					// panel does not show as claimable.
					_claimableQuestName = canClaim ? questStatus.Name : null;
				}
			}
		}

		public void RefreshStarterQuest(AchievementsStatus status, AchievementProgressClaimable starterQuest)
		{
			if (this != null)
			{
				_claimableQuestName = null;

				this._noQuestText.gameObject.SetActive(false);
				// The no-quest text is never shown for starter quests; a null starter quest just
				// hides the main panel.
				_mainPanel.gameObject.SetActive(starterQuest != null);

				if (starterQuest != null)
				{
					_starterQuestStatus = status;
					_startQuestProgress = starterQuest;
					_starterQuestKind = StarterQuests.GetKind(status, starterQuest);

					// With pending rewards, the shown reward is the first reward of the first
					// pending entry; otherwise it is the first upcoming reward.
					bool canClaim = starterQuest.PendingRewards != null && starterQuest.PendingRewards.Count > 0;

					this._name.text = StarterQuests.GetDisplayName(status, starterQuest);
					this._description.text = StarterQuests.GetDescription(status, starterQuest);

					// Starter quests always use the Element.None pin.
					this._element.sprite = GetPinSpriteForElement(Element.None);

					var reward = canClaim ?
								    starterQuest.PendingRewards.First().Rewards.First() :
								    starterQuest.NextRewards.First();

					this._rewardValue.text = Localisation.Number(reward.Value);
					this._claimButton.gameObject.SetActive(canClaim);

					Sprite rewardSprite = GameSettings.CurrencyGuiData.GetSprite(reward.Type);
					if (rewardSprite != null)
						this._rewardImage.sprite = rewardSprite;
					else
						_rewardImage.gameObject.SetActive(false);

					this._noQuestText.gameObject.SetActive(false);
					// Progress is level over LevelMax, so level 2 of 5 fills 40% of the bar.
					UpdateProgression(starterQuest.Level, starterQuest.LevelMax);
				}
			}
		}

		private void ClaimReward()
		{
			if (this != null)
			{
				// A non-empty name means the last Refresh showed a claimable regular quest.
				if (!string.IsNullOrEmpty(_claimableQuestName))
				{
					if (PopupDisplayer.QuestPopupDisplayed.Contains(_questStatus.Objective))
					{
						PopupDisplayer.QuestPopupDisplayed.Remove(_questStatus.Objective);
					}
					
					ShowClaimReward(_claimableQuestName, success =>
					{
						if (success && this != null)
						{
							// After a successful claim the panel is cleared; the no-quest text
							// appears only if this panel is the first child of its parent.
							Refresh(null, transform.GetSiblingIndex() == 0);
						}
						else
						{
							Debug.LogFormat("That's strange... {0}{1}", success, this == null);
						}
					});
				}
				else
				{
					TryClaimStarterReward();
				}
			}
		}

		private void TryClaimStarterReward()
		{
			// Relies on _startQuestProgress from an earlier RefreshStarterQuest, since it is read
			// without a null check.
			if (this != null && _startQuestProgress.PendingRewards != null)
			{
				var pendingRewards = new List<ClaimableReward>();
				// Copies the pending rewards, so RemoveAt in the callback changes this local list
				// and not the progress object.
				pendingRewards.AddRange(_startQuestProgress.PendingRewards);

				if (pendingRewards.Count > 0)
				{
					// The claim goes by achievement kind. On success the whole player page is
					// refreshed rather than this panel alone.
					AchievementPanel.ShowClaimReward(_starterQuestKind, success => 
					{
						if (success && this != null)
						{
							pendingRewards.RemoveAt(0);

							if (_playerScreenRef != null)
							{
								_playerScreenRef.RefreshPlayerPage();
							}
							else
							{
								Debug.LogWarning("Reference to player page for refreshing is null.");
							}
						}
					});
				}
			}
		}

		public void ShowQuestInfo()
		{
			// A stored regular quest takes priority; otherwise the starter quest fields are shown.
			if (_questStatus != null)
			{
				PopupDisplayer.Instance.RegisterQuestPopup(_questStatus);
			} 
			else
			{
				PopupDisplayer.Instance.RegisterStarterQuestPopup(_starterQuestStatus, _startQuestProgress);
			}
		}

		private void Start()
		{
			// May find no PlayerScreen; the starter claim callback then logs a warning instead of
			// refreshing.
			_playerScreenRef = FindObjectOfType<PlayerScreen>();

			_fullProgBarWidth = _progressionBar.rectTransform.rect.width;
			_claimButton.onClick.AddListener(ClaimReward);
		}

		private void UpdateProgression(int points, int max)
		{
			// The fraction is clamped to 0–1, so 3 of 12 points on a 200-wide bar gives 50, and 15
			// of 10 fills the bar.
			var barWidth = _fullProgBarWidth * Mathf.Clamp01(points / (float)max);

			_progressionBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, barWidth);
			// The text shows the raw numbers, so it can read past the max even when the bar is
			// full.
			_progressValue.text = Localisation.Number(points) + "/" + Localisation.Number(max);
		}

		private static Element ExtractElementFromName(string questName)
		{
			// Enum order settles overlaps: the first element whose lowercase name prefixes the
			// lowercase quest name wins.
			var elements = Enum.GetValues(typeof(Element)).Cast<Element>();

			foreach (var element in elements)
			{
				var elemName = element.ToString().ToLower();

				if (questName.ToLower().StartsWith(elemName))
				{
					return element;
				}
			}

			return Element.None;
		}

		private Sprite GetPinSpriteForElement(Element element)
		{
			return pinSprites.First(p => p.element == element).sprite;
		}

		private static string GetDisplayName(string questName)
		{
			string key = "quest_title_" + questName;
			return Localisation.GetFormattedText(key);
		}

		private static string GetQuestDescription(QuestStatus quest)
		{
			// Elemental-affinity quests use an element-specific key. Other objectives build the
			// key from the enum name. Both add a plural suffix and pass CurrentLimit as the format
			// argument.
			switch (quest.Objective)
			{
				case QuestObjective.ElementalAffinity:
				{
					Element element = ExtractElementFromName(quest.Name);
					string elemKey = Localisation.GetElementKeySuffix(element);

					return Localisation.GetFormattedText("quest_objective_play_battle_with_element_" + elemKey + Localisation.GetPluralSuffix(quest.CurrentLimit), quest.CurrentLimit);
				}
				default:
				{
					var key = "quest_objective_" + quest.Objective.ToString() + Localisation.GetPluralSuffix(quest.CurrentLimit);
					return Localisation.GetFormattedText(key, quest.CurrentLimit);
				}
			}
		}
	}
}
