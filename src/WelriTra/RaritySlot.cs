/*
 * Shows the frame for one card rarity, turns on the first level-many star children inside it, and
 * can hide all four frames.
 */
using UnityEngine;
using WelriTra.Data;

namespace WelriTra
{
	public class RaritySlot : MonoBehaviour
	{
		[SerializeField]
		private Transform _common;
		[SerializeField]
		private Transform _rare;
		[SerializeField]
		private Transform _epic;
		[SerializeField]
		private Transform _legendary;

		public void ShowRarityAndLevel(CardRarity rarity, int level)
		{
			if(this != null)
			{
				this._common.gameObject.SetActive(rarity == CardRarity.Common);
				this._rare.gameObject.SetActive(rarity == CardRarity.Rare);
				this._epic.gameObject.SetActive(rarity == CardRarity.Epic);
				this._legendary.gameObject.SetActive(rarity == CardRarity.Legendary);

				// Only the matching frame is active. An unlisted rarity logs an error, leaves all
				// frames off and leaves the stars as they are.
				Transform starsRoot = null;
				switch(rarity)
				{
					case CardRarity.Common:
						starsRoot = _common;
						break;
					case CardRarity.Rare:
						starsRoot = _rare;
						break;
					case CardRarity.Epic:
						starsRoot = _epic;
						break;
					case CardRarity.Legendary:
						starsRoot = _legendary;
						break;
					default:
						Debug.LogError("Unsupported card rarity " + rarity);
						break;
				}

				if(starsRoot != null)
				{
					// Out-of-range levels are logged but still applied: level 0 hides every star,
					// and a level above the child count shows all of them.
					if (level <= 0 || level > starsRoot.childCount)
					{
						Debug.LogError("Unsupported card level " + level);
					}

					// Children act as stars in order, so level 3 with five children turns on
					// indices 0 to 2.
					for(int i = 0; i < starsRoot.childCount; i++)
					{
						starsRoot.GetChild(i).gameObject.SetActive( i < level );
					}
				}
			}
		}

		public void HideRarityAndLevel()
		{
			if(this != null)
			{
				_common.gameObject.SetActive(false);
				_rare.gameObject.SetActive(false);
				_epic.gameObject.SetActive(false);
				_legendary.gameObject.SetActive(false);
			}
		}
	}
}
