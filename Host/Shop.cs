// The shop of the Main scene: the page of offers (gems or cards), the slot that shows one offer, the
// popup that offers a free reward for watching an ad, and the store kept across scenes.
using UnityEngine;
using UnityEngine.UI;
using WelriTra;
using static Host.Cards;
using static Host.Scenes;

namespace Host
{
	public static class Shop
	{
		/// <summary>The shop page: its two frames' buttons and the panel of offers.</summary>
		public static void NewShopPage(RectTransform page, MainScreen screen)
		{
			var shopScreen = page.gameObject.AddComponent<ShopScreen>();
			var panel = NewUI("Offers", page).gameObject.AddComponent<ShopPanel>();
			Set(panel, "_slotsContainer", NewUI("Slots", panel.transform));
			Set(panel, "_offerSlotPanelPrefab", NewOfferSlot());
			Set(shopScreen, "_shopPanel", panel);
			NewButton("Gems Button", page, screen, "ShowShopGemsPage");
			NewButton("Cards Button", page, screen, "ShowShopCardsPage");
		}

		/// <summary>One offer: its image, description, price and buy button, and its flags.</summary>
		static OfferSlotPanel NewOfferSlot()
		{
			var root = Engine.NewPrefab("Offer Slot").AddComponent<RectTransform>();
			var slot = root.gameObject.AddComponent<OfferSlotPanel>();
			slot.image = NewImage("Image", root);
			slot.description = NewText("Description", root);
			slot.currencyImage = NewImage("Currency", root);
			slot.price = NewText("Price", root);
			slot.buyButton = NewButton("Buy Button", root, null, null);
			slot.bestOfferFlag = NewImage("Best Offer", root);
			slot.popularFlag = NewImage("Popular", root);
			slot.timeLeftFlag = NewImage("Time Left", root);
			slot.timeUpdater = NewText("Time", slot.timeLeftFlag.transform).gameObject.AddComponent<TimeLeftUpdater>();
			foreach (var flag in new[] { slot.bestOfferFlag, slot.popularFlag, slot.timeLeftFlag })
				flag.gameObject.SetActive(false);
			return slot;
		}

		/// <summary>The store: it loads the shop and sells the app store's offers, for the whole game.</summary>
		public static void NewPurchaser()
		{
			new GameObject("Purchaser").AddComponent<IAP.Purchaser>();
		}

		/// <summary>Offers gems or stamina for watching an ad, with the offer's icon and amount.</summary>
		public static FreeGemsAdPopup NewFreeGemsAdPopup(Transform displayer)
		{
			var popup = Popups.NewDialogPopup<FreeGemsAdPopup>("Free Gems Ad Popup", displayer);
			Set(popup, "_title", popup.transform.Find("Title").GetComponent<Text>());
			Set(popup, "_currency", NewImage("Currency", popup.transform));
			Set(popup, "_gainText", NewText("Gain", popup.transform));
			return popup;
		}

		/// <summary>What the refill of the stamina costs and gives, in the popup that proposes it.</summary>
		public static void NewRefillOffer(Transform popup)
		{
			var offer = NewUI("Refill Offer", popup);
			var display = offer.gameObject.AddComponent<ShopSpecialOfferDisplay>();
			Set(display, "_description", NewText("Description", offer));
			Set(display, "_quantity", NewText("Quantity", offer));
			var cost = offer.gameObject.AddComponent<SpecialOfferDisplayer>();
			Set(cost, "_currencyImage", NewImage("Currency", offer));
			Set(cost, "_cost", NewText("Cost", offer));
		}
	}
}
