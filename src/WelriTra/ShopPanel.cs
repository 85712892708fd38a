/*
 * Builds the shop's slot list from an array of offers, turning each offer into an instantiated
 * slot panel. When the redirect flag is set or filtering leaves nothing, a single message slot is
 * shown instead. Refresh clears the container, drops store products the purchaser cannot currently
 * sell, and hands each remaining offer to InstantiateOffer, which fills in text, flags, price and
 * a buy listener. The public static BuyOffer runs a purchase behind a blocking wait popup: store
 * purchases go to the store, then to server validation, then to confirmation, while standard
 * purchases go straight to the server.
 */
using System.Linq;
using WelriTra.Data;
using WelriTra.Tutorial;
using UnityEngine;
using IAP;
using UnityEngine.Purchasing;

namespace WelriTra
{
	public class ShopPanel : MonoBehaviour
	{
		[SerializeField] OfferSlotPanel _offerSlotPanelPrefab;
		[SerializeField] RectTransform _slotsContainer;

        /// <summary>
        /// InstantiateOffer sets this to the slot showing the "1 Random card" offer when the
        /// tutorial is enabled; nothing in this class resets it.
        /// </summary>
        public static OfferSlotPanel tutorialOfferSlot = null;

		public void Refresh (ShopOffer[] offerAssetsToDisplay, bool shouldDisplayRedirectToAppMessage)
		{
			// Old slots are removed first, so a null or empty array leaves the container empty.
			_slotsContainer.DestroyAllChildren();

			if (offerAssetsToDisplay == null || offerAssetsToDisplay.Length == 0)
			{
				return;
			}

			if (shouldDisplayRedirectToAppMessage)
			{
				DisplaySpecialMessageOffer(Localisation.GetFormattedText("shop_message_redirectToApp"));
				return;
			}

			// Store offers need an initialised purchaser and a product marked available. The query
			// is lazy, so this predicate runs once for Count and again for the loop.
			var offersToDisplay = offerAssetsToDisplay.Where (offer =>
			{
				if (offer.offerType == ShopOfferType.AppPurchase)
				{
					if (Purchaser.Instance != null && Purchaser.Instance.IsInitialized() &&
					    Purchaser.Instance.GetProductFromOffer (offer).availableToPurchase)
					{
						return true;
					}

					return false;
				}

				// if offer is standard, always display it
				return true;
			});

			if (offersToDisplay.Count() == 0)
			{
				DisplaySpecialMessageOffer(Localisation.GetFormattedText("shop_message_nothingToDisplay"));
				return;
			}

			foreach (var offer in offersToDisplay)
			{
				InstantiateOffer (offer);
			}
		}

		/// <summary>
		/// Reuses the regular slot prefab as a plain message: the price is cleared, both images are
		/// disabled and no buy listener is added. Parenting with worldPositionStays false keeps the
		/// prefab's local layout inside the container.
		/// </summary>
		void DisplaySpecialMessageOffer (string message)
		{
			var offerSlot = Instantiate (_offerSlotPanelPrefab);
			offerSlot.GetComponent<RectTransform>().SetParent (_slotsContainer, false);
			offerSlot.description.text = message;
			offerSlot.price.text = string.Empty;
			offerSlot.image.enabled = false;
			offerSlot.currencyImage.enabled = false;
		}

		void InstantiateOffer (ShopOffer offer)
		{
			var newSlot = Instantiate (_offerSlotPanelPrefab);
			newSlot.GetComponent<RectTransform>().SetParent (_slotsContainer, false);

			// The slot image is hidden when the offer names no image or nothing loads from
			// Resources under that name.
			var image = LoadImage (offer.imageName);

			if (!string.IsNullOrEmpty (offer.imageName) && image != null)
			{
				newSlot.image.sprite = image;
			}
			else
			{
				newSlot.image.gameObject.SetActive (false);
			}

			// A default DateTime means the offer never expires. Otherwise the countdown flag is
			// shown, and the buy button is disabled once the updater reports expiry.
			if (offer.ExpiryDate != default(System.DateTime))
			{
				newSlot.timeLeftFlag.gameObject.SetActive (true);
				newSlot.timeUpdater.EndDate = offer.ExpiryDate;
				newSlot.timeUpdater.ExpiredCallback += () => { newSlot.buyButton.interactable = false; };
			}

			if (offer.bestOffer)
			{
				newSlot.bestOfferFlag.gameObject.SetActive (true);
			}

			if (offer.popularOffer)
			{
				newSlot.popularFlag.gameObject.SetActive (true);
			}

			// At most two gains feed the text; a missing gain counts as quantity 0 and adds no
			// plural suffix.
			var firstGain = offer.gains.GetItemOrNull (0);
			var secondGain = offer.gains.GetItemOrNull (1);

			int quantity1 = (firstGain != null) ? firstGain.quantity : 0;
			int quantity2 = (secondGain != null) ? secondGain.quantity : 0;

			var pluralSuffix = string.Empty;

			if (firstGain != null)
			{
				pluralSuffix = Localisation.GetPluralSuffix (quantity1);
			}

			if (secondGain != null)
			{
				pluralSuffix += Localisation.GetPluralSuffix (quantity2);
			}

			// The localisation key is the description plus one suffix per gain present, for
			// example description + suffix(1) + suffix(5) for quantities 1 and 5. Both quantities
			// are passed as format arguments.
			newSlot.description.text = Localisation.GetFormattedText (offer.description + pluralSuffix, quantity1, quantity2);

			// Store offers show the store's price string; standard offers show their in-game cost,
			// next to the currency sprite set below.
			newSlot.price.text = offer.offerType == ShopOfferType.AppPurchase
				? Localisation.Number (FindObjectOfType<Purchaser>().GetProductPriceString (offer))
				: Localisation.Number (offer.standardOfferCost);

			if (offer.offerType == ShopOfferType.Standard)
			{
				newSlot.currencyImage.sprite = GameSettings.CurrencyGuiData.GetSprite (offer.standardOfferCurrency);
			}
			else
			{
				newSlot.currencyImage.gameObject.SetActive(false);
			}

			newSlot.buyButton.onClick.AddListener (() =>
			{
				BuyOffer (offer);
			});

            // During the tutorial, the first click on this slot buys the tutorial offer instead
            // and then rewires the button so later clicks buy the real offer. With dev assets, the
            // tutorial offer name gets " dev" appended.
            if (GameSettings.GameConstants.EnableTutorial && offer.name == "1 Random card")
            {
                tutorialOfferSlot = newSlot;

                string tutorialOfferName = "Tutorial card" + (ServerConnection.DevAssets ? " dev" : string.Empty);

                var tutorialOffer = IAP.Purchaser.Instance.Shop.Offers.FirstOrDefault(o => o.name == tutorialOfferName);

                if (tutorialOffer != null && TutorialManager.ShouldEnableTutorialOffer)
                {
                    newSlot.buyButton.onClick.RemoveAllListeners();
                    newSlot.buyButton.onClick.AddListener(() =>
                    {
                        Debug.LogWarning("BUYING TUTORIAL OFFER");
                        BuyOffer(tutorialOffer);
                        newSlot.buyButton.onClick.RemoveAllListeners();
                        newSlot.buyButton.onClick.AddListener(() =>
                        {
                            BuyOffer(offer);
                        });
                    });
                }
            }
		}

		public static void BuyOffer(ShopOffer offer)
		{
			var purchaser = FindObjectOfType<IAP.Purchaser> ();

			if (offer.offerType == ShopOfferType.AppPurchase)
			{
				Debug.LogWarning (offer.description);
				// The wait popup cannot be closed until a result arrives.
				var waitMessage = PopupMessageManager.NewInfoPopup (Localisation.GetFormattedText ("popup_pleaseWait"));
				waitMessage.ShowCloseButton = false;
				waitMessage.AllowClosing = false;

				purchaser.BuyOffer
				(
					offer,
					product =>
					{
						// The store has charged, and the receipt and price details now go to the
						// server for validation.
						waitMessage.Message = Localisation.GetFormattedText ("popup_validating");
						var transactionInfos = new IapTransactionInfos
						{
							Price = product.metadata.localizedPrice,
							IsoCurrencyCode = product.metadata.isoCurrencyCode
						};
						ServerConnection.ShopPurchase
						(
							offer,
							() =>
							{
								waitMessage.AllowClosing = true;
								waitMessage.ShowCloseButton = true;
								string offerName = Localisation.GetRawText(offer.name);
								waitMessage.Message = Localisation.GetFormattedText ("shop_purchaseSuccessful", offerName);
								// The purchase is confirmed with the store only after the server
								// accepts it; on a validation failure it is left unconfirmed.
								purchaser.ConfirmPurchase (product);
							},
							failureReason =>
							{
								if (waitMessage != null)
								{
									waitMessage.AllowClosing = true;
									waitMessage.Close();
								}
								Debug.LogError ("error validating iap for " + offer.name);
							},
							product.receipt,
							transactionInfos.ToJson()
						);
					},
					(purchase, failureReason) =>
					{
						if (waitMessage != null)
						{
							waitMessage.AllowClosing = true;
							waitMessage.Close();
						}

						// Store-side failures close the popup and are reported through
						// HandleIapError.
						HandleIapError (failureReason);
					}
				);
			}
			else
			{
				var waitMessage = PopupMessageManager.NewInfoPopup (Localisation.GetFormattedText ("popup_pleaseWait"));
				waitMessage.ShowCloseButton = false;
				waitMessage.AllowClosing = false;

				ServerConnection.ShopPurchase
				(
					offer,
					() =>
					{
						if (waitMessage != null)
						{
							waitMessage.AllowClosing = true;
							waitMessage.Close();
						}
					},
					failureReason =>
					{
						// On failure the wait popup stays open, now showing the error, and becomes
						// closable.
						waitMessage.AllowClosing = true;
						waitMessage.ShowCloseButton = true;

						switch (failureReason)
						{
						case ServerConnection.ShopPurchaseFailureReason.NotEnoughResource:
							waitMessage.Message = Localisation.GetFormattedText ("shop_notEnough", Localisation.GetRawText ("currency_" + offer.standardOfferCurrency));
							// When the missing currency is gems, the popup's callback is also set
							// to the main screen's gems shop page.
							if (offer.standardOfferCurrency == Currency.Gems)
							{
								waitMessage.Callback = FindObjectOfType <MainScreen>().ShowShopGemsPage;
							}
							break;

						default:
							waitMessage.Message = Localisation.GetFormattedText ("shop_purchaseNotCompleted");
							break;
						}

						Debug.LogFormat ("buy shop standard offer {0} error", offer.description);
					}
				);
			}
		}

		static Sprite LoadImage (string name)
		{
			// Images are looked up in Resources under the "Shop Offers Images" folder; a missing
			// file yields null.
			return Resources.Load <Sprite>("Shop Offers Images/" + name);
		}

		static void HandleIapError (PurchaseFailureReason failureReason)
		{
			string message = null;

			switch (failureReason)
			{
			// A cancellation by the user shows no popup. Unavailable purchasing or product gets
			// its own message, and every other reason gets a generic failure message.
			case PurchaseFailureReason.UserCancelled:
				message = null;
				break;
			case PurchaseFailureReason.PurchasingUnavailable:
			case PurchaseFailureReason.ProductUnavailable:
				message = Localisation.GetFormattedText("shop_productUnavailable");
				break;
			default:
				message = Localisation.GetFormattedText("shop_purchaseFailed");
				break;
			}

			if (message != null)
			{
				PopupMessageManager.NewInfoPopup(message, true);
			}
		}
	}
}
