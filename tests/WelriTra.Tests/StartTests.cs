/*
 * Exercises the game's start-up against a local game server: guest creation on first start, saved
 * credentials, the login and register forms, localisation, server redirection, and the version and
 * connection errors. Most tests drive the game through the GameTest helpers, such as StartGame,
 * Open, Type, Click and RunUntil. They then check both the client's ServerConnection state and the
 * accounts held by Server.Api. RunUntil is used wherever a result depends on a server answer or a
 * scene load. One test instead runs the Host program as a separate dotnet process twice, sharing
 * one data folder.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace WelriTra.Tests
{
	public class StartTests : GameTest
	{
		[Fact]
		public void FirstStartMakesAGuestLoadsTheGameDataAndOpensTheFirstLevel()
		{
			StartGame("Play");

			// Assert.Single proves the first start registers exactly one account, and its Lazy
			// flag marks it as a guest whose username the client keeps as its login name.
			var guest = Assert.Single(Server.Api.Accounts.Values);
			Assert.True(guest.Lazy);
			Assert.Equal(guest.Username, ServerConnection.EmailOrUsername);
			Assert.Equal(guest.PlayerId, ServerConnection.PlayerInfo.PlayerId);
			Assert.Equal(14, ServerConnection.GameCards.Count());
			Assert.Equal(25, ServerConnection.Map.Campaigns.Count);
			Assert.Equal(2, ServerConnection.PlayerCollection.TeamCards.Count(c => c != null));
			Assert.True(Localisation.LanguageDictAvailable);
			Assert.NotNull(ServerConnection.GameConstantsData);
			// A player with no completed level plays the first level of the first campaign.
			Assert.Equal(ServerConnection.Map.Campaigns[0].Stars[0].Levels[0].Id, Game.LevelToPlay.Id);
			Assert.True(Game.LevelToPlay.WavesLoaded);
			// The battle music is awaited rather than asserted at once, as it may start some
			// frames after the level opens.
			RunUntil(() => MusicManager.Instance.GetComponent<AudioSource>().clip?.name == "Battle Music");
		}

		[Fact]
		public void NextStartLogsInAgainWithTheSavedCredentials()
		{
			// Both runs use the same data folder set in RunHost, so the second start finds what
			// the first one saved.
			string first = RunHost();
			string next = RunHost();

			var guest = Assert.Single(Server.Api.Accounts.Values);
			Assert.Contains("Lazy register was successful", first);
			// The second log must lack the new-guest message and instead ask for the info of the
			// same guest's username, showing it logged in again rather than registering.
			Assert.DoesNotContain("CREATING NEW LAZY", next);
			Assert.Contains("get_user_info&username=" + guest.Username, next);
			Assert.Contains("[Host] Scene loaded: Play", next);
		}

		/// <summary>Starts the Host, and ends it once it has opened the first level (a minute at most).</summary>
		string RunHost()
		{
			// The frame limit bounds the run if the Play scene never loads.
			var start = new ProcessStartInfo("dotnet", new[] { typeof(Host.Program).Assembly.Location, "--server", Server.Url, "--frames", "3600" })
			{
				RedirectStandardOutput = true
			};
			// Every run points at the same "host" folder under DataPath, which is where the saved
			// login survives between the two starts.
			start.Environment["WELRITRA_DATA_PATH"] = Path.Combine(DataPath, "host");
			using (var host = Process.Start(start))
			{
				var log = new System.Text.StringBuilder();
				string line;
				// ReadLine returns null once the process closes its output, so the loop also ends
				// if the host exits without reaching Play.
				while ((line = host.StandardOutput.ReadLine()) != null)
				{
					log.AppendLine(line);
					if (line == "[Host] Scene loaded: Play")
					{
						host.Kill();
						break;
					}
				}
				// After Kill, WaitForExit makes sure the process is gone before the log is
				// returned.
				host.WaitForExit();
				return log.ToString();
			}
		}

		[Fact]
		public void LoggingInWithTheRightPasswordOpensMainAndAWrongOneShowsTheError()
		{
			var alice = Server.Api.NewAccount("alice", "secret1", false);
			alice.CompletedLevels.Add(1);
			Open("Login");
			var form = Object.FindObjectOfType<LoginForm>();
			// One frame lets the scene's components start before the label is read.
			Run(1);
			// The button's label is in the player's language.
			var label = form.transform.Find("Text").GetComponent<Text>();
			RunUntil(() => label.text == "Log in");
			// Switching the language and reloading the texts relabels the button already on
			// screen, without reopening the scene.
			Localisation.Language = "French";
			Localisation.GetAllLocalisedText();
			RunUntil(() => label.text == "Se connecter");

			Type("Email", "alice");
			Type("Password", "wrong-password");
			Run(1);
			Click(form);
			// The refusal is shown in French because the language switch above still holds.
			RunUntil(() => Find<RectTransform>("Error Panel").gameObject.activeSelf);
			RunUntil(() => Find<Text>("Error Message").text == "Nom ou mot de passe invalide.");

			// Only the password is retyped; the name stays in its field from the first try.
			Type("Password", "secret1");
			Click(form);
			RunUntil(() => Loading.CurrentScene == "Main");
			Assert.Equal(alice.PlayerId, ServerConnection.PlayerInfo.PlayerId);
			Assert.Equal("alice", ServerConnection.EmailOrUsername);
		}

		[Fact]
		public void TheGuestRegistersAndThenLogsInWithTheNewNameAndPassword()
		{
			// Starting in Play first creates the guest that the register form then converts.
			StartGame("Play");
			Open("Login");
			var form = Object.FindObjectOfType<RegisterForm>();
			Run(1);
			// For a guest the Login scene opens on the register panel, not the login panel.
			Assert.True(Find<RectTransform>("Register Panel").gameObject.activeSelf);
			Assert.False(Find<RectTransform>("Login Panel").gameObject.activeSelf);

			// The form's own checks refuse a short name, a bad email and passwords that differ.
			Type("username", "bob");
			Type("email", "bob@mail");
			Type("password", "hunter22");
			Type("confirmPassword", "hunter23");
			Run(1);
			// The button stays disabled, and clicking anyway sends nothing: five frames later the
			// only account is still the guest.
			Assert.False(form.GetComponent<Button>().interactable);
			Assert.True(Find<Text>("usernameError").enabled && Find<Text>("emailError").enabled && Find<Text>("passwordMismach").enabled);
			Click(form);
			Run(5);
			Assert.True(Server.Api.Accounts.Values.Single().Lazy);

			// The password field still holds hunter22, so only the name, email and confirmation
			// need new values.
			Type("username", "bobby");
			Type("email", "bob@mail.example");
			Type("confirmPassword", "hunter22");
			Run(1);
			Click(form);
			RunUntil(() => Loading.CurrentScene == "Main");
			Assert.False(Server.Api.Accounts["bobby"].Lazy);
			Assert.False(ServerConnection.IsLazyAccount);

			// Once registered, the Login scene shows the login panel instead.
			Open("Login");
			Assert.True(Find<RectTransform>("Login Panel").gameObject.activeSelf);
			Type("Email", "bobby");
			Type("Password", "hunter22");
			Run(1);
			Click(Object.FindObjectOfType<LoginForm>());
			// PlayerInfo is awaited too, so the player id is compared only after the login answer
			// has arrived.
			RunUntil(() => Loading.CurrentScene == "Main" && ServerConnection.PlayerInfo != null);
			Assert.Equal(Server.Api.Accounts["bobby"].PlayerId, ServerConnection.PlayerInfo.PlayerId);
		}

		[Fact]
		public void TheScreenshotToolLogsInAsANewGuestAndShowsTheCardLevelTyped()
		{
			StartGame("Play");
			var shot = new GameObject("Screenshot").AddComponent<ScreenShot>();
			shot.card = Host.Cards.NewCardInfoPanel("Card", shot.transform);
			// The tool's card panel and id input are built by hand with the Host helpers and wired
			// to its fields before LoadCard runs.
			shot._cardLevelIdInput = Host.Scenes.NewUI("Card Level Id", shot.transform).gameObject.AddComponent<InputField>();
			shot._cardLevelIdInput.text = "1012";
			shot.LoadCard();

			RunUntil(() => shot.card.CardLevel != null);
			Assert.Equal(1012, shot.card.CardLevel.Unid);
			// Two accounts means the tool made a second guest besides the one from StartGame, and
			// the client is now logged in as that new one.
			Assert.Equal(2, Server.Api.Accounts.Count);
			Assert.Equal(Server.Api.Accounts[ServerConnection.EmailOrUsername].PlayerId, ServerConnection.PlayerInfo.PlayerId);
		}

		[Fact]
		public void LocalisationGivesTheTextsOfTheChosenLanguage()
		{
			Localisation.Language = "French";
			Localisation.GetAllLocalisedText();
			// Waiting for the language-name key to read French ensures no check runs against texts
			// of the previous language.
			RunUntil(() => Localisation.LanguageDictAvailable && Localisation.GetRawText("langNameKey") == "French");

			Assert.Equal("Annuler", Localisation.Cancel);
			// A text the language lacks comes in English.
			Assert.Equal("Please wait...", Localisation.GetFormattedText("popup_pleaseWait"));
			// The number fills the placeholder in the localised text.
			Assert.Equal("Il te faut encore 3 étoiles.", Localisation.GetFormattedText("popup_youNeedMoreStars", 3));
			// GetPluralSuffix picks the key variant for a count, so 2 gives the plural and 1 the
			// singular.
			Assert.Equal("étoiles", Localisation.GetRawText("gamevoc_star" + Localisation.GetPluralSuffix(2)));
			Assert.Equal("étoile", Localisation.GetRawText("gamevoc_star" + Localisation.GetPluralSuffix(1)));
			// An unknown key comes back as the key itself.
			Assert.Equal("unknown_key", Localisation.GetFormattedText("unknown_key"));
		}

		[Fact]
		public void ArabicTextsGoThroughTheArabicFixKeepingTheirColourTags()
		{
			Localisation.Language = "Arabic";
			Localisation.GetAllLocalisedText();
			RunUntil(() => Localisation.LanguageDictAvailable);

			Assert.Equal("لا يمكنك إلقاء التعويذات بدون اتصال بالإنترنت. الرجاء التحقق من الاتصال.", Localisation.GetLocalisedConnexionErrorMsg());
			// Chunks between tags come in reverse order, the coloured one keeping its tags.
			var fixText = typeof(Localisation).GetMethod("FixForArabic", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			// For "a<color=red>b</color>c" the chunks a, b, c come back as c, b, a, with b still
			// wrapped in its colour tags.
			Assert.Equal("c<color=red>b</color>a", fixText.Invoke(null, new object[] { "a<color=red>b</color>c" }));
			// A tag at the very start leaves no empty chunk at the end of the result.
			Assert.Equal("c<color=red>b</color>", fixText.Invoke(null, new object[] { "<color=red>b</color>c" }));
		}

		[Fact]
		public void ServerStatusIsReadFromAnswersAndARedirectionRestartsOnTheNewServer()
		{
			// A second server on a free port is the redirection target and is disposed when the
			// test ends.
			using (var other = GameServer.Server.Start(FreePort()))
			{
				// The address has moved: the new player is made on the new server, the old one keeps no account.
				Server.Api.RedirectTo = other.Url;
				StartGame("Play");
				Assert.Equal(other.Url, ServerConnection.ApiPath);
				Assert.Empty(Server.Api.Accounts);
				var guest = Assert.Single(other.Api.Accounts.Values);
				Assert.Equal(guest.Username, ServerConnection.EmailOrUsername);
				Assert.Equal("stand-in", ServerConnection.ServerStatus.InstanceName);

				// Asked at the old address again, the game starts again on the new one, which knows the guest.
				RunUntil(() => Game.Instance.CurrentPlayArea != null && ServerConnection.ServerRequests.Count == 0);
				// Pointing back at the old address makes it redirect again; the client clears
				// PlayerInfo and passes through Start before Play.
				ServerConnection.ApiPath = Server.Url;
				ServerConnection.RefreshPlayerInfo();
				RunUntil(() => ServerConnection.ApiPath == other.Url);
				Assert.Null(ServerConnection.PlayerInfo);
				RunUntil(() => Loading.CurrentScene == "Start");
				RunUntil(() => Loading.CurrentScene == "Play" && ServerConnection.PlayerInfo != null);
				// Assert.Same shows the new server reused the existing guest rather than creating
				// another.
				Assert.Same(guest, Assert.Single(other.Api.Accounts.Values));
			}
		}

		[Fact]
		public void AClientOlderThanTheServerAsksForAnUpdate()
		{
			Server.Api.MinClientVersion = 2;
			Host.Program.Start(Server.Url);
			// Error Message may not exist yet, so it is checked for null before its text is read.
			RunUntil(() => Find<Text>("Error Message") != null && Find<Text>("Error Message").text == "A new version of the game is available. Please update it.");
			Assert.Equal("Update", Find<Button>("Retry Button").GetComponentInChildren<Text>().text);
			// The server registered no guest: its registration was answered with the update too.
			Assert.Empty(Server.Api.Accounts);
		}

		[Fact]
		public void WhenTheServerCantBeReachedTheStartSaysSoAndOffersToRetry()
		{
			// This address never resolves, so every request fails to connect.
			Host.Program.Start("http://welritra-server.invalid/");
			RunUntil(() => Find<RectTransform>("Error Panel") != null && Find<RectTransform>("Error Panel").gameObject.activeSelf);

			Assert.Equal(Localisation.GetLocalisedConnexionErrorMsg(), Find<Text>("Error Message").text);
			Assert.True(Find<Button>("Retry Button").gameObject.activeSelf);
			Assert.Equal("Retry", Find<Button>("Retry Button").GetComponentInChildren<Text>().text);
		}
	}
}
