/*
 * Drives a compact card tile that can show either a card or an empty slot. Show stores the
 * PlayerCardLevel, sets flag visibility and calls Refresh, which rebuilds the whole tile; Hide
 * only deactivates it. Refresh picks frame sprites by evolution rank and fills stats, an optional
 * spell, element, speed, rarity and crystallise value. It also starts a small image fetch whose
 * result is applied only if the same card is still shown. SelectionChange toggles the selected and
 * crystallise highlights independently of Refresh. Several references are null-checked so that one
 * component serves layouts that omit them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using WelriTra.Data;

namespace WelriTra
{
	public class CardSmallPanel : MonoBehaviour, ICardRenderer
	{
		/// <summary>
		/// Pairs a frame sprite with its matching flag sprite for one frame style, set in the
		/// inspector.
		/// </summary>
		[Serializable]
		private class FrameSprites
		{
			public Sprite Frame;
			public Sprite Flag;
		}

		public PlayerCardLevel PlayerCardLevel { get; private set; }

		/// <summary>
		/// Null when no PlayerCardLevel is set, which Refresh treats as an empty slot.
		/// </summary>
		public CardLevel CardLevel => PlayerCardLevel == null ? null : PlayerCardLevel.CardLevel;
		/// <summary>
		/// Lets the tile's toggle stay clickable even when the slot is empty.
		/// </summary>
		public bool StayInteractableWihoutCard { get; set; }

		[SerializeField]
		public RectTransform _cardGraphicTransform;
		[SerializeField]
		private Image _cardImage;
		[SerializeField]
		private Image _missingCardImage;
		[SerializeField]
		private Image _frame;
		[SerializeField]
		private Image _frameGlow;
		[SerializeField]
		private Image _flag;
		[SerializeField]
		private RectTransform _selectedFrame;
		[SerializeField]
		private RectTransform _crystalliseFrame;
		[SerializeField]
		private Text _crystalliseValueText;
		[SerializeField]
		private Text _attackValue;
		[SerializeField]
		private Text _healthValue;
		[SerializeField]
		private Text _spellValue;
		[SerializeField]
		private Image _spellImage;
		[SerializeField]
		private StatSlot _speed;
		[SerializeField]
		private StatSlot _element;
		[SerializeField]
		private RaritySlot _rarity;
		
		[SerializeField]
		private Sprite _backgroundSprite;

		[SerializeField]
		private FrameSprites _evolution1Frame;

		[SerializeField]
		private FrameSprites _evolution2Frame;

		[SerializeField]
		private FrameSprites _evolution3Frame;

		[SerializeField]
		private FrameSprites _blockchainFrame;

		public void Show(PlayerCardLevel playerCardLevel, bool showFlag)
		{
			// Skips destroyed components, since Unity makes a destroyed object compare equal to
			// null.
			if (this != null)
			{
				PlayerCardLevel = playerCardLevel;
				ShowFlag(showFlag);
				Refresh();
			}
		}

		public void Hide()
		{
			if (this != null)
			{
				gameObject.SetActive(false);
			}	
		}

		public void ShowFlag(bool show)
		{
			if (_flag != null)
			{
				_flag.gameObject.SetActive(show);	
			}
		}

		public void SelectionChange(bool selected, bool crystallising)
		{
			// Selected while crystallising shows only the crystallise frame. Selected otherwise
			// shows only the selected frame. Not selected hides both.
			_selectedFrame.gameObject.SetActive(selected && !crystallising);
			_crystalliseFrame.gameObject.SetActive(selected && crystallising);
		}

		private void Refresh()
		{
			// Refresh reactivates the object even if Hide was called earlier.
			gameObject.SetActive(true);
			
			var withCard = CardLevel != null;
			
			// Takes the first Toggle on this object or its children, if there is one.
			var toggle = GetComponentInChildren<Toggle>();

			if (toggle != null)
			{
				toggle.interactable = withCard || StayInteractableWihoutCard;
			}

			// An empty slot hides the whole card-image parent. The placeholder starts off and is
			// turned on again below only when a card is present.
			_cardImage.transform.parent.gameObject.SetActive(withCard);
			_missingCardImage.gameObject.SetActive(false);

			if (withCard)
			{
				if (_frameGlow != null)
				{
					_frameGlow.gameObject.SetActive(false);
				}
				
				var card = CardLevel.Card;
				// The background sprite and the placeholder stay visible until the fetched image
				// arrives.
				_cardImage.sprite = _backgroundSprite;
				_missingCardImage.gameObject.SetActive(true);
				
				CardImageFetcher.FetchCardImage(card, CardImageSize.Small, tex =>
				{
					// The image is ignored if the slot has since been emptied or now shows a
					// different Card. Only Card is compared, so a new level of the same card still
					// accepts the image.
					if (CardLevel != null && CardLevel.Card == card)
					{
						CardRendererHelper.SetSprite(this, tex);
					}
				});

				FrameSprites frameSprites;
				// Rank 3 uses the blockchain sprites when the card is blockchain-owned. An
				// unsupported rank logs an error and falls back to the rank-1 sprites.
				switch (CardLevel.Card.EvolutionRank)
				{
					case 1:
						frameSprites = _evolution1Frame;
						break;
					case 2:
						frameSprites = _evolution2Frame;
						break;
					case 3:
						frameSprites = PlayerCardLevel.IsBlockchainOwned ? _blockchainFrame : _evolution3Frame;
						break;
					default:
						Debug.LogError("Unsupported evolution rank " + CardLevel.Card.EvolutionRank);
						frameSprites = _evolution1Frame;
						break;
				}

				_frame.sprite = frameSprites.Frame;
				// Resizes the frame image to the new sprite's native pixel size.
				_frame.SetNativeSize();
				if (_flag != null)
				{
					_flag.sprite = frameSprites.Flag;
				}

				_attackValue.text = Localisation.Number(CardLevel.Attack);
				_healthValue.text = Localisation.Number(CardLevel.Health);
				
				var spell = CardLevel.Spell;
				// The spell is shown only when both spell widgets exist. Otherwise both are left
				// untouched.
				if (_spellImage != null && _spellValue != null)
				{
					_spellImage.gameObject.SetActive(spell != null);
					_spellValue.gameObject.SetActive(spell != null);
					
					if (spell != null)
					{
						_spellImage.sprite = GameSettings.SpellsGuiData.GetSprite(spell.Name);
						_spellValue.text = Localisation.Number(spell.Strength);
					}
				}

				_element.gameObject.SetActive(true);
				_element.ShowFrame(CardLevel.Card.EvolutionRank);
				_element.ShowImage(GameSettings.ElementsGuiData.GetSprite(CardLevel.Element));

				if (_speed != null)
				{
					_speed.gameObject.SetActive(true);
					
					_speed.ShowFrame(CardLevel.Card.EvolutionRank);
					_speed.ShowStatValue(CardLevel.Speed);
				}

				_rarity.ShowRarityAndLevel(CardLevel.Rarity, CardLevel.LevelNumber);

				if (_crystalliseValueText != null)
				{
					// The crystallise value depends on whether the card is blockchain-owned.
					_crystalliseValueText.text = Localisation.Number(CardLevel.GetCrystallizeValue(PlayerCardLevel.IsBlockchainOwned));
				}
			}
		}

		void ICardRenderer.SetSprite(Sprite sprite)
		{
			// The glow appears only when there is both a card and a real sprite. A null sprite
			// falls back to the background and shows the placeholder.
			bool hasCard = CardLevel != null && sprite != null;
			if (_frameGlow != null)
			{
				_frameGlow.gameObject.SetActive(hasCard);
			}
			_cardImage.sprite = sprite ?? _backgroundSprite;
			_missingCardImage.gameObject.SetActive(sprite == null);

			if (hasCard && _frameGlow != null)
			{
				// Tints the glow with the card's element colour.
				_frameGlow.color = GameSettings.ElementsGuiData.GetColor(CardLevel.Element);	
			}
		}
	}
}
