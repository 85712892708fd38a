/*
 * Drives the card evolution screen for one selected player card and offers at most one of three
 * upgrades. Level up applies while the card is below its max level, fuse at max level when the
 * card evolves into another, and blockchainize when neither applies. UpdateScreen derives the
 * buttons, cost, currency and quota from the selection, and it is rerun when a request succeeds.
 * On success, the local player collection is patched and the selection is swapped to the returned
 * card. Player info, collection and constants can be injected; otherwise they fall back to the
 * ServerConnection values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
	public class EvolutionScreen : MonoBehaviour, ICardRenderer, IShowEvent, IShowFinishedEvent, IDisplayEvent
	{
		public WelriTra.Data.PlayerCardLevel SelectedPlayerCardLevel
		{
			get
			{
				return this._selectedPlayerCardLevel;
			}
			set
			{
				this._selectedPlayerCardLevel = value;
			}
		}

		public PlayerInfo PlayerInfo
		{
			get
			{
				// An injected value wins. When it is null, the live ServerConnection value is read
				// on each access.
				return this._playerInfo ?? ServerConnection.PlayerInfo;
			}
			set
			{
				this._playerInfo = value;
			}
		}

		public WelriTra.Data.PlayerCollection Collection
		{
			get
			{
				return this._collection ?? ServerConnection.PlayerCollection;
			}
			set
			{
				this._collection = value;
			}
		}

		public WelriTra.Data.WelritraConstantsData Constants
		{
			get
			{
				return this._constants ?? ServerConnection.GameConstantsData;
			}
			set
			{
				this._constants = value;
			}
		}

		public void Show()
		{
			// this != null uses Unity's destroyed-object check, so a destroyed screen does
			// nothing.
			if (this != null && this._selectedPlayerCardLevel != null && this._selectedPlayerCardLevel.CardLevel != null)
			{
				base.gameObject.SetActive(true);
				WelriTra.Data.CardLevel cardLevel = this._selectedPlayerCardLevel.CardLevel;
				WelriTra.Data.CardImageFetcher.FetchCardImage(cardLevel.Card, WelriTra.Data.CardImageSize.Small, delegate(Texture2D tex)
				{
					// The image arrives later and is applied only if the same card level is still
					// selected, so a slow fetch cannot overwrite a newer card.
					if (this._selectedPlayerCardLevel != null && this._selectedPlayerCardLevel.CardLevel == cardLevel)
					{
						CardRendererHelper.SetSprite(this, tex);
					}
				});
				this.UpdateScreen();
			}
		}

		void IShowFinishedEvent.ShowFinished()
		{
			// Fired once the show transition finishes, not in Show.
			GameEvents.TriggerEvolutionPageOpened();
		}

		public void SetCard(WelriTra.Data.PlayerCardLevel card)
		{
			// Only stores the card; Show or UpdateScreen must run to refresh the view.
			this._selectedPlayerCardLevel = card;
		}

		public void UpdateScreen()
		{
			if (this._selectedPlayerCardLevel != null && this._selectedPlayerCardLevel.CardLevel != null)
			{
				WelriTra.Data.CardLevel cardLevel = this._selectedPlayerCardLevel.CardLevel;
				this._cardInfo.UpdateForCard(this._selectedPlayerCardLevel);
				// The three flags are checked in priority order, so at most one is true. For
				// example, an already blockchain-owned max-level card with EvolveToId 0 gets none
				// and shows the max message.
				bool canLevelUp = cardLevel.LevelNumber < cardLevel.Card.GetMaxLevel();
				bool canFuse = !canLevelUp && cardLevel.Card.EvolveToId > 0;
				bool canBlockchainize = !canLevelUp && !canFuse && !this._selectedPlayerCardLevel.IsBlockchainOwned && this.PlayerInfo.BlockchainizationEnabled;
				this._cardAtMaxMessage.gameObject.SetActive(!canLevelUp && !canFuse && !canBlockchainize);
				Debug.Log("can level up: " + canLevelUp);
				Debug.Log("can fuse: " + canFuse);
				Debug.Log("can blockchainize: " + canBlockchainize);
				this._costPanel.gameObject.SetActive(canLevelUp || canBlockchainize);
				this._fuseCardImage.gameObject.SetActive(canFuse);
				this._upgradeButton.gameObject.SetActive(canLevelUp);
				this._fuseButton.gameObject.SetActive(canFuse);
				this._blockchainizeButton.gameObject.SetActive(canBlockchainize);
				this._helpButton.gameObject.SetActive(canBlockchainize);
				// Level up always costs crystals. Blockchainizing takes its resource and cost from
				// the constants, keyed by how many cards the player has already blockchainized.
				if (canLevelUp || canBlockchainize)
				{
					int cost = 0;
					WelriTra.Data.ResourceType resourceType = canLevelUp ? WelriTra.Data.ResourceType.Crystals : this.Constants.GetBlockchainResource(this.PlayerInfo.CardBlockchainizedCount);
					if (canBlockchainize)
					{
						cost = this.Constants.GetBlockchainCost(this.PlayerInfo.CardBlockchainizedCount);
					}
					else
					{
						cost = cardLevel.GetLevelUpCrystalsCost(this._selectedPlayerCardLevel.IsBlockchainOwned);
					}
					// A zero cost hides the cost panel again after it was shown above.
					this._costPanel.gameObject.SetActive(cost > 0);
					this._cost.text = Localisation.Number(cost);
					this._resourceIcon.sprite = GameSettings.CurrencyGuiData.GetSprite(resourceType);
					bool canAfford = this.PlayerInfo.CanAfford(resourceType, cost);
					// Only the warning for the resource actually charged is shown.
					this._notEnoughCrystals.gameObject.SetActive(resourceType == WelriTra.Data.ResourceType.Crystals && !canAfford);
					this._notEnoughGems.gameObject.SetActive(resourceType == WelriTra.Data.ResourceType.Gems && !canAfford);
					if (canLevelUp)
					{
						this.UpdateButton(this._upgradeButton.transform, canAfford);
					}
					else
					{
						// The blockchainize button needs both enough funds and a free quota slot.
						bool limitReached = this.PlayerInfo.CardBlockchainizedCount >= this.PlayerInfo.CardBlockchainizeMax;
						Debug.Log("Can afford: " + canAfford);
						Debug.Log("Limit reached: " + limitReached);
						this.UpdateButton(this._blockchainizeButton.transform, canAfford && !limitReached);
						this.UpdateBlockchainPanel(this.PlayerInfo.CardBlockchainizedCount, this.PlayerInfo.CardBlockchainizeMax, this.PlayerInfo.CardBlockchainizeRefillTimeLeft);
					}
				}
				if (canFuse)
				{
					this.SetBurnCardImage(cardLevel);
					this._notEnoughCrystals.gameObject.SetActive(false);
					this._notEnoughGems.gameObject.SetActive(false);
					// Fusing is enabled only when at least two entries in the collection carry
					// this card level's id.
					bool enabled = this.Collection.Cards.Count((WelriTra.Data.PlayerCardLevel c) => c.LevelUnid == cardLevel.Unid) >= 2;
					this.UpdateButton(this._fuseButton.transform, enabled);
				}
			}
		}

		public void BlockchainizeCardAction()
		{
			// Without a linked wallet, the link-wallet popup is shown and no request is sent.
			if (!ServerConnection.PlayerInfo.WalletLinked)
			{
				PopupDisplayer.Instance.DisplayNewPopup<LinkWalletRequestPopup>(PopupDisplayer.Instance.LinkWalletRequestPopup);
				return;
			}
			// Disabled first, so it cannot be pressed again while the animation and request run.
			this.UpdateButton(this._blockchainizeButton.transform, false);
			BlockchainizeAction action = new BlockchainizeAction(this._selectedPlayerCardLevel);
			action.ErrorCallback = delegate(ErrorResponse errorResponse)
			{
				string message = Localisation.GetFormattedText("blockchainization_blockchainize_card_error_message");
				PopupMessageManager.NewInfoPopup(message, false);
				// Player info is refreshed after an error as well as after success.
				ServerConnection.RefreshPlayerInfo(null);
			};
			action.SuccessCallback = delegate(Dictionary<string, object> successResponse)
			{
				this._cardInfo.UpdateForCard(this._selectedPlayerCardLevel);
				// Marking the card owned makes canBlockchainize false, so the following
				// UpdateScreen shows the max-level message instead.
				this._selectedPlayerCardLevel.MakeBlockchainOwned();
				this.UpdateScreen();
				string message = Localisation.GetFormattedText("blockchainization_blockchainize_card_success_message");
				PopupMessageManager.NewInfoPopup(message, false);
				ServerConnection.RefreshPlayerInfo(null);
			};
			// The request executes only once the level-up animation has finished.
			this._cardInfo.GetComponent<CardInfoAnimation>().LevelUp(delegate
			{
				ActionManager.ExecuteAction(action);
			});
		}

		public void BlockchainHelpButtonAction()
		{
			string message = Localisation.GetFormattedText("blockchainization_help_button_message");
			PopupMessageManager.NewInfoPopup(message, false);
		}

		public void LevelUpCardWithAnimation()
		{
			this._cardInfo.GetComponent<CardInfoAnimation>().LevelUp(this.LevelUpCard);
			// Re-enabled when the server replies to LevelUpCard.
			this._upgradeButton.interactable = false;
		}

		public void LevelUpCard()
		{
			if (this._selectedPlayerCardLevel != null && this._selectedPlayerCardLevel.CardLevel != null)
			{
				WelriTra.Data.PlayerCardLevel playerCardLevel = this._selectedPlayerCardLevel;
				// Crystals are deducted locally before the request and given back if the server
				// reports an error or the collection is missing.
				int cost = playerCardLevel.CardLevel.GetLevelUpCrystalsCost(this._selectedPlayerCardLevel.IsBlockchainOwned);
				// The selection is cleared during the request and set to the leveled-up card on
				// success.
				this._selectedPlayerCardLevel = null;
				if (ServerConnection.IsLoggedIn && ServerConnection.PlayerInfo.TrySpendCrystals(cost))
				{
					ServerConnection.LevelUpCard(playerCardLevel, delegate(WelriTra.Data.PlayerCardLevel leveledUpPlayerCardLevel, string errorMsg)
					{
						// The reply may arrive after the screen is destroyed; Unity's null check
						// then skips all work.
						if (this != null)
						{
							this._upgradeButton.interactable = true;
							// A missing collection is turned into an error, so the crystals are
							// refunded instead of updating a null collection.
							if (errorMsg == null && ServerConnection.PlayerCollection == null)
							{
								errorMsg = "Error with player collection";
								Debug.LogError("Lost the player collection while leveling up");
							}
							if (errorMsg != null)
							{
								ServerConnection.PlayerInfo.EarnCrystals(cost);
							}
							else
							{
								// The old entry is replaced by the server's copy before the screen
								// reads it again.
								ServerConnection.PlayerCollection.UpdateCard(playerCardLevel, leveledUpPlayerCardLevel);
								Debug.Log(playerCardLevel + " leveled up");
								this._selectedPlayerCardLevel = leveledUpPlayerCardLevel;
								this.UpdateScreen();
								WelritraAnalytics.CardLeveledUp(leveledUpPlayerCardLevel, cost);
								GameEvents.TriggerCardLeveledUp();
							}
						}
					});
				}
			}
		}

		public void FuseCardAnimation()
		{
			// The path with the fusion animation: the button stays disabled until the reveal's
			// highlight fades out or an error comes back.
			ServerConnection.FuseCard(this._selectedPlayerCardLevel, this.OnCardFused);
			this._fuseButton.interactable = false;
		}

		private void OnCardFused(WelriTra.Data.PlayerCardLevel newCard, WelriTra.Data.PlayerCardLevel burntCard1, WelriTra.Data.PlayerCardLevel burntCard2, string message)
		{
			MonoBehaviour.print("Card has been fused. Message: " + message);
			if (newCard == null)
			{
				PopupMessageManager.NewInfoPopup("Error while fusing card: " + message, false);
				this._fuseButton.interactable = true;
				return;
			}
			// FusionAnimation must sit on the same GameObject as this screen.
			FusionAnimation anim = base.GetComponent<FusionAnimation>();
			anim.Fuse(delegate
			{
				this._cardInfo.UpdateForCard(newCard);
				anim.RevealFusedCard(delegate
				{
					// The fuse button becomes usable again only after the highlight fades out.
					this._fuseButton.interactable = true;
				});
				// Team positions are read before removal, while the burnt cards are still in the team.
				// The second burnt card's slot wins, and only positions above zero count as in a
				// team.
				int teamPosition = ServerConnection.PlayerCollection.GetTeamPosition(burntCard1);
				int teamPosition2 = ServerConnection.PlayerCollection.GetTeamPosition(burntCard2);
				ServerConnection.PlayerCollection.RemoveCards(new WelriTra.Data.PlayerCardLevel[]
				{
					burntCard1,
					burntCard2
				});
				ServerConnection.PlayerCollection.AddCard(newCard);
				if (teamPosition2 > 0)
				{
					ServerConnection.PlayerCollection.SetCardInTeam(newCard, teamPosition2);
				}
				else if (teamPosition > 0)
				{
					ServerConnection.PlayerCollection.SetCardInTeam(newCard, teamPosition);
				}
				// Analytics gets the card selected before fusion, because the selection is swapped
				// on the next line.
				WelritraAnalytics.CardsFused(this._selectedPlayerCardLevel, newCard);
				this._selectedPlayerCardLevel = newCard;
				this.UpdateScreen();
			});
		}

		public void FuseCard()
		{
			if (ServerConnection.IsLoggedIn && this._selectedPlayerCardLevel != null && this._selectedPlayerCardLevel.CardLevel != null)
			{
				WelriTra.Data.PlayerCardLevel playerCardLevel = this._selectedPlayerCardLevel;
				// The selection is cleared while the request is in flight, then set to the fused
				// card, or back to this one on an error, and the screen is refreshed.
				this._selectedPlayerCardLevel = null;
				ServerConnection.FuseCard(playerCardLevel, delegate(WelriTra.Data.PlayerCardLevel fusedPlayerCardLevel, WelriTra.Data.PlayerCardLevel burntPlayerCardLevel1, WelriTra.Data.PlayerCardLevel burntPlayerCardLevel2, string errorMsg)
				{
					if (this != null)
					{
						// This path has no animation; on failure only an error popup is shown.
						if (fusedPlayerCardLevel == null)
						{
							PopupMessageManager.NewInfoPopup("Error while fusing card: " + errorMsg, false);
						}
						else
						{
							int teamPosition = ServerConnection.PlayerCollection.GetTeamPosition(burntPlayerCardLevel1);
							int teamPosition2 = ServerConnection.PlayerCollection.GetTeamPosition(burntPlayerCardLevel2);
							ServerConnection.PlayerCollection.RemoveCards(new WelriTra.Data.PlayerCardLevel[]
							{
								burntPlayerCardLevel1,
								burntPlayerCardLevel2
							});
							ServerConnection.PlayerCollection.AddCard(fusedPlayerCardLevel);
							if (teamPosition2 > 0)
							{
								ServerConnection.PlayerCollection.SetCardInTeam(fusedPlayerCardLevel, teamPosition2);
							}
							else if (teamPosition > 0)
							{
								ServerConnection.PlayerCollection.SetCardInTeam(fusedPlayerCardLevel, teamPosition);
							}
							Debug.Log(playerCardLevel + " fused");
							WelritraAnalytics.CardsFused(playerCardLevel, fusedPlayerCardLevel);
						}
						this._selectedPlayerCardLevel = fusedPlayerCardLevel ?? playerCardLevel;
						this.UpdateScreen();
					}
				});
			}
		}

		private void SetBurnCardImage(WelriTra.Data.CardLevel cardLevel)
		{
			// Same stale-reply guard as in Show, but asking for the big image size.
			WelriTra.Data.CardImageFetcher.FetchCardImage(cardLevel.Card, WelriTra.Data.CardImageSize.Big, delegate(Texture2D tex)
			{
				if (this._selectedPlayerCardLevel != null && this._selectedPlayerCardLevel.CardLevel == cardLevel)
				{
					CardRendererHelper.SetSprite(this, tex);
				}
			});
		}

		private void UpdateButton(Transform panel, bool enabled)
		{
			// Uses the first Button under the panel and that button's first Text label.
			Button button = panel.GetComponentInChildren<Button>();
			button.interactable = enabled;
			Text label = button.GetComponentInChildren<Text>();
			Color color = label.color;
			// The label's alpha follows the button's normal or disabled colour, because the
			// button's transition tints only its target graphic.
			color.a = (enabled ? button.colors.normalColor.a : button.colors.disabledColor.a);
			label.color = color;
		}

		private void UpdateBlockchainPanel(int current, int max, float timeLeft)
		{
			// The count label reads, for example, "2/5 Card Blockchainized".
			this._blockchainizedCardCount.text = string.Format("{0}/{1} Card Blockchainized", current, max);
			// Seconds become whole days, rounded up: 90000 seconds is 1.04 days and shows as 2,
			// while zero seconds shows 0.
			int daysLeft = Mathf.CeilToInt(timeLeft / 86400f);
			this._blockchainizedCardTimeLeft.text = string.Format("{0} days left", daysLeft);
			// The full colour appears once the count reaches the maximum.
			Color color = (current < max) ? this._quotaColor : this._quotaColorFull;
			this._blockchainizedCardCount.color = color;
			this._blockchainizedCardTimeLeft.color = color;
		}

		void ICardRenderer.SetSprite(Sprite sprite)
		{
			this._evolveCard.sprite = sprite;
		}

		[SerializeField]
		private CardInfoPanel _cardInfo;

		[SerializeField]
		private Text _cost;

		[SerializeField]
		private Image _resourceIcon;

		[SerializeField]
		private Image _evolveCard;

		[SerializeField]
		private Button _fuseButton;

		[SerializeField]
		private Button _upgradeButton;

		[SerializeField]
		private Button _blockchainizeButton;

		[SerializeField]
		private GameObject _helpButton;

		[SerializeField]
		private Transform _costPanel;

		[SerializeField]
		private Transform _notEnoughCrystals;

		[SerializeField]
		private Transform _notEnoughGems;

		[SerializeField]
		private Text _cardAtMaxMessage;

		[SerializeField]
		private Text _blockchainizedCardCount;

		[SerializeField]
		private Text _blockchainizedCardTimeLeft;

		[SerializeField]
		private Image _fuseCardImage;

		[SerializeField]
		private Color _quotaColor;

		[SerializeField]
		private Color _quotaColorFull;

		/// <summary>
		/// Cleared while a LevelUpCard or FuseCard request is pending.
		/// </summary>
		private WelriTra.Data.PlayerCardLevel _selectedPlayerCardLevel;

		private PlayerInfo _playerInfo;

		private WelriTra.Data.PlayerCollection _collection;

		private WelriTra.Data.WelritraConstantsData _constants;
	}
}
