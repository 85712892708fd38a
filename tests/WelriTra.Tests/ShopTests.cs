using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace WelriTra.Tests
{
	/// <summary>The shop, the app store and the free reward for an ad, against the server and billing stand-ins.</summary>
	public class ShopTests : GameTest
	{
		public ShopTests()
		{
			UnityEngine.Purchasing.UnityPurchasing.SetPaidForTests(false);
		}

		/// <summary>The offer's slot of the shop's last refresh (an earlier one's go at the end of the frame).</summary>
		static OfferSlotPanel Slot(string description)
		{
			return Object.FindObjectsOfType<OfferSlotPanel>().Last(s => s.description.text == description);
		}

		/// <summary>Buys the offer and waits for the server's answer: the wait popup then closes, or tells why not.</summary>
		static void Buy(string description)
		{
			Click(Slot(description).buyButton);
			RunUntil(() => !(PopupDisplayer.Instance.CurrentPopup is PopupInfo info && (info.Message == "Please wait..." || info.Message == "Validating...")));
		}

		[Fact]
		public void OffersAreBoughtWithTheirCurrencyAndRefusedWhenItRunsShort()
		{
			var account = StartAsPlayer(1, 2, 3, 4, 5);
			MainScreen.Instance.ShowShopCardsPage();
			RunUntil(() => Object.FindObjectsOfType<OfferSlotPanel>().Length == 2);
			Assert.Equal("100", Slot("1 random card").price.text);
			Assert.True(Slot("1 random card").popularFlag.gameObject.activeSelf);

			int cards = ServerConnection.PlayerCollection.Cards.Count();
			Buy("1 random card");
			Assert.Equal(900, account.Gold);
			Assert.Equal(900, ServerConnection.PlayerInfo.Gold);
			RunUntil(() => Find<RectTransform>("TopGold").Find("Text").GetComponent<Text>().text == "900");
			Assert.Equal(cards + 1, ServerConnection.PlayerCollection.Cards.Count());

			// Two packs of three cards take the 50 gems; the third is refused.
			Buy("3 random cards");
			Buy("3 random cards");
			Assert.Equal(0, account.Gems);
			Assert.Equal(cards + 7, account.Collection.Count);
			Buy("3 random cards");
			var refusal = (PopupInfo)PopupDisplayer.Instance.CurrentPopup;
			Assert.Equal("You don't have enough gems.", refusal.Message);
			Assert.Equal(cards + 7, account.Collection.Count);

			// Closing the refusal opens the gems' frame, where crystals buy gold.
			Click(refusal.GetComponentInChildren<Button>());
			RunUntil(() => Object.FindObjectsOfType<OfferSlotPanel>().Any(s => s.description.text == "200 gold"));
			Buy("200 gold");
			Assert.Equal(100 - 50, account.Crystals);
			Assert.Equal(900 + 200, ServerConnection.PlayerInfo.Gold);

			// An offer's time left goes from days to hours once under a day.
			var slot = Slot("200 gold");
			var timeLeft = slot.timeUpdater.GetComponent<Text>();
			slot.timeLeftFlag.gameObject.SetActive(true);
			slot.timeUpdater.EndDate = System.DateTime.Now.AddDays(2).AddSeconds(-30);
			RunUntil(() => timeLeft.text == "1 day left");
			slot.timeUpdater.EndDate = System.DateTime.Now.AddDays(1).AddSeconds(-30);
			Run(1);
			Assert.Equal("23 hours left", timeLeft.text);
		}

		[Fact]
		public void TheAppStoreAnswersUnpaidAndNothingIsGranted()
		{
			var account = StartAsPlayer(1, 2, 3, 4, 5);
			MainScreen.Instance.ShowShopGemsPage();
			RunUntil(() => Object.FindObjectsOfType<OfferSlotPanel>().Any(s => s.description.text == "100 gems"));
			Buy("100 gems");
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is PopupInfo info && info.Message == "The purchase failed.");
			Assert.Equal(50, account.Gems);
			Assert.Equal(50, ServerConnection.PlayerInfo.Gems);

			// Paid, the receipt is refused until the store confirms it.
			UnityEngine.Purchasing.UnityPurchasing.SetPaidForTests(true);
			PopupDisplayer.Instance.CloseCurrentPopup();
			Buy("100 gems");
			Assert.Equal(50, account.Gems);
			Server.Api.StoreConfirmsReceiptsForTests = true;
			PopupDisplayer.Instance.CloseCurrentPopup();
			Buy("100 gems");
			RunUntil(() => account.Gems == 150 && ServerConnection.PlayerInfo.Gems == 150);
		}

		[Fact]
		public void TheFreeGemsAdIsOfferedOnlyWhenThereIsAnAdAndItsViewIsRewarded()
		{
			var account = NewPlayer(1, 2, 3, 4, 5);
			account.DisplayAd = true;
			StartGame("Main");
			// The first visit loads the shop; on the next, with no ad, the server is told and no
			// popup is offered.
			RunUntil(() => IAP.Purchaser.Instance.Shop != null);
			Open("Main");
			RunUntil(() => account.Count("ads:NoAdFound") == 1);
			Assert.False(Find<FreeGemsAdPopup>("Free Gems Ad Popup").gameObject.activeSelf);

			// An ad is ready after a battle; back in the menu, the popup offers it.
			FyberService.Instance.SetAdAvailableForTests(true);
			FyberService.Instance.RequestAd(null);
			Open("Main");
			RunUntil(() => PopupDisplayer.Instance != null && PopupDisplayer.Instance.CurrentPopup is FreeGemsAdPopup);
			var popup = PopupDisplayer.Instance.CurrentPopup;
			Assert.Equal("Free gems", popup.transform.Find("Title").GetComponent<Text>().text);
			Assert.Equal("5", popup.transform.Find("Gain").GetComponent<Text>().text);

			Run(1);
			Click(popup.transform.Find("okButton"));
			RunUntil(() => account.Gems == 50 + 5 && ServerConnection.PlayerInfo.Gems == 50 + 5);
			// The gems are shown; once they are seen, no popup is left.
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is PopupCurrencyReward);
			Click(PopupDisplayer.Instance.CurrentPopup.transform.Find("Close Button"));
			Assert.False(PopupDisplayer.Instance.IsDisplayingPopup);
			Assert.Equal(1, account.Count("ads:Viewed"));
			Assert.Equal(0, account.Count("ads:Refused"));
			// The offer answered, it is not made again.
			FyberService.Instance.RequestAd(null);
			Open("Main");
			Run(30);
			Assert.False(PopupDisplayer.Instance.CurrentPopup is FreeGemsAdPopup);

			// The next offer's ad is closed before its end: no gems.
			account.DisplayAd = true;
			ServerConnection.RefreshPlayerInfo();
			RunUntil(() => ServerConnection.PlayerInfo.DisplayAd);
			FyberService.Instance.RequestAd(null);
			Open("Main");
			RunUntil(() => PopupDisplayer.Instance != null && PopupDisplayer.Instance.CurrentPopup is FreeGemsAdPopup);
			Run(1);
			Click(PopupDisplayer.Instance.CurrentPopup.transform.Find("okButton"));
			Click(GameObject.Find("Ad/Close Button").transform);
			RunUntil(() => account.Count("ads:Canceled") == 1);
			Assert.Equal(50 + 5, account.Gems);
			// Past the ad's end, nothing more is reported.
			Run(360);
			Assert.Equal(1, account.Count("ads:Canceled"));
			Assert.Equal(1, account.Count("ads:Viewed"));
		}
	}
}
