/*
 * Shows the highest card type among the card rewards, with that type's sprite and how many card
 * rewards have it. With no card rewards, the display is left unchanged.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelriTra.Data;

namespace WelriTra
{
    public class RewardDisplay : MonoBehaviour
    {
        [SerializeField]
        private Text _value;
        [SerializeField]
        private Image _image;

        public void Refresh(Reward[] rewards)
        {
            var cardRewards = rewards.Where(r => r.Type == RewardType.Card).ToArray();

            if (cardRewards.Length > 0)
            {
                // Max follows the type's own ordering: types A, B, B with B highest show B's
                // sprite and "2".
                var maxCardType = cardRewards.Select(r => r.CardType).Max();

                _image.sprite = GameSettings.CardRarityGuiData.GetSprite(maxCardType);

                var count = cardRewards.Count(r => r.CardType == maxCardType);
                _value.text = count > 0
                              ? Localisation.Number(count)
                              : string.Empty;
            }
        }
    }
}
