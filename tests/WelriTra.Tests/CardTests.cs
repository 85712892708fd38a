/*
 * Drives the card screens of the main menu end to end against an in-process game server. Each test
 * gives the server account cards or currency, starts the game into the Main scene, clicks UI
 * elements by name, and runs frames until the client's ServerConnection state and the server
 * account agree. A change made directly to _account reaches the client only through Refresh or a
 * request the UI sends, so tests that edit the account refresh before checking the client.
 * CollectionPanels and OpenEvolution read the collection grid and open the evolution page for
 * several tests.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelriTra.Data;
using Xunit;

namespace WelriTra.Tests
{
	public class CardTests : GameTest
	{
		/// <summary>
		/// The server-side account of the started player. Tests edit it directly to act as changes
		/// made elsewhere, and read it to check what the server recorded.
		/// </summary>
		GameServer.Api.Account _account;

		/// <summary>A returning player in the main menu who owns, besides the team, the given card levels.</summary>
		void OpenMainWith(params int[] levelUnids)
		{
			// Past the tutorial, which would grey out the buttons it has not taught yet.
			_account = NewPlayer(1, 2, 3, 4, 5);
			// Each unid adds one card outside NewPlayer's team of four, so OpenMainWith(1021,
			// 1051) leaves exactly two cards in the collection.
			foreach (var unid in levelUnids)
				Server.Api.GiveCard(_account, unid);
			StartGame("Main");
			// Two more frames after Main is shown, before the test touches its pages.
			Run(2);
		}

		/// <summary>
		/// Asks the client to fetch the player info again, then runs frames until no server request
		/// is pending. This makes edits to _account visible in ServerConnection.PlayerInfo.
		/// </summary>
		void Refresh()
		{
			ServerConnection.RefreshPlayerInfo();
			RunUntil(() => ServerConnection.ServerRequests.Count == 0);
		}

		[Fact]
		public void SummonsSpendGoldOrGemsAndRevealTheNewCard()
		{
			OpenMainWith();
			MainScreen.Instance.ShowPageByName("Shop Page");
			// The count before summoning; each summon must add exactly one card.
			int cards = ServerConnection.PlayerCollection.Cards.Count;

			Click(Find<Button>("Gold Summon Button"));
			// Waits on the client collection, which grows only once the summon answer is handled.
			// The gold is then checked on both the server account and the client's copy.
			RunUntil(() => ServerConnection.PlayerCollection.Cards.Count == cards + 1);
			Assert.Equal(900, _account.Gold);
			Assert.Equal(900, ServerConnection.PlayerInfo.Gold);
			// The summoned card is expected last in both the client's Cards and the server's
			// Collection, with the same LevelUnid.
			var summoned = ServerConnection.PlayerCollection.Cards.Last();
			Assert.Equal(_account.Collection.Last().LevelUnid, summoned.LevelUnid);
			// The popup reveals the card: a copy of the card template flies to the template's place.
			RunUntil(() => Object.FindObjectsOfType<CardInfoPanel>().Any(p => p.name == "Card(Clone)" && p.CardLevel == summoned.CardLevel
			                                                                    && ((RectTransform)p.transform).anchoredPosition == Vector2.zero));
			// Closes the reveal popup before the next summon.
			Click(Find<Button>("Close Button"));

			Click(Find<Button>("Gem Summon Button"));
			RunUntil(() => ServerConnection.PlayerCollection.Cards.Count == cards + 2);
			Assert.Equal(40, _account.Gems);
			Assert.Equal(40, ServerConnection.PlayerInfo.Gems);
			// The gem summon must leave the gold at the 900 that the gold summon left.
			Assert.Equal(900, _account.Gold);
		}

		[Fact]
		public void WithTooLittleGoldTheSummonIsRefused()
		{
			OpenMainWith();
			// The gold is set on the server only. Refresh then copies the 50 to the client, so the
			// shop can disable the button.
			_account.Gold = 50;
			Refresh();
			MainScreen.Instance.ShowPageByName("Shop Page");
			Run(1);

			Assert.False(Find<Button>("Gold Summon Button").interactable);
			Assert.True(Find<RectTransform>("Gold Summon Disabled").gameObject.activeSelf);
			// Calls the summon directly, bypassing the disabled button. Ten frames later there are
			// still only the four team cards, the gold is still 50 and no popup is open: the
			// client refuses without changing anything.
			Object.FindObjectOfType<SummonScreen>().GoldSummon();
			Run(10);
			Assert.Equal(4, _account.Collection.Count);
			Assert.Equal(50, ServerConnection.PlayerInfo.Gold);
			Assert.False(PopupDisplayer.Instance.IsDisplayingPopup);

			// Logged out, a summon waits for a login, and is refused once the wait ends.
			ServerConnection.LogoutAndStartNewLazy();
			string error = null;
			// The callback receives the card and an error message; only the message is kept. The
			// wait below allows the login up to 60 seconds to end.
			ServerConnection.SummonCard((card, message) => error = message);
			RunUntil(() => error != null, 60);
			Assert.Equal("Not logged in", error);
			Assert.Equal(4, _account.Collection.Count);
		}

		/// <summary>
		/// Collection cells that hold a card, sorted by x and then by descending y: column by
		/// column, each column from top to bottom. Empty cells are skipped because their
		/// PlayerCardLevel is null.
		/// </summary>
		CardSmallPanel[] CollectionPanels()
		{
			return Object.FindObjectsOfType<CardSmallPanel>().Where(p => p.name.StartsWith("Collection Card") && p.PlayerCardLevel != null)
			                                                   .OrderBy(p => p.transform.localPosition.x).ThenByDescending(p => p.transform.localPosition.y).ToArray();
		}

		[Fact]
		public void TheTeamPageSwapsACardIntoTheTeamAndWritesTheDeck()
		{
			// Two extra cards, so the collection shows exactly two panels next to the four-card
			// team.
			OpenMainWith(1021, 1051);
			MainScreen.Instance.ShowPageByName("Team Page");
			RunUntil(() => CollectionPanels().Length == 2);
			Run(2);

			var card = CollectionPanels().First(p => p.PlayerCardLevel.LevelUnid == 1051);
			var chosen = card.PlayerCardLevel;
			// Selecting the collection card and then the team slot swaps them. Slot 1 held the
			// 1041 card from NewPlayer's deck, which is why that card must then appear in the
			// collection.
			Click(card.GetComponent<Toggle>());
			Click(Find<CardSmallPanel>("Team Card 1").GetComponent<Toggle>());

			// The server's deck at index 1 must hold the chosen instance, and the client's
			// TeamCards[1] must be the same object.
			RunUntil(() => _account.Deck[1] == chosen.InstanceId);
			Assert.Equal(chosen, ServerConnection.PlayerCollection.TeamCards[1]);
			// The team slot shows the card, and the card it replaced goes to the collection.
			RunUntil(() => Find<CardSmallPanel>("Team Card 1").PlayerCardLevel == chosen);
			Assert.Contains(CollectionPanels(), p => p.PlayerCardLevel.LevelUnid == 1041);

			// Tapped twice, a card opens: it grows as it fades out, then its evolution page shows.
			var opened = CollectionPanels().First();
			// Two clicks on the same toggle open the card. Two frames later its graphic must be
			// mid-grow, scaled between 1.01 and 1.5; it is back to scale one once the evolution
			// page is current.
			Click(opened.GetComponent<Toggle>());
			Click(opened.GetComponent<Toggle>());
			Run(2);
			Assert.InRange(opened._cardGraphicTransform.localScale.x, 1.01f, 1.5f);
			RunUntil(() => MainScreen.Instance.CurrentPage.name == "Evolution Page" && opened._cardGraphicTransform.localScale == Vector3.one);
		}

		[Fact]
		public void TheTeamPageKeepsItsOrderAndViewAndPagesThroughTheCollection()
		{
			// Fourteen copies of one card, more than one page of twelve cells holds.
			OpenMainWith(Enumerable.Repeat(1011, 14).ToArray());
			// A simple view saved by an earlier version.
			PlayerPrefs.SetInt("TeamAdvancedViewOn", 0);
			MainScreen.Instance.ShowPageByName("Team Page");
			RunUntil(() => CollectionPanels().Length > 0);
			Run(2);

			// From the default, one press of Order Button saves order 1, which is labelled Element
			// after a frame.
			Click(Find<Button>("Order Button"));
			Assert.Equal(1, PlayerPrefs.GetInt("TeamCardOrder"));
			Run(1);
			Assert.Equal("Element", Find<Button>("Order Button").GetComponentInChildren<Text>().text);
			// Each press of View Mode Button flips the saved flag: 0 becomes 1, then 0 again.
			Click(Find<Button>("View Mode Button"));
			Assert.Equal(1, PlayerPrefs.GetInt("TeamAdvancedViewOn"));
			Click(Find<Button>("View Mode Button"));
			Assert.Equal(0, PlayerPrefs.GetInt("TeamAdvancedViewOn"));

			// 14 cards make two pages of 4 x 3; the second page box shows the last two.
			var grid = Object.FindObjectOfType<ScrollGridContent>();
			Assert.Equal(2, grid.NumPages);
			var boxes = Find<RectTransform>("Boxes").GetComponentsInChildren<Toggle>();
			// Ticking the second box scrolls the grid one page left. A page is 800 units wide, so
			// the grid ends at -800.
			Click(boxes[1]);
			Run(1);
			Assert.Equal(-800f, grid.transform.localPosition.x);
			// A card is on the visible page when its x plus the grid offset is at least 0. Only
			// the two cards of page two meet this, since page-one cards at x 0 to 800 fall below
			// 0.
			Assert.Equal(2, CollectionPanels().Count(p => p.transform.localPosition.x + grid.transform.localPosition.x >= 0f));
			// The spare column of cells waits before the last page, not past its end, and the last box is ticked.
			Assert.All(Object.FindObjectsOfType<CardSmallPanel>().Where(p => p.name.StartsWith("Collection Card")), p => Assert.InRange(p.transform.localPosition.x, 0f, 1600f));
			Assert.True(boxes[1].isOn);

			// Dragging back to the first page brings its cards back into the cells.
			var drag = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { delta = new Vector2(800f, 0f) };
			Find<ScrollRect>("Collection").OnDrag(drag);
			Run(1);
			// With the grid back, the twelve cards of page one must lie within the first 800
			// units.
			Assert.Equal(12, CollectionPanels().Count(p => p.transform.localPosition.x + grid.transform.localPosition.x < 800f));
		}

		[Fact]
		public void CrystallizingTheCommonsOfLevelOneEarnsCrystals()
		{
			// Three level-one common copies plus the 1042 card. With the team of four, the
			// collection holds eight cards.
			OpenMainWith(1011, 1011, 1011, 1042);
			MainScreen.Instance.ShowPageByName("Team Page");
			RunUntil(() => CollectionPanels().Length == 4);
			Run(2);
			int crystals = _account.Crystals;

			Click(Find<Button>("Crystallize Button"));
			Assert.True(Find<RectTransform>("Crystallize Panel").gameObject.activeSelf);
			// Select Commons picks the three 1011 copies outside the team, and the panel shows
			// their value, 3.
			Click(Find<Button>("Select Commons Button"));
			Assert.Equal("3", Find<Text>("Crystallize Value").text);
			Click(Find<Button>("Confirm Crystallize Button"));

			// Eight cards minus the three crystallized leaves five. The single card outside the
			// team is the 1042 card, and each crystallized copy earned one crystal.
			RunUntil(() => ServerConnection.PlayerCollection.Cards.Count == 5);
			Assert.Equal(crystals + 3, _account.Crystals);
			Assert.Equal(crystals + 3, ServerConnection.PlayerInfo.Crystals);
			Assert.Single(ServerConnection.PlayerCollection.CardsNotInTeam);
			Assert.Contains("3 crystals", PopupDisplayer.Instance.CurrentPopup.GetComponentInChildren<Text>().text);
		}

		/// <summary>
		/// Sets the card before showing the page, so the page opens on it; one frame lets the page
		/// show.
		/// </summary>
		void OpenEvolution(PlayerCardLevel card)
		{
			Object.FindObjectOfType<EvolutionScreen>().SetCard(card);
			MainScreen.Instance.ShowPageByName("Evolution Page");
			Run(1);
		}

		[Fact]
		public void EvolutionLevelsUpOnlyWithEnoughCrystals()
		{
			OpenMainWith();
			// Team slot 0 holds the 1011 card from NewPlayer's deck, and the upgrade must turn it
			// into 1012.
			var card = ServerConnection.PlayerCollection.TeamCards[0];
			OpenEvolution(card);
			// No fusion for this card: the fuse panel hides with the picture of the card it burns.
			Assert.False(Find<Image>("Evolve Card").gameObject.activeInHierarchy);

			Click(Find<Button>("Upgrade Button"));
			RunUntil(() => ServerConnection.PlayerCollection.TeamCards[0].LevelUnid == 1012);
			// 90 crystals remain on both the server and the client after the upgrade.
			Assert.Equal(90, _account.Crystals);
			Assert.Equal(90, ServerConnection.PlayerInfo.Crystals);

			// Five crystals are too few for the next level. After Refresh, UpdateScreen redraws
			// the page from the new balance: the button is disabled and the warning is shown.
			_account.Crystals = 5;
			Refresh();
			Object.FindObjectOfType<EvolutionScreen>().UpdateScreen();
			Assert.False(Find<Button>("Upgrade Button").interactable);
			Assert.True(Find<RectTransform>("Not Enough Crystals").gameObject.activeSelf);
		}

		[Fact]
		public void FusingTwoMaxLevelCardsGivesTheEvolutionInTheBurntCardsTeamSlot()
		{
			// Two copies of the same max-level card, outside the team.
			OpenMainWith(1013, 1013);
			var team = ServerConnection.PlayerCollection.TeamCards.ToArray();
			var first = ServerConnection.PlayerCollection.CardsNotInTeam.First();
			// Moves one copy into the team and writes the deck, then waits until the server's deck
			// holds it at index 1. The fused result must later land in that same position.
			ServerConnection.PlayerCollection.SetCardInTeam(first, 2);
			ServerConnection.WritePlayerDeck(ServerConnection.PlayerCollection.TeamCards.ToArray());
			RunUntil(() => _account.Deck[1] == first.InstanceId);

			OpenEvolution(first);
			Assert.True(Find<Button>("Fuse Button").interactable);
			// Waits until the fuse panel shows the picture of the card it burns.
			RunUntil(() => Find<Image>("Evolve Card").sprite != null && Find<Image>("Evolve Card").gameObject.activeInHierarchy);
			// The other copy, crystallized meanwhile on another device: the fusion is refused, and
			// the card stays chosen for another try.
			var other = _account.Collection.Single(c => c.LevelUnid == 1013 && c.Id != first.InstanceId);
			// Removed from the server account only; the client still sees two copies.
			_account.Collection.Remove(other);
			Click(Find<Button>("Fuse Button"));
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup is PopupInfo info && info.Message == "Error while fusing card: A second copy of the card is needed");
			Assert.Same(first, Object.FindObjectOfType<EvolutionScreen>().SelectedPlayerCardLevel);
			Assert.True(Find<Button>("Fuse Button").interactable);
			// Closes the error popup; the copy is then restored and the fusion retried.
			Click(PopupDisplayer.Instance.CurrentPopup.GetComponentInChildren<Button>());
			_account.Collection.Add(other);
			Click(Find<Button>("Fuse Button"));
			// The fused card replaces the burnt one in team position 1 on both client and server,
			// and no 1013 copy is left.
			RunUntil(() => ServerConnection.PlayerCollection.TeamCards[1] != null && ServerConnection.PlayerCollection.TeamCards[1].LevelUnid == 1021);
			Assert.Equal(ServerConnection.PlayerCollection.TeamCards[1].InstanceId, _account.Deck[1]);
			Assert.DoesNotContain(ServerConnection.PlayerCollection.Cards, c => c.LevelUnid == 1013);
		}

		[Fact]
		public void AMaxLevelCardThatCantEvolveGoesOnTheBlockchainOnceAWalletIsLinked()
		{
			// One max-level card with no evolution, outside the team.
			OpenMainWith(1133);
			// Wallet link and 200 crystals are set on the server and pulled to the client by
			// Refresh. The blockchainize leaves 100, so it costs 100 crystals here.
			_account.WalletLinked = true;
			_account.Crystals = 200;
			Refresh();
			var card = ServerConnection.PlayerCollection.CardsNotInTeam.Single();

			OpenEvolution(card);
			Click(Find<Button>("Blockchainize Button"));
			// IsBlockchainOwned is read on the client's card object; the server's copy must be
			// marked as well.
			RunUntil(() => card.IsBlockchainOwned);
			Assert.True(_account.Collection.Single(c => c.Id == card.InstanceId).Blockchain);
			Assert.Equal(100, _account.Crystals);
			Assert.Equal("Your card is on the blockchain!", ((PopupInfo)PopupDisplayer.Instance.CurrentPopup).Message);
			RunUntil(() => ServerConnection.PlayerInfo.Crystals == 100);
			// The cards put on the blockchain are counted again each week.
			RunUntil(() => Find<Text>("Blockchainized Time Left").text == "7 days left");
		}

		[Fact]
		public void CardImagesComeFromMemoryThenTheDiskCacheThenTheServer()
		{
			OpenMainWith();
			// Game cards by unid, for the fetches below.
			var cards = ServerConnection.GameCards.ToDictionary(c => c.Unid);
			string cache = Path.Combine(DataPath, "WelritraCardImages");
			Directory.CreateDirectory(cache);
			// A 12 by 34 PNG is written under the file name the fetcher looks for. The fetch below
			// answers synchronously from it, since its height is checked without running a frame.
			File.WriteAllBytes(Path.Combine(cache, "5102_small.jpg"), new Texture2D(12, 34).EncodeToPNG());

			Texture2D fromDisk = null, downloaded = null, again = null;
			CardImageFetcher.FetchCardImage(cards[102], CardImageSize.Small, t => fromDisk = t);
			Assert.Equal(34, fromDisk.height);

			// Neither in memory nor on disk, so the image is downloaded, which needs frames, and
			// is then written to the disk cache.
			CardImageFetcher.FetchCardImage(cards[103], CardImageSize.Big, t => downloaded = t);
			RunUntil(() => downloaded != null);
			Assert.Equal(360, downloaded.height);
			Assert.True(File.Exists(Path.Combine(cache, "5103_bigframeless.jpg")));
			// The second fetch answers at once with the same Texture2D object, from memory.
			CardImageFetcher.FetchCardImage(cards[103], CardImageSize.Big, t => again = t);
			Assert.Same(downloaded, again);

			// Clearing deletes the cached files from the folder.
			CardImageFetcher.ClearImagesCache();
			Assert.Empty(Directory.GetFiles(cache));
		}

		[Fact]
		public void CardPanelsShowTheStatsRarityAndLevel()
		{
			OpenMainWith();
			// A temporary card outside the collection, shown in a team panel and in the evolution
			// screen's info panel.
			var card = PlayerCardLevel.CreateTemporary(1043, false);
			var small = Find<CardSmallPanel>("Team Card 0");

			small.Show(card, false);
			Assert.Equal(card.CardLevel.Attack.ToString(), small.GetComponentsInChildren<Text>().First(t => t.name == "Attack").text);
			var rare = small.GetComponentsInChildren<RectTransform>(true).First(t => t.name == "rare");
			Assert.True(rare.gameObject.activeSelf);
			// For this card the rare marker is active, with exactly three of its direct children
			// active.
			Assert.Equal(3, rare.Cast<Transform>().Count(s => s.gameObject.activeSelf));

			var panel = Object.FindObjectOfType<EvolutionScreen>().GetComponentInChildren<CardInfoPanel>();
			panel.UpdateForCard(card);
			// The info panel's texts are searched including inactive ones; the name is read in
			// English, the language GameTest sets for each test.
			Assert.Equal("Fire Imp", panel.GetComponentsInChildren<Text>(true).First(t => t.name == "cardName").text);
			Assert.Equal(card.CardLevel.Health.ToString(), panel.GetComponentsInChildren<Text>(true).First(t => t.name == "health").text);
		}
	}
}
