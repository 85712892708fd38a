/*
 * Each time it is enabled, shows the cost and currency sprite of one named offer from the scene's
 * ShopScreen; a missing shop or offer leaves both untouched.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
	public class SpecialOfferDisplayer : MonoBehaviour
	{
		[SerializeField] Image _currencyImage;
		[SerializeField] Text _cost;
		[SerializeField] string _offerName = "Refill Stamina";

		void OnEnable ()
		{
			var shop = FindObjectOfType<ShopScreen>().Shop;

			if (shop == null)
			{
				return;
			}

			var offer = shop.Offers.FirstOrDefault (o => o.name == _offerName);

			if (offer != null)
			{
				_cost.text = offer.standardOfferCost.ToString();
				_currencyImage.sprite = GameSettings.CurrencyGuiData.GetSprite (offer.standardOfferCurrency);
			}
		}
	}
}
