/*
 * Shows the description and standard cost of one named shop offer each time it is enabled. If the
 * purchaser has no shop yet, it requests a refresh and fills in the texts from that callback. An
 * offer missing from the shop leaves the texts unchanged.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using IAP;
using WelriTra.Data;

namespace WelriTra
{
	public class ShopSpecialOfferDisplay : MonoBehaviour
	{		
		[SerializeField] string _offerName = "Refill Stamina";
		[SerializeField] Text _description;
		[SerializeField] Text _quantity;

		void OnEnable ()
		{
			if (Purchaser.Instance.Shop == null)
			{
				Purchaser.Instance.RefreshShop
				(
					() =>
					{
						Refresh (Purchaser.Instance.Shop);
					}
				);
			}
			else
			{
				Refresh (Purchaser.Instance.Shop);
			}
		}

		void Refresh (Shop shop)
		{
			var offer = shop.Offers.FirstOrDefault (o => o.name == _offerName);

			if (offer == null)
			{
				return;
			}

			_description.text = Localisation.GetFormattedText (offer.description);
			_quantity.text = Localisation.Number (offer.standardOfferCost);
		}
	}
}
