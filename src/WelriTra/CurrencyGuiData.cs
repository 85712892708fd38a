/*
 * Maps currencies to sprites through serialized pairs. The reward-type and resource-type overloads
 * translate their argument to a currency, then call the currency lookup, which scans the pairs.
 */
namespace WelriTra {
	using System;
	using System.Linq;
	using WelriTra.Data;
	using UnityEngine;

	[Serializable()]
	public class CurrencyGuiData : ScriptableObject {
		[SerializeField]
		private CurrencySprite[] _sprites;

		/// <summary>
		/// The first entry whose currency matches wins. A missing entry logs a warning and returns
		/// null.
		/// </summary>
		public Sprite GetSprite(Currency currency) {
			Sprite ret = null;
			CurrencySprite pos = _sprites.FirstOrDefault(es => es.Currency == currency);
			if (pos != null) {
				ret = pos.Sprite;
			} else {
				Debug.LogWarning("Missing sprite for currency " + currency);
			}
			return ret;
		}

		public Sprite GetSprite(RewardType rewardType) {
			switch (rewardType) {
				case RewardType.Gems:		return GetSprite(Currency.Gems);
				case RewardType.Gold:		return GetSprite(Currency.Gold);
				case RewardType.Stamina:	return GetSprite(Currency.Stamina);
				case RewardType.Crystals:	return GetSprite(Currency.Crystals);
				// A stamina refill reward uses the same sprite as stamina.
				case RewardType.RefillStamina: return GetSprite(Currency.Stamina);
			}
			// Any other reward type returns null without a warning, unlike a missing currency
			// entry.
			return null;
		}

		public Sprite GetSprite(ResourceType resourceType) {
			switch (resourceType) {
				case ResourceType.Gems:		return GetSprite(Currency.Gems);
				case ResourceType.Gold:		return GetSprite(Currency.Gold);
				case ResourceType.Stamina:	return GetSprite(Currency.Stamina);
				case ResourceType.Crystals:	return GetSprite(Currency.Crystals);
			}
			// Resource types other than the four currencies return null without a warning.
			return null;
		}

		[Serializable]
		private class CurrencySprite {
			public Currency Currency;
			public Sprite Sprite;
		}
	}
}
