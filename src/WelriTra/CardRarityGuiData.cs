/*
 * Maps card rarities to sprites through a list of pairs edited in the inspector. Reward-type
 * lookups fold each Min and exact reward variant onto one rarity, then use the rarity lookup.
 */
namespace WelriTra {
	using System;
	using System.Linq;
	using WelriTra.Data;
	using UnityEngine;

	[Serializable, CreateAssetMenu]
	public class CardRarityGuiData : ScriptableObject {
		[SerializeField]
		private CardRaritySprite[] _sprites;

		/// <summary>
		/// The first entry whose rarity matches wins, so a later duplicate is ignored. If there is
		/// no entry, a warning is logged and null is returned.
		/// </summary>
		public Sprite GetSprite(CardRarity rarity) {
			Sprite sprite = null;
			CardRaritySprite cardRaritySprite = _sprites.FirstOrDefault(es => es.Rarity == rarity);
			if(cardRaritySprite != null) {
				sprite = cardRaritySprite.Sprite;
			} else {
				Debug.LogWarning("Missing sprite for rarity " + rarity);
			}
			return sprite;
		}

		public Sprite GetSprite(CardRewardType rewardType) {
			switch (rewardType) {
				case CardRewardType.MinCommon:
				case CardRewardType.Common:
					return this.GetSprite(CardRarity.Common);
				case CardRewardType.MinRare:
				case CardRewardType.Rare:
					return this.GetSprite(CardRarity.Rare);
				case CardRewardType.MinEpic:
				case CardRewardType.Epic:
					return this.GetSprite(CardRarity.Epic);
				case CardRewardType.MinLegendary:
				case CardRewardType.Legendary:
					return this.GetSprite(CardRarity.Legendary);
				// Reward types outside the four rarity pairs return null without logging a
				// warning.
				default:
					return null;
			}
		}

		[Serializable]
		private class CardRaritySprite {
			public CardRarity Rarity;
			public Sprite Sprite;
		}
	}
}
