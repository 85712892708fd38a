using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace WelriTra.Tests
{
	/// <summary>Achievements, quests and their rewards, against the game server stand-in.</summary>
	public class RewardTests : GameTest
	{
		static Text TextOf(string parent, string child)
		{
			return Find<RectTransform>(parent).Find(child).GetComponent<Text>();
		}

		[Fact]
		public void ThePlayerPageShowsTheQuestsAndAClaimedOneIsCreditedAndShown()
		{
			var account = StartAsPlayer(1, 2, 3, 4, 5);
			// Three battles won with a fire card since the menu opened: the fire quest is done.
			account.Add("victories", 3);
			// A stamina refill bought first shows the refill's message and no amount.
			MainScreen.Instance.ShowShopCardsPage();
			RunUntil(() => Object.FindObjectOfType<ShopScreen>().Shop != null);
			Object.FindObjectOfType<HelperEventMethods>().RefillStaminaPurchase();
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is PopupCurrencyReward);
			var refill = PopupDisplayer.Instance.CurrentPopup;
			Assert.Equal("Your stamina is full again.", refill.transform.Find("Message").GetComponent<Text>().text);
			Assert.False(refill.transform.Find("Reward 0/Amount").gameObject.activeSelf);
			Click(refill.transform.Find("Close Button"));
			RunUntil(() => !refill.gameObject.activeSelf);
			// Seven stars of ten, claimed: a whole star and a second nearly whole, shown whole.
			account.Add("stars", 7);
			account.ClaimedLevels["mountainMinersAchievement"] = 7;
			MainScreen.Instance.ShowPageByName("Player Page");
			RunUntil(() => !Find<RectTransform>("Player Page").Find("Loading").gameObject.activeSelf);
			RunUntil(() => Find<AchievementPanel>("MountainMiners").transform.Find("Stars/Star 1").GetComponent<Image>().sprite?.name == "Star part 2");
			Assert.Equal("Fire day", TextOf("Quest 0", "Main Panel/Name").text);
			Assert.Equal("Win 3 battles with a fire card.", TextOf("Quest 0", "Main Panel/Description").text);
			Assert.Equal("3/3", TextOf("Quest 0", "Main Panel/Progress").text);
			Assert.False(Find<RectTransform>("Quest 0").Find("No Quest").gameObject.activeSelf);
			Assert.True(Find<RectTransform>("Quest 0").Find("Main Panel/Claim Button").gameObject.activeSelf);
			Assert.False(Find<RectTransform>("Quest 1").Find("Main Panel/Claim Button").gameObject.activeSelf);
			Assert.True(Find<AchievementPanel>("MountainMiners").gameObject.activeSelf);
			// Duels are on in the game's constants: the page shows the duel rank.
			Assert.True(Find<RectTransform>("Pvp Bar").gameObject.activeSelf);

			// The panels start on the frame after the page is shown.
			Run(1);
			Click(Find<RectTransform>("Quest 0").Find("Main Panel/Claim Button"));
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is PopupCurrencyReward);
			var reward = PopupDisplayer.Instance.CurrentPopup;
			Assert.Equal("You got a reward!", reward.transform.Find("Message").GetComponent<Text>().text);
			Assert.Equal("150", reward.transform.Find("Reward 0/Amount").GetComponent<Text>().text);
			Assert.True(reward.transform.Find("Reward 0/Amount").gameObject.activeInHierarchy);
			Assert.Equal(1000 + 150, account.Gold);
			RunUntil(() => ServerConnection.PlayerInfo.Gold == 1000 + 150);

			// Another reward that comes while the popup fades out shows it again.
			Click(reward.transform.Find("Close Button"));
			RewardHandling.HandleRewards(Tools.JsonSerialization.DeserializeFlaggedPropertiesToArray<Data.Reward>(new List<object> { new Dictionary<string, object> { { "type", "GEMS" }, { "value", 5L } } }, true, true));
			Run(30);
			Assert.True(reward.gameObject.activeSelf);
			Assert.Equal("5", reward.transform.Find("Reward 0/Amount").GetComponent<Text>().text);
		}

		/// <summary>The menu of a player who has earned a star: the mountain miners' first level waits to be claimed.</summary>
		AchievementInfoPopup OpenMainWithAStarToClaim(GameServer.Api.Account account)
		{
			account.Add("stars", 1);
			StartGame("Main");
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is AchievementInfoPopup);
			return (AchievementInfoPopup)PopupDisplayer.Instance.CurrentPopup;
		}

		[Fact]
		public void WaitingRewardsArePopupsOfTheMenuAndANewLevelShowsItsStamina()
		{
			var account = NewPlayer(1, 2, 3, 4, 5);
			var popup = OpenMainWithAStarToClaim(account);
			Assert.Equal("Mountain miners", popup.transform.Find("Popup Title").GetComponent<Text>().text);
			Assert.False(popup.transform.Find("OK Button").gameObject.activeSelf);

			Run(1);
			Click(popup.ClaimButton);
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is PopupCurrencyReward);
			Assert.Equal("100", PopupDisplayer.Instance.CurrentPopup.transform.Find("Reward 0/Amount").GetComponent<Text>().text);
			Assert.Equal(1000 + 100, account.Gold);
			Assert.Equal(1, account.ClaimedLevels["mountainMinersAchievement"]);
			Click(PopupDisplayer.Instance.CurrentPopup.transform.Find("Close Button"));

			// Five victories make a level of experience, which any answer brings with one more
			// point of maximum stamina.
			account.Add("victories", 5);
			ServerConnection.RefreshPlayerInfo();
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is LevelUpPopup);
			var levelUp = PopupDisplayer.Instance.CurrentPopup;
			RunUntil(() => levelUp.transform.Find("Level").GetComponent<Text>().text == "2");
			Assert.Equal("21", levelUp.transform.Find("Stamina").GetComponent<Text>().text);
			Assert.Equal(21, ServerConnection.PlayerInfo.MaxStamina);
			Assert.Equal(21, account.MaxStamina);
		}

		[Fact]
		public void AClaimTheServerRefusesClosesItsWaitMessage()
		{
			var account = NewPlayer(1, 2, 3, 4, 5);
			var popup = OpenMainWithAStarToClaim(account);
			Run(1);
			// Claimed meanwhile on another device, once the menu has its answers.
			RunUntil(() => ServerConnection.ServerRequests.Count == 0);
			account.ClaimedLevels["mountainMinersAchievement"] = 1;
			Click(popup.ClaimButton);
			var claiming = Resources.FindObjectsOfTypeAll<PopupInfo>().Single(p => p.Message == "Claiming...");
			RunUntil(() => claiming.closed);
			Assert.Equal(1000, account.Gold);
		}
	}
}
