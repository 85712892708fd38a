using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace WelriTra.Tests
{
	/// <summary>
	/// The server's messages, the device's notifications, the wallet link and the install's
	/// attribution, against the server stand-in and the plug-ins' stand-ins.
	/// </summary>
	public class NotificationTests : GameTest
	{
		public NotificationTests()
		{
			UniLocalNotification.CancelAll();
			typeof(UniLocalNotification).GetProperty("IsInitialized").SetValue(null, false);
		}

		[Fact]
		public void AServerMessageIsShownInThePlayersLanguageAndItsRewardClaimed()
		{
			var account = NewPlayer(1, 2, 3, 4, 5);
			// The welcome message that every new account gets, not read yet.
			account.Notifications.AddRange(Server.Api.NewAccount("newcomer", "password", true).Notifications);
			Localisation.Language = "French";
			StartGame("Main");
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is PopupServerNotification);
			var popup = PopupDisplayer.Instance.CurrentPopup;
			Assert.Equal("Bienvenue !", popup.transform.Find("Title").GetComponent<Text>().text);
			Assert.Equal("Voici quelques gemmes pour commencer ton voyage.", popup.transform.Find("Text").GetComponent<Text>().text);

			// After the last message, the reward is claimed and the notification consumed.
			Run(1);
			Click(popup.transform.Find("OK Button"));
			RunUntil(() => account.Notifications.Count == 0 && account.Gems == 50 + 10);
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is PopupCurrencyReward);
			Assert.Equal(50 + 10, ServerConnection.PlayerInfo.Gems);
			Assert.Equal("10", PopupDisplayer.Instance.CurrentPopup.transform.Find("Reward 0/Amount").GetComponent<Text>().text);
		}

		[Fact]
		public void TheSeasonsEndIsToldBeforeTheMessagesThatComeWithIt()
		{
			var account = NewPlayer(1, 2, 3, 4, 5);
			account.Notifications.Add(System.Text.Json.Nodes.JsonNode.Parse("{\"id\": 7, \"type\": \"LEADERBOARD_END\", \"leaderboardRank\": 3, \"messages\": [{\"localizedTitle\": {\"English\": \"A new season\"}, \"localizedMessage\": {\"English\": \"The duels start again.\"}}]}").AsObject());
			StartGame("Main");
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is PopupServerNotification);
			var popup = PopupDisplayer.Instance.CurrentPopup;
			Assert.Equal("End of the season", popup.transform.Find("Title").GetComponent<Text>().text);

			Run(1);
			Click(popup.transform.Find("OK Button"));
			Assert.False(popup.closed);
			Assert.Equal("A new season", popup.transform.Find("Title").GetComponent<Text>().text);
			Assert.Equal("The duels start again.", popup.transform.Find("Text").GetComponent<Text>().text);
			Click(popup.transform.Find("OK Button"));
			RunUntil(() => account.Notifications.Count == 0);
		}

		[Fact]
		public void TheDevicesNotificationsAreScheduledOnPauseAsTheSettingsAllow()
		{
			var account = NewPlayer(1, 2, 3, 4, 5);
			// The player already allowed the game's notifications.
			PlayerPrefs.SetInt("notif_permission_requested", 1);
			StartGame("Main");
			account.Stamina = 15;
			ServerConnection.RefreshPlayerInfo();
			RunUntil(() => ServerConnection.PlayerInfo.Stamina == 15);

			Engine.SetApplicationPaused(true);
			var scheduled = UniLocalNotification.Registered;
			Assert.Equal(new[] { "Stamina full", "Sale in the shop" }, scheduled.Select(n => n.Title));
			// The stamina is full again after the next point and four more.
			Assert.InRange(scheduled[0].DelaySeconds, 4 * 600 + 590, 5 * 600);
			// The sale is a day away when the schedule is read; the time since then is taken off.
			Assert.InRange(scheduled[1].DelaySeconds, 86400 - 10, 86400);
			Engine.SetApplicationPaused(false);

			// The stamina's notification is turned off in the settings.
			Click(Find<Button>("Settings Button"));
			Click(Find<SettingsButton>("notifications Button"));
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is NotificationSettingsPopup);
			Run(1);
			Find<Toggle>("Stamina Toggle").isOn = false;
			Engine.SetApplicationPaused(true);
			Assert.Equal(new[] { "Sale in the shop" }, UniLocalNotification.Registered.Select(n => n.Title));
		}

		[Fact]
		public void TheWalletLinkAsksTheServerForTheMessageToSign()
		{
			var account = StartAsPlayer(1, 2, 3, 4, 5);
			Click(Find<Button>("Settings Button"));
			Click(Find<SettingsButton>("bookOfOrbs Button"));
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is LinkWalletMenuPopup);
			string called = null;
			Application.LogCallback log = (message, stack, type) => { if (message.StartsWith("Call url scheme")) called = message; };
			Application.logMessageReceived += log;
			try
			{
				Click(PopupDisplayer.Instance.CurrentPopup.transform.Find("Book Of Orbs Button"));
				// The wallet app is called with the message that the server gave.
				RunUntil(() => called != null);
				Assert.Contains(account.WalletMessage, called);
			}
			finally
			{
				Application.logMessageReceived -= log;
			}

			// The game is left for the wallet app; it comes back without an answer, and the player
			// may try again.
			Engine.SetApplicationPaused(true);
			Engine.SetApplicationPaused(false);
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is DialogPopup);
			Assert.False(account.WalletLinked);
		}

		[Fact]
		public void AnAttributionThatCouldNotBeSentIsSentOnTheNextStart()
		{
			// A new player's attribution comes while the device is offline.
			StartGame("Play");
			Engine.NetworkReachable = false;
			com.adjust.sdk.Adjust.ReportAttributionForTests(new com.adjust.sdk.AdjustAttribution { network = "Organic", trackerName = "Organic", adid = "a1" });
			RunUntil(() => PlayerPrefs.HasKey("attributionData"));
			// What is kept is the attribution, not the credentials of that moment.
			Assert.DoesNotContain("password", PlayerPrefs.GetString("attributionData"));
			var account = Server.Api.Accounts.Values.Single();
			Assert.Null(account.Attribution);

			// The game starts again on the same device, with the saved account.
			Engine.Reset(DataPath);
			typeof(AdjustIntegration).GetField("_started", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			Host.Program.Start(Server.Url);
			RunUntil(() => account.Attribution != null);
			Assert.Equal("Organic", (string)account.Attribution["adjust_network"]);
			Assert.Equal("a1", (string)account.Attribution["adjust_adid"]);
			RunUntil(() => !PlayerPrefs.HasKey("attributionData"));
		}
	}
}
