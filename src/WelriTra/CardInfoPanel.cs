/*
 * Fills a large card detail view from a PlayerCardLevel: name, stats, element icon, rarity and
 * level, spell panel and description, and a frame picked by evolution rank. It then starts an
 * asynchronous big image fetch and shows a placeholder until the fetch completes. The callback
 * applies the result only if CardLevel is still the same object, so the most recent UpdateForCard
 * call wins. ICardRenderer.SetSprite is the entry point that shows a delivered sprite and hides
 * the placeholder.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using WelriTra.Data;

namespace WelriTra
{
	[SelectionBase]
	public class CardInfoPanel : MonoBehaviour, ICardRenderer
	{
		[SerializeField]
		private Image _evolution1Frame;
		[SerializeField]
		private Image _evolution2Frame;
		[SerializeField]
		private Image _evolution3Frame;
		[SerializeField]
		private Image _blockchainFrame;
		[SerializeField]
		private Image _cardImage;
		[SerializeField]
		private Image _missingCardImage;
		[SerializeField]
		private Text _cardName;
		[SerializeField]
		private Text _health;
		[SerializeField]
		private Text _attack;
		[SerializeField]
		private Text _speed;
		[SerializeField]
		private Image _element;

		[SerializeField]
		private RaritySlot _rarity;

		[SerializeField]
		private Text _description;
		[SerializeField]
		private RectTransform _spellPanel;
		[FormerlySerializedAs("_spell")]
		[SerializeField]
		private Text _spellName;
		[SerializeField]
		private Text _spellStrenght;
		[SerializeField]
		private Image _spellIcon;

		public Data.CardLevel CardLevel { get; private set; }

		public void UpdateForCard(PlayerCardLevel playerCardLevel)
		{
			// Comparing this to null also catches a destroyed component, because Unity overrides
			// equality. If any check fails, the panel is left as it was and is not activated.
			if (this != null && playerCardLevel != null && playerCardLevel.CardLevel != null)
			{
				gameObject.SetActive(true);

				// CardLevel is stored before the fetch starts so that the callback below can tell
				// whether it is still current.
				this.CardLevel = playerCardLevel.CardLevel;

				_cardName.text = Localisation.GetTranslationIfNeeded(CardLevel.Card.Name);
				
				_health.text = Localisation.Number(CardLevel.Health);
				_attack.text = Localisation.Number(CardLevel.Attack);
				_speed.text = Localisation.Number(CardLevel.Speed);

				_element.sprite = GameSettings.ElementsGuiData.GetSprite(CardLevel.Element);
				
				_rarity.ShowRarityAndLevel(CardLevel.Rarity, CardLevel.LevelNumber);
		
				if (CardLevel.Spell != null)
				{
					_spellPanel.gameObject.SetActive(true);
					// The localisation key is built from the spell enum name, e.g. "spellName_" +
					// Recoil.
					_spellName.text = Localisation.GetFormattedText("spellName_" + CardLevel.Spell.Name);
					_spellStrenght.text = (Localisation.Number(CardLevel.Spell.Strength));
					_spellIcon.sprite = GameSettings.SpellsGuiData.GetSprite(CardLevel.Spell.Name);

					// For the listed spells, the description key also gets a plural suffix chosen
					// from the strength, giving singular or plural wording. Every other spell uses
					// the bare key. In both cases the strength is passed as a format argument.
					switch (CardLevel.Spell.Name)
					{
						case Spell.SpellName.Recoil:
						case Spell.SpellName.RecoilAll:
						case Spell.SpellName.Drain:
						case Spell.SpellName.DrainAll:
						case Spell.SpellName.Poison:
						case Spell.SpellName.PoisonAll:
						case Spell.SpellName.Flame:
						case Spell.SpellName.FlameAll:
						case Spell.SpellName.Shield:
						case Spell.SpellName.ShieldAll:
						case Spell.SpellName.Target:
						case Spell.SpellName.TargetAll:
							_description.text = Localisation.GetFormattedText("spellDescription_" + CardLevel.Spell.Name + Localisation.GetPluralSuffix(CardLevel.Spell.Strength), CardLevel.Spell.Strength);
							break;
							
						default:
							_description.text = Localisation.GetFormattedText("spellDescription_" + CardLevel.Spell.Name, CardLevel.Spell.Strength);
							break;
					}
				}
				else
				{
					// Without a spell, the panel is hidden and the description is cleared so that
					// text from a previously shown card does not linger.
					_spellPanel.gameObject.SetActive(false);
					_description.text = string.Empty;
				}

				Image cardFrame;
				// Ranks 1 and 2 map to their own frames. Rank 3 uses the blockchain frame when the
				// card is blockchain-owned. Any other rank logs an error and falls back to the
				// rank-1 frame.
				switch (CardLevel.Card.EvolutionRank)
				{
					case 1:
						cardFrame = _evolution1Frame;
						break;
					case 2:
						cardFrame = _evolution2Frame;
						break;
					case 3:
						cardFrame = playerCardLevel.IsBlockchainOwned ? _blockchainFrame : _evolution3Frame;
						break;
					default:
						Debug.LogError("Unsupported evolution rank " + CardLevel.Card.EvolutionRank);
						cardFrame = _evolution1Frame;
						break;
				}

				// Exactly one of the four frames ends up active: the one chosen above.
				var cardFrames = new[] { _evolution1Frame, _evolution2Frame, _evolution3Frame, _blockchainFrame };
				foreach (var frame in cardFrames)
				{
					frame.gameObject.SetActive(frame == cardFrame);
				}

				// Relies on the chosen frame having a first child that contains an Image, which
				// gets tinted with the element colour.
				cardFrame.transform.GetChild(0).GetComponentInChildren<Image>().color = GameSettings.ElementsGuiData.GetColor(CardLevel.Element);
				
				// Captures the level this fetch was requested for.
				var crd = CardLevel;
				
				_cardImage.gameObject.SetActive(false);
				_missingCardImage.gameObject.SetActive(true);

				CardImageFetcher.FetchCardImage(CardLevel.Card, CardImageSize.Big, tex =>
				{
					// This is a reference comparison. Example: showing card A and then card B
					// before A's image arrives leaves CardLevel equal to B, so A's late image is
					// dropped.
					if (CardLevel == crd)
					{
						CardRendererHelper.SetSprite(this, tex);
					}
				});
			}
		}

		/// <summary>
		/// Shows the given sprite and hides the placeholder. The sprite is not checked for null
		/// here.
		/// </summary>
		void ICardRenderer.SetSprite(Sprite sprite)
		{
			_cardImage.sprite = sprite;
			_cardImage.gameObject.SetActive(true);
			_missingCardImage.gameObject.SetActive(false);
		}

		private void Start()
		{
			// The Card Summoned panel de activates these Canvases because they are set as root Canvases and they would appear above the card selection arrows
			if (transform.parent.parent.gameObject.name == "Card Summoned Panel")
			{
				// Requires the panel to have a grandparent transform, and the check matches that
				// object's name exactly.
				GetComponent<Canvas>().overrideSorting = false;
			}
		}
	}
}
