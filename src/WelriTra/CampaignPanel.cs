/*
 * A popup that shows a campaign at the player's next uncompleted level. Show picks that level and
 * its star, then fills the panel in turn: name, stamina, flag, progression bar, stars, card
 * reward, story, rules, character, boost and the star-reward carousel. Battle checks stamina, team
 * size and connection, in that order, before starting the level. Update re-checks the same
 * conditions every frame to grey out the battle button. _panelSlider switches between panel 1 and
 * panel 2, which holds the reward carousel. Hide and OnClose reset the static and per-show state.
 */
namespace WelriTra
{
	using System;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.UI;

	using WelriTra.Data;

	public class CampaignPanel : Popup
	{
		[SerializeField] private PanelSlider	_panelSlider;
		[SerializeField] private Text			_name;
		[SerializeField] private Text			_storyTitle;
		[SerializeField] private Text			_storyBody;
		[SerializeField] private Text			_starLeft;
		[SerializeField] private Text			_starRight;
		[SerializeField] private Text			_boostText;
		[SerializeField] private Image			_bossSign;
		[SerializeField] private RectTransform[]	_progressionBars;
		[SerializeField] private Image				_flag;
		[SerializeField] private Color[]			_flagColors;
		[SerializeField] private RectTransform[]	_campaignCharacters;
		[SerializeField] private LevelRuleSlot[]	_ruleSlots;
		[SerializeField] private Text			_stamina;
		[SerializeField] private RectTransform	_warningStamina;
		[SerializeField] private RectTransform	_warningTeam;
		[SerializeField] private Image			_battleButtonImage;
		[SerializeField] private Button			_backButton;
		[SerializeField] private Popup	_refillStaminaPopup;

		// card rewards
		[SerializeField] private CardInfoPanel				_cardReward;
		[Header("Card Rewards")]
		[SerializeField] private CompletitionDisplay		_starsCompletiton;
		[SerializeField] private Carousel					_carousel;
		[SerializeField] private CampaignCardRewardsDisplay	_campaignCardRewardsDisplay;

		private CampaignStar	_campaignStar;
		private Level			_level;

		/// <summary>
		/// Set true by UpdateRules when any rule slot is shown, and cleared only by Hide.
		/// </summary>
		public bool	HasRule {get; private set;}

		public	Level	Level
		{
			get {return _level;}
		}

		/// <summary>
		/// Backed by _lastPlayedLevelId, which starts at -100.
		/// </summary>
		public static int	LastPlayedLevelId
		{
			get {return _lastPlayedLevelId;}
			set {_lastPlayedLevelId = value;}
		}

		/// <summary>
		/// Set by Show and reset to 0 by Hide.
		/// </summary>
		public static int	LastOpenedCampaignId
		{
			get;
			set;
		}

		// no longer refills stamina with perk
		private bool	CanRefillStaminaWithGem
		{
			// Because this is true, Battle opens the refill popup whenever stamina is short, and
			// Update never shows the stamina warning or greys the button for stamina.
			get {return true;}
		}

		public	bool	NotEnoughStamina
		{
			// False when no one is logged in or no level is chosen; otherwise true when the
			// player's stamina is below the level's cost.
			get
			{
				var res = false;
				if (ServerConnection.IsLoggedIn && _level != null)
				{
					res	= ServerConnection.PlayerInfo.Stamina < _level.Stamina;
				}
				return res;
			}
		}

		public void Show(Campaign campaign, bool disableBackButton = false)
		{
			if (campaign == null || !campaign.IsValid)
			{
				Debug.LogError("Trying to play invalid campaign " + (campaign == null ? "null" : campaign.ToString()));
				return;
			}

			if (ServerConnection.PlayerInfo == null)
			{
				Debug.LogError("Not yet ready to open campaign panel");
				return;
			}

			// Recorded before the level check, so it is set even when no level is found.
			LastOpenedCampaignId = campaign.Id;

			UpdateCurrentLevel(campaign);
			if (_level == null)
			{
				Debug.LogError("No level to play for campaign " + campaign);
				return;
			}

			// These indexes drive the flag colour, the connector bars, the star numbers and the
			// carousel position.
			var starIndex	= campaign.Stars.IndexOf(_campaignStar);
			var levelIndex	= _campaignStar.Levels.IndexOf(_level);

			UpdateName(campaign);
			UpdateStamina();
			UpdateFlag(starIndex);
			UpdateProgressionBar(levelIndex);
			UpdateStars(starIndex, levelIndex);
			UpdateCardReward();

			// The levels of the current star up to and including the chosen level, which is where
			// story and rules are looked up.
			var levelArr	= _campaignStar.Levels.Take(1 + levelIndex).ToArray();
			UpdateStory(levelArr);
			UpdateRules(levelArr);
			UpdateCharacter(campaign);
			UpdateBoost();
			UpdateStarRewardPanel(campaign, starIndex);

			// The back button stays visible unless the caller asks for it to be hidden.
			_backButton.gameObject.SetActive(disableBackButton == false);

			// Show
			gameObject.SetActive(true);
		}

		// Update

		private void UpdateCurrentLevel(Campaign campaign)
		{
			// Both are cleared so that nothing from a previous campaign remains.
			_level			= null;
			_campaignStar	= null;

			// A missing CompletedLevels counts as no level completed, so the first level of the
			// first star is picked.
			var completedLevels	= ServerConnection.PlayerInfo.CompletedLevels ?? new int[0];

			// The first star with an uncompleted level wins. With stars [1,2] and [3,4] and
			// completed {1,2,3}, level 4 of the second star is chosen.
			foreach (var star in campaign.Stars)
			{
				_campaignStar	= star;

				if (completedLevels != null)
				{
					_level	= star.Levels.FirstOrDefault(l => Array.IndexOf(completedLevels, l.Id) < 0);
					if (_level != null)
					{
						break;
					}
				}
			}

			// When every level is completed, the loop has left the last star, and its last level
			// is chosen; a campaign with no stars leaves both null.
			if (_level == null && _campaignStar != null)
			{
				_level	= _campaignStar.Levels.LastOrDefault();
			}
		}

		private void UpdateFlag(int starIndex)
		{
			// SafeGetItem is given the star index, so each star can have its own flag colour.
			_flag.color	= _flagColors.SafeGetItem(starIndex);
		}

		private void UpdateProgressionBar(int levelIndex)
		{
			foreach(var bar in _progressionBars)
			{
				// active if there are enough connectors
				var should	= _campaignStar.Levels.Count == bar.childCount;
				bar.gameObject.SetActive(should);

				// if active
				if (should)
				{
					for (var i = 0; i < bar.childCount; i++)
					{
						var connector	= bar.GetChild(i).gameObject;

						// only display the connectors around (for transition animation) the current level

						var shouldBeActive	= i == levelIndex || i + 1 == levelIndex;
						connector.SetActive(shouldBeActive);

						// A Blink is added the first time it is needed and restarted on each show.
						var blink = connector.GetComponent<Blink>();
						if (blink == null)
						{
							blink = connector.AddComponent<Blink>();
						}
						blink.Restart();
						// Only the connector at the current level blinks, and only while that
						// level is not completed.
						blink.enabled	= i == levelIndex && !MapUtility.IsCompleted(_campaignStar.Levels[levelIndex]);
					}
				}
			}
		}

		private void UpdateStars(int starIndex, int levelIndex)
		{
			// A star with a single level shows the boss sign, which blinks until that level is
			// completed; OnClose hides the sign again.
			if (_campaignStar.Levels.Count == 1)
			{
				_bossSign.gameObject.SetActive(true);
				_bossSign.GetComponentInChildren<Text>().text = Localisation.GetFormattedText("gamevoc_boss");
				var blink = _bossSign.gameObject.GetComponent<Blink>();
				if (blink == null)
				{
					blink = _bossSign.gameObject.AddComponent<Blink>();
				}
				blink.Restart();
				blink.enabled = levelIndex == 0 && !MapUtility.IsCompleted(_campaignStar.Levels[levelIndex]);
			}
			// With starIndex 1, the left label shows 1 and the right label 2.
			_starLeft.text	= Localisation.Number(starIndex);
			_starRight.text	= Localisation.Number(1 + starIndex);
		}

		private void UpdateCardReward()
		{
			// An unid of 0 or less means the star has no card reward, and the reward panel is
			// hidden.
			var showReward	= _campaignStar.CardRewardUnid > 0;
			_cardReward.gameObject.SetActive(showReward);
			if (showReward)
			{
				var cardLvl = ServerConnection.FindCardByUnid(_campaignStar.CardRewardUnid);
				if (cardLvl == null)
				{
					Debug.LogError("FindCardByUnid returned null in CampaignPanel.UpdateCardReward()");
					return;
				}
				// The card is shown as a temporary player card level made from its unid.
				_cardReward.UpdateForCard(PlayerCardLevel.CreateTemporary(cardLvl.Unid));
			}
			else
			{
				Debug.LogWarning("No card reward for this star");
			}
		}

		private void UpdateStamina()
		{
			_stamina.text	= Localisation.Number(_level.Stamina);
		}

		private void UpdateName(Campaign campaign)
		{
			_name.text	= Localisation.GetTranslationIfNeeded(campaign.Name);
		}

		private void UpdateStory(Level[] levelArr)
		{
			// The latest level up to the current one that has a title or a story supplies both
			// texts; both are blanked when there is none.
			var lvl	= levelArr.Reverse().FirstOrDefault(l => !string.IsNullOrEmpty(l.Title) || !string.IsNullOrEmpty(l.Story));
			_storyTitle.text	= lvl == null ? string.Empty : Localisation.GetTranslationIfNeeded(lvl.Title);
			_storyBody.text		= lvl == null ? string.Empty : Localisation.GetTranslationIfNeeded(lvl.Story);
		}

		private void UpdateRules(Level[] levelArr)
		{
			// The latest level up to the current one with a non-empty rule list supplies the
			// rules. rulesArr is used only for the warning below.
			var finalLevel	= levelArr.Reverse().FirstOrDefault(l => l.Rules != null && l.Rules.Count > 0);
			var rulesArr	= MapUtility.GetRulesForLevel(_level);
			if (rulesArr == null && finalLevel == null)
			{
				Debug.LogWarning("no rules");
			}

			for (var i = 0; i < _ruleSlots.Length; i++)
			{
				var slot	= _ruleSlots[i];

				// Slot i is shown only when that level has a rule at i and the rule is valid;
				// slots beyond the rule count are hidden.
				var shouldDisplay	= finalLevel != null && i < finalLevel.Rules.Count && finalLevel.Rules[i].IsValid;
				slot.gameObject.SetActive(shouldDisplay);
				if (shouldDisplay)
				{
					HasRule	= true;
					slot.DisplayRule(finalLevel.Rules[i]);
				}
			}
		}

		private void UpdateCharacter(Campaign campaign)
		{
			for (var i = 0; i < _campaignCharacters.Length; i++)
			{
				// Only the character whose position matches the campaign's index is active.
				_campaignCharacters[i].gameObject.SetActive(MapUtility.GetCampaignIndex(campaign) == i);
			}
		}

		private void UpdateStarRewardPanel(Campaign campaign, int starIndex)
		{
			// clear the carousel listeners, register again, and set the carousel to the current selection
			_carousel._selectedItemChange.RemoveAllListeners();
			// Listeners are cleared first, so repeated Show calls leave exactly one handler.
			_carousel._selectedItemChange.AddListener(OnCarouselSelectionChanged);

			_starsCompletiton.Count		= campaign.Stars.Count;
			// With starIndex 2, three stars count as completed.
			_starsCompletiton.Completed	= starIndex + 1;
			_starsCompletiton.UpdateDisplay();

			_campaignCardRewardsDisplay.Refresh(campaign, starIndex);
			_carousel.GoToIndex(starIndex);
		}

		private void OnCarouselSelectionChanged(int index)
		{
			var completed	= index + 1;
			// Index 0 counts as one completed star; Max keeps the count at least 1 for any index
			// below 0.
			_starsCompletiton.Completed	= Mathf.Max(completed, 1);
			_starsCompletiton.UpdateCompletition();
		}

		private void UpdateBoost()
		{
			_boostText.text	= PvpUtil.GetBoostString(_level.Handicap);
		}

		public void Hide()
		{
			LastOpenedCampaignId	= 0;
			HasRule					= false;
		}

		// Button Events

		public void BannerButtonAction()
		{
			var index = _panelSlider.CurrentPanelIndex;
			// Moving from panel 1 to panel 2 also points the carousel and the completion count at
			// the current star; from any other panel it returns to panel 1.
			if (index == 1)
			{
				_panelSlider.MoveTo(2);
				var starIndex	= MapUtility.GetStarIndex(_campaignStar);
				_carousel.GoToIndex(starIndex);
				_starsCompletiton.Completed	= starIndex + 1;
			}
			else
			{
				_panelSlider.MoveTo(1);
			}
		}

		public override void BackButtonAction()
		{
			var index = _panelSlider.CurrentPanelIndex;
			// Back from panel 2 returns to panel 1; from any other panel it closes the popup.
			if (index == 2)
			{
				_panelSlider.MoveTo(1);
			}
			else
			{
				Close();
			}
		}

		public void Battle()
		{
			if (NotEnoughStamina)
			{
				if (CanRefillStaminaWithGem)
				{
					_refillStaminaPopup.ShowPopup();
				}
				else
				{
					PopupMessageManager.ShowPopupMessage(Localisation.GetFormattedText("popup_needMoreStamina"));
				}
				return;
			}

			// Reached only with enough stamina; then the team size is checked.
			if (Game.NotEnoughCardsInTeam)
			{
				PopupMessageManager.ShowPopupMessage(Localisation.GetFormattedText("popup_needMoreCardsInDeck"));
				return;
			}

			// The connection popup is only used when a PopupDisplayer exists; otherwise the level
			// is played even while offline.
			if (!ConnectionWatcher.IsInternetReachable && FindObjectOfType<PopupDisplayer>() != null)
			{
				PopupDisplayer.Instance.NewConnexionIssuePopup();
				return;
			}

			Game.PlayLevel(_level);
		}

		private void Update()
		{
			var notEnoughStamina		= NotEnoughStamina;
			var notEnoughCardsInTeam	= Game.NotEnoughCardsInTeam;

			_warningStamina.gameObject.SetActive(notEnoughStamina && !CanRefillStaminaWithGem);
			// The team warning is hidden whenever the stamina warning is showing, so at most one
			// warning is visible.
			_warningTeam.gameObject.SetActive(notEnoughCardsInTeam && !(notEnoughStamina && !CanRefillStaminaWithGem));

			// A greyed button has a dimmed colour, a stopped Animator and child content at 20%
			// opacity.
			if (notEnoughStamina && !CanRefillStaminaWithGem || notEnoughCardsInTeam)
			{
				_battleButtonImage.color				= new Color(0.5f, 0.5f, 0.5f, 1f);
				_battleButtonImage.GetComponent<Animator>().enabled	= false;
				_battleButtonImage.GetComponentInChildren<CanvasGroup>().alpha = 0.2f;
			}
			else
			{
				_battleButtonImage.color				= Color.white;
				_battleButtonImage.GetComponentInChildren<CanvasGroup>().alpha = 1f;
				_battleButtonImage.GetComponent<Animator>().enabled	= true;
			}
		}

		private static Sprite LoadImage(string name)
		{
			// Loads a sprite from the "Campaign Characters" folder under Resources.
			return Resources.Load<Sprite>("Campaign Characters/" + name);
		}

		protected override void OnClose()
		{
			Hide();
			// Cancel boss sign stars blinking.
			_bossSign.gameObject.SetActive(false);
		}

		/// <summary>
		/// Starts at -100 until LastPlayedLevelId is set.
		/// </summary>
		private static	int	_lastPlayedLevelId	= -100;
	}
}
