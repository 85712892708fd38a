using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace WelriTra.Tests
{
	/// <summary>
	/// Battles in the Play scene against the game server stand-in. There is no physics engine: a
	/// test plays its part, sending the collision and trigger messages and stopping the balls.
	/// </summary>
	public class PlayTests : GameTest
	{
		/// <summary>The returning player of StartAsPlayer, back from the main menu into the level.</summary>
		GameServer.Api.Account PlayFromMain(int levelId, params int[] completedLevels)
		{
			var account = StartAsPlayer(completedLevels);
			Game.PlayLevel(MapUtility.GetLevelFromId(levelId));
			RunUntil(() => Loading.CurrentScene == "Play" && Game.Instance != null && Game.Instance.CurrentPhase == Game.Phase.Canon);
			return account;
		}

		/// <summary>Aims at a point of the play area and shoots, as the player's finger does.</summary>
		static Projectile Shoot(Vector2 worldTarget)
		{
			var game = Game.Instance;
			RunUntil(() => game.CurrentPhase == Game.Phase.Canon && game.IsPlaying);
			Engine.SetPointer(Camera.main.WorldToScreenPoint(worldTarget));
			Run(2);
			Engine.SetPointer(null);
			Run(1);
			return game.ActiveProjectiles.Single(p => !p.IsEnemy);
		}

		/// <summary>The ball touches the enemies, as the physics engine tells both sides.</summary>
		static void Hit(Projectile ball, params Enemy[] enemies)
		{
			Run(1);
			var ballCollider = ball.GetComponent<Collider2D>();
			foreach (var enemy in enemies)
			{
				var enemyCollider = enemy.GetComponent<Collider2D>();
				ball.SendMessage("OnCollisionEnter2D", new Collision2D(enemyCollider, ballCollider, Vector2.up));
				enemy.SendMessage("OnCollisionEnter2D", new Collision2D(ballCollider, enemyCollider, Vector2.down));
			}
			Run(1);
		}

		/// <summary>
		/// One turn: a shot that hits the enemies and rolls to a stop, then the enemies' balls, which
		/// reach the team's hit zone.
		/// </summary>
		static void PlayTurn(params Enemy[] targets)
		{
			Roll(Shoot(Vector2.up * 100f), targets);
		}

		/// <summary>The turn of a ball shot: it hits the enemies and rolls to a stop, then the enemies' balls come.</summary>
		static void Roll(Projectile ball, params Enemy[] targets)
		{
			Hit(ball, targets);
			// It rolls for a while, then stops.
			Run(40);
			ball.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			EnemiesShoot();
		}

		/// <summary>The enemies' balls, which reach the team's hit zone, until the next turn.</summary>
		static void EnemiesShoot()
		{
			var game = Game.Instance;
			var hitZone = Object.FindObjectsOfType<Collider2D>().Single(c => c.name == "Hit Zone");
			RunUntil(() =>
			{
				foreach (var enemyBall in Object.FindObjectsOfType<Projectile>().Where(p => p.IsEnemy && !p.IsDead))
					enemyBall.SendMessage("OnTriggerEnter2D", hitZone);
				return game == null || game.CurrentPhase == Game.Phase.Canon || !game.IsPlaying;
			});
		}

		[Fact]
		public void ALevelIsWonWaveByWaveAndTheWinIsSentThenTheLastOfACampaignAsksToRate()
		{
			// The first campaign's last level.
			var started = new List<int>();
			GameEvents.LevelStarted += id => started.Add(id);
			var account = PlayFromMain(2, 1, 2, 3, 4, 5);
			var game = Game.Instance;
			// The boost display, hidden meanwhile, is not refreshed by the next wave.
			var boost = Find<BoostDisplay>("Boost");
			boost.gameObject.SetActive(false);
			boost.GetComponentInChildren<Text>(true).text = "hidden";
			int gold = ServerConnection.PlayerInfo.Gold;
			int wavesWon = 0;
			game.WaveWon.AddListener(() => wavesWon++);
			Assert.Equal(19, game.LivingEnemies.Single().Health);
			// A moving obstacle of the first wave goes with its play area, and the next wave doesn't move it.
			var errors = new List<string>();
			Application.LogCallback log = (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };
			var mover = new GameObject("Moving Widget");
			mover.transform.SetParent(game.CurrentPlayArea.WidgetsRoot, false);
			mover.AddComponent<WidgetMovement>()._wayPoints = new[] { new Vector2(0f, 10f) };
			// The second wave has a background of its own (a picture of 256 by 360).
			var dusk = System.IO.Path.Combine(Application.streamingAssetsPath, "Backgrounds", "Test Dusk.jpg");
			System.IO.File.Copy(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Data", "card.png"), dusk, true);
			game.Level.Waves[1].SetBackground("Test Dusk");
			Application.logMessageReceived += log;
			try
			{
				while (true)
				{
					RunUntil(() => game.CurrentPhase == Game.Phase.Canon || Game.LastLevelWasWon);
					if (Game.LastLevelWasWon)
						break;
					var enemy = game.LivingEnemies.First();
					int health = enemy.Health;
					var attacker = Game.Player.Deck.ActiveCharacter;
					PlayTurn(game.LivingEnemies);
					if (!enemy.IsDead)
						Assert.Equal(health - attacker.Attack, enemy.Health);
				}
			}
			finally
			{
				Application.logMessageReceived -= log;
				System.IO.File.Delete(dusk);
			}
			Assert.Equal(256, game.CurrentPlayArea.transform.Find("Background").GetComponent<SpriteRenderer>().sprite.texture.width);
			Assert.True(mover == null);
			Assert.Empty(errors);
			RunUntil(() => Find<Text>("Title").text == "Victory!");

			Assert.Equal(2, wavesWon);
			Assert.Equal(new[] { 2 }, started);
			Assert.Equal("hidden", boost.GetComponentInChildren<Text>(true).text);
			Assert.True(Game.LastLevelWasWon);
			Assert.Contains(2, account.CompletedLevels);
			// The waves' gold and the level's.
			Assert.Equal(gold + 5 * 2 + 25, ServerConnection.PlayerInfo.Gold);
			Assert.Equal(gold + 5 * 2 + 25, account.Gold);
			Assert.Equal(2, GameRecorder.LastReplay.levelId);

			// Back in the menu, the player is asked to rate the game; "later" asks again next time.
			PlayerPrefs.SetInt("notif_permission_requested", 1);
			Click(Find<Button>("Continue Button"));
			RunUntil(() => Loading.CurrentScene == "Main" && PopupDisplayer.Instance != null && PopupDisplayer.Instance.CurrentPopup != null);
			var rateMe = PopupDisplayer.Instance.CurrentPopup;
			Assert.Equal("Rate Me Popup", rateMe.name);
			Click(rateMe.transform.Find("cancelButton"));
			Assert.False(PaperPlaneTools.RateBox.Instance.Statistics.DialogIsRated);
			RunUntil(() => !rateMe.gameObject.activeSelf);
			Open("Main");
			RunUntil(() => PopupDisplayer.Instance != null && PopupDisplayer.Instance.CurrentPopup != null && PopupDisplayer.Instance.CurrentPopup != rateMe);
			rateMe = PopupDisplayer.Instance.CurrentPopup;
			Assert.Equal("Rate Me Popup", rateMe.name);
			// Its buttons listen from the frame after it shows.
			Run(1);
			Click(rateMe.transform.Find("okButton"));
			Assert.True(PaperPlaneTools.RateBox.Instance.Statistics.DialogIsRated);
			RunUntil(() => !rateMe.gameObject.activeSelf);
		}
	
		[Fact]
		public void ALevelIsLostWhenTheTeamDiesOrThePlayerRetreats()
		{
			var account = PlayFromMain(2, 1, 3, 4, 5, 6);
			foreach (var character in Game.LivingCharacters)
				character.TakeDamage(character.Health);
			RunUntil(() => Find<Text>("Title").text == "Game over");
			Assert.False(Game.LastLevelWasWon);
			Assert.Empty(account.Battles);
			Assert.DoesNotContain(2, account.CompletedLevels);

			Game.PlayLevel(MapUtility.GetLevelFromId(2));
			RunUntil(() => Loading.CurrentScene == "Play" && Game.Instance != null && Game.Instance.IsPlaying);
			Assert.Single(account.Battles);
			Click(Find<Button>("Settings Button"));
			Run(1);
			Click(Find<Button>("retreat Button"));
			RunUntil(() => Loading.CurrentScene == "Main" && account.Battles.Count == 0 && !UnityEngine.SceneManagement.SceneManager.GetSceneByName("Loading").isLoaded);
			Assert.DoesNotContain(2, account.CompletedLevels);

			// A level that the map has not opened yet is refused, and the game goes back to the menu.
			Game.PlayLevel(MapUtility.GetLevelFromId(8));
			RunUntil(() => Loading.CurrentScene == "Play");
			RunUntil(() => Loading.CurrentScene == "Main" && !UnityEngine.SceneManagement.SceneManager.GetSceneByName("Loading").isLoaded);
			Assert.Empty(account.Battles);

			// So is a level whose waves can't be had, the server being out of reach.
			ServerConnection.ApiPath = ClosedServer();
			Game.PlayLevel(MapUtility.GetLevelFromId(7));
			Run(2);
			RunUntil(() => Loading.CurrentScene == "Main" && !UnityEngine.SceneManagement.SceneManager.GetSceneByName("Loading").isLoaded);
		}

		[Fact]
		public void ABoostIsNamedAfterTheStepItReaches()
		{
			// The data set has no boost texts: the key asked for is in the log.
			var keys = new List<string>();
			Application.LogCallback log = (message, stack, type) => { int at = message.IndexOf("'gamevoc_boost_"); if (at >= 0) keys.Add(message.Substring(at + 15, 2)); };
			Application.logMessageReceived += log;
			try
			{
				foreach (var boost in new[] { 0.5f, 1.2f, 2.4f, 3.6f, 5f })
					PvpUtil.GetBoostString(boost);
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
			Assert.Equal(new[] { "08", "12", "24", "36", "36" }, keys);
		}

		[Fact]
		public void ABallThatLeavesTheScreenIsGoneFromTheNextTurns()
		{
			PlayFromMain(2, 1, 3, 4, 5, 6);
			var errors = new List<string>();
			Application.LogCallback log = (message, stack, type) => { if (type == LogType.Error && !message.StartsWith("Destroying out of screen projectile")) errors.Add(message); };
			Application.logMessageReceived += log;
			try
			{
				var ball = Shoot(Vector2.up * 100f);
				ball.transform.position = new Vector3(0f, 100000f, 0f);
				RunUntil(() => ball == null);
				EnemiesShoot();
				// The shots of the next turns miss, and the enemy's balls don't kill the team.
				for (int turn = 0; turn < 4; turn++)
					Roll(Shoot(Vector2.up * 100f));
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
			Assert.Empty(errors);
		}
	
		[Fact]
		public void TheMapHasAPinPerReachedCampaignAndItsPanelPlaysTheNextLevel()
		{
			var account = StartAsPlayer(1, 2);
			var factory = Object.FindObjectOfType<MapFactory>();
			RunUntil(() => factory.MapPoints.Length > 0);
			// The map is built again when the login's map answer comes after the scene.
			Run(30);
			// The second campaign needs two stars: its pin is the last, behind a roadblock.
			var pins = factory.MapPoints;
			Assert.Equal(2, pins.Length);
			Assert.All(pins, p => Assert.Same(factory.transform, p.transform.parent?.parent));
			var stars = pins[0].transform.Find("Stars");
			Assert.True(stars.GetChild(0).gameObject.activeSelf);
			Assert.False(stars.GetChild(1).gameObject.activeSelf);
			Assert.True(pins[1].transform.Find("Chains").gameObject.activeSelf);
			Assert.Equal("1/2", pins[1].transform.Find("Roadblock Sign/Text").GetComponent<Text>().text);
			// The tutorial has not taught the team yet: its button is greyed out.
			Assert.False(Find<Toggle>("Team Button").interactable);
			var campaigns = ServerConnection.Map.Campaigns;
			Assert.Equal(1, MapUtility.GetCompletedStarsCount());
			Assert.Same(campaigns[1], MapUtility.FindLastUnlockedCampaign());
			Assert.Equal(3, MapUtility.FirstUncompletedLevelForCampaign(campaigns[0]).Id);
			Assert.False(MapUtility.IsRaidUnlocked());

			Click(pins[1].Button);
			RunUntil(() => Find<Text>("Message") != null && Find<Text>("Message").text == "You need 1 more stars.");

			Click(pins[0].Button);
			Run(2);
			Assert.Equal("Verdant Vale", Find<Text>("name").text);
			Assert.Equal("The Imp Nest", Find<Text>("storyTitle").text);
			Assert.Equal("3", Find<Text>("stamina").text);
			// A star of one level is a boss; the level's rule is shown.
			Assert.True(Find<Image>("Boss Sign").gameObject.activeSelf);
			Assert.True(Find<LevelRuleSlot>("Rule 0").gameObject.activeSelf);
			Assert.False(Find<LevelRuleSlot>("Rule 1").gameObject.activeSelf);
			// The card of the star still to complete shows a lock.
			RunUntil(() => Find<RectTransform>("Reward 1").Find("Lock").gameObject.activeSelf);
			Assert.False(Find<RectTransform>("Reward 0").Find("Lock").gameObject.activeSelf);

			Click(Find<Button>("Battle Button"));
			RunUntil(() => Loading.CurrentScene == "Play" && Game.Instance != null && Game.Instance.IsPlaying);
			Assert.Equal(3, Game.Instance.Level.Id);
			Assert.Equal(20 - 3, account.Stamina);
		}
	
		/// <summary>An obstacle of a level, placed in the play area as the level's widgets are.</summary>
		static Monument NewMonument(Monument.Action action, int value)
		{
			var go = new GameObject("Monument " + action);
			go.transform.SetParent(Game.Instance.CurrentPlayArea.WidgetsRoot, false);
			go.AddComponent<SpriteRenderer>();
			go.AddComponent<CircleCollider2D>().radius = 20f;
			var monument = go.AddComponent<Monument>();
			Host.Scenes.Set(monument, "_action", action);
			Host.Scenes.Set(monument, "_mainValue", value);
			return monument;
		}

		static void Touch(Component obstacle, Component body)
		{
			obstacle.SendMessage("OnCollisionEnter2D", new Collision2D(body.GetComponent<Collider2D>(), obstacle.GetComponent<Collider2D>(), Vector2.up));
		}

		[Fact]
		public void SpellOrbsAndObstaclesActWhenTheBallTouchesThem()
		{
			// The first card of the team, a Mud Golem of level 2, casts its shield spell as an orb.
			var account = StartAsPlayer(1, 2, 3, 4, 5);
			account.Deck[0] = Server.Api.GiveCard(account, 1012).Id;
			ServerConnection.RefreshPlayerCollection();
			RunUntil(() => ServerConnection.PlayerCollection.TeamCards[0].CardLevel.Unid == 1012);
			Game.PlayLevel(MapUtility.GetLevelFromId(1));
			RunUntil(() => Loading.CurrentScene == "Play" && Game.Instance != null && Game.Instance.CurrentPhase == Game.Phase.Canon);
			var game = Game.Instance;
			var golem = Game.Player.Deck.ActiveCharacter;
			RunUntil(() => golem.SpellsCasted);
			var orb = Object.FindObjectOfType<SpellOrb>();
			Assert.Equal(Data.Spell.SpellName.Shield, orb.Spell.Name);
			var ball = Shoot(Vector2.up * 100f);
			Run(1);
			ball.SendMessage("OnTriggerEnter2D", orb.GetComponent<Collider2D>());
			RunUntil(() => golem.Shield == 1);

			// A damaging obstacle hurts the ball's card by a fifth of its health, less the shield.
			Touch(NewMonument(Monument.Action.Damage, 0), ball);
			Assert.Equal(22 - (5 - 1), golem.Health);
			var enemy = game.LivingEnemies.Single();
			enemy.TakeDamage(10);
			Touch(NewMonument(Monument.Action.Heal, 4), enemy);
			Assert.Equal(19 - 10 + 4, enemy.Health);
			var breakable = NewMonument(Monument.Action.Breakable, 0);
			var body = ball.GetComponent<Rigidbody2D>();
			float speed = body.velocity.magnitude;
			Touch(breakable, ball);
			Assert.Equal(speed * 0.2f, body.velocity.magnitude, 1);
			RunUntil(() => breakable == null);

			// A totem raises the attack of the enemies around it while the battle goes on.
			var totem = new GameObject("Totem");
			totem.transform.SetParent(game.CurrentPlayArea.WidgetsRoot, false);
			totem.SetActive(false);
			var component = totem.AddComponent<Totem>();
			Host.Scenes.Set(component, "_action", Totem.Action.IncreaseEnemiesAttack);
			Host.Scenes.Set(component, "_mainValue", 2);
			Host.Scenes.Set(component, "_secondValue", 300);
			totem.SetActive(true);
			Run(2);
			Assert.Equal(3 + 2, enemy.Attack);

			// The ball falls into a hole, and the turn goes on to the enemies.
			Touch(NewMonument(Monument.Action.Hole, 0), ball);
			Run(1);
			Assert.True(ball == null);
			RunUntil(() => game.CurrentPhase == Game.Phase.Canon);
		}
	
		[Fact]
		public void SpellsHealTheHurtFirstWeakenTheEnemiesAndDrainNoMoreThanTheTargetHas()
		{
			PlayFromMain(1, 1, 2, 3, 4, 5);
			var team = Game.LivingCharacters;
			var characters = team.Cast<IEntityWithStats>().ToList();
			var enemy = Game.Instance.LivingEnemies.Single();
			var enemies = new List<IEntityWithStats> { enemy };

			// A heal fills its caster, and what is left goes to the other hurt cards.
			team[0].TakeDamage(2);
			team[1].TakeDamage(5);
			new Data.Spell(Data.Spell.SpellName.Heal, 6).CastSpell(team[0].transform, team[0], characters, enemies);
			RunUntil(() => team[0].Health == 19 && team[1].Health == 23 - 1);

			// An enemy's flame is a third as strong, rounded up, on the card nearest to it.
			new Data.Spell(Data.Spell.SpellName.Flame, 7).CastSpell(team[2].transform, enemy, enemies, characters);
			RunUntil(() => team[2].Health == 19 - 3);

			// A freeze puts off the enemy's attack, and slows the card until it shoots.
			int turns = enemy.TurnsBeforeAttack;
			new Data.Spell(Data.Spell.SpellName.Freeze, 2).CastSpell(team[0].transform, team[0], characters, enemies);
			RunUntil(() => enemy.TurnsBeforeAttack == turns + 2);
			new Data.Spell(Data.Spell.SpellName.Freeze, 1).CastSpell(team[1].transform, enemy, enemies, characters);
			RunUntil(() => team[1].SpeedModifier == -1);

			// A drain hurts by its whole strength but heals only the health the target had.
			enemy.TakeDamage(16);
			team[3].TakeDamage(6);
			new Data.Spell(Data.Spell.SpellName.Drain, 5).CastSpell(team[3].transform, team[3], characters, enemies);
			RunUntil(() => enemy.IsDead && team[3].Health == 13 + 3);
		}
	
		[Fact]
		public void TheTutorialsOfferPutsItsSpellCardInTheFirstSlotForTheThirdLevel()
		{
			// A new player has won the first two levels and left the second at once: the game
			// knows only the data set's team, not the star's card.
			var account = Server.Api.NewAccount("player", "password", true);
			account.CompletedLevels.AddRange(new[] { 1, 2 });
			account.ClaimedLevels["completeFirstTwoLevelsAchievement"] = 1;
			account.TutorialProgression = new System.Text.Json.Nodes.JsonObject { ["initilized"] = true, ["introComplete"] = true, ["viewCardComplete"] = true };
			ServerConnection.EmailOrUsername = "player";
			ServerConnection.Password = "password";
			StartGame("Main");
			var tutorial = Object.FindObjectOfType<Tutorial.TutorialPlayer>();
			void TapStep(Tutorial.TutorialSequence sequence)
			{
				RunUntil(() => Tutorial.TutorialManager.CurrentSequence == sequence && tutorial.CurrentStep != null);
				Click(tutorial.transform.Find("Background"));
			}

			// The tutorial leads to the shop, where the player buys its offer, and back to the map.
			TapStep(Tutorial.TutorialSequence.MapOpenShop);
			Click(Find<Toggle>("Shop Button"));
			Click(Find<Button>("Cards Button"));
			TapStep(Tutorial.TutorialSequence.ShopBuyCard);
			Click(ShopPanel.tutorialOfferSlot.buyButton);
			RunUntil(() => account.Collection.Count == 3 && Find<RectTransform>("Summon Popup").gameObject.activeInHierarchy);
			Click(Find<RectTransform>("Summon Popup").Find("Close Button"));
			TapStep(Tutorial.TutorialSequence.ShopOpenMap);
			Click(Find<Toggle>("Map Button"));
			TapStep(Tutorial.TutorialSequence.MapGoToCamp1Lvl3);

			// The third level's panel: the offer's card, Frost Wisp and its spell, leads the team.
			var factory = Object.FindObjectOfType<MapFactory>();
			Click(factory.MapPoints[0].Button);
			RunUntil(() => Find<Text>("storyTitle") != null && Find<Text>("storyTitle").text == "The Imp Nest");
			Run(30);
			var first = ServerConnection.PlayerCollection.TeamCards[0];
			Assert.Equal(1071, first.LevelUnid);
			RunUntil(() => account.Deck[0] == first.InstanceId);
			Assert.Equal(Data.Spell.SpellName.Freeze, first.CardLevel.Spell.Name);
		}

		[Fact]
		public void TheTutorialTakesANewPlayerThroughTheFirstLevelAndSavesItsProgression()
		{
			StartGame("Play");
			var account = Server.Api.Accounts.Values.Single();
			Assert.True(Tutorial.TutorialManager.IsTutorialActive);
			Assert.False(Tutorial.TutorialManager.AllowCampaignPanelAutoOpen);
			var game = Game.Instance;
			var tutorial = Object.FindObjectOfType<Tutorial.TutorialPlayer>();
			var sequences = new List<Tutorial.TutorialSequence>();
			while (true)
			{
				RunUntil(() => game.CurrentPhase == Game.Phase.Canon || Game.LastLevelWasWon);
				if (Game.LastLevelWasWon)
					break;
				// The player taps the step that each wave's sequence shows.
				if (tutorial.CurrentStep != null)
				{
					sequences.Add(Tutorial.TutorialManager.CurrentSequence);
					Assert.Equal("Tap to continue.", tutorial.transform.Find("Square Speech Bubble/Text").GetComponent<Text>().text);
					Click(tutorial.transform.Find("Background"));
					Assert.Null(tutorial.CurrentStep);
				}
				PlayTurn(game.LivingEnemies);
			}

			Assert.Equal(new[] { Tutorial.TutorialSequence.Camp1Lvl1W1Intro, Tutorial.TutorialSequence.Camp1Lvl1W2Both, Tutorial.TutorialSequence.Camp1Lvl1W3Timer }, sequences);
			Assert.True(Tutorial.TutorialManager.CurrentProgression.IntroComplete);
			RunUntil(() => account.TutorialProgression != null && (bool)account.TutorialProgression["introComplete"]);
			Assert.False((bool)account.TutorialProgression["viewCardComplete"]);
		}

		/// <summary>A step added after the sequence's own, that darkens the screen and asks for a tap.</summary>
		static Tutorial.TutorialStep AddStep(Tutorial.TutorialSequence sequence)
		{
			var step = new GameObject("Next Step").AddComponent<Tutorial.TutorialStep>();
			step.transform.SetParent(Tutorial.TutorialManager.Instance.transform.Find(sequence.ToString()), false);
			Host.Scenes.Set(step, "_textKey", "tutorial_tap_to_continue");
			Host.Scenes.Set(step, "_showBackground", true);
			Host.Scenes.Set(step, "_interactable", true);
			return step;
		}

		[Fact]
		public void ATutorialStepPressedOrTappedAwayLeavesTheNextStepAsItShows()
		{
			StartGame("Play");
			// No quest popup is open: no quest claim button for a step to show.
			Assert.Null(Tutorial.TutorialSceneReferences.GetButton(Tutorial.ButtonName.CollectQuest));
			// The second wave's step goes as soon as it is pressed; the third wave's comes back a
			// little after a release, unless a tap has moved on. Each is followed by a step with a
			// background and a character.
			var pressed = Tutorial.TutorialManager.Instance.transform.Find("Camp1Lvl1W2Both").GetChild(0).GetComponent<Tutorial.TutorialStep>();
			pressed.HideOnPointerDown = true;
			var afterPress = AddStep(Tutorial.TutorialSequence.Camp1Lvl1W2Both);
			var released = Tutorial.TutorialManager.Instance.transform.Find("Camp1Lvl1W3Timer").GetChild(0).GetComponent<Tutorial.TutorialStep>();
			released.ShowBackOnPointerUp = true;
			Host.Scenes.Set(released, "_delay", 0.5f);
			var afterRelease = AddStep(Tutorial.TutorialSequence.Camp1Lvl1W3Timer);
			Host.Scenes.Set(afterRelease, "_character", Tutorial.TutorialCharacter.ObeySmile);
			var game = Game.Instance;
			var tutorial = Object.FindObjectOfType<Tutorial.TutorialPlayer>();
			var background = tutorial.transform.Find("Background");
			var group = background.GetComponent<CanvasGroup>();
			void PlayUntil(Tutorial.TutorialStep step)
			{
				while (true)
				{
					RunUntil(() => game.CurrentPhase == Game.Phase.Canon);
					if (tutorial.CurrentStep == step)
						return;
					if (tutorial.CurrentStep != null)
						Click(background);
					PlayTurn(game.LivingEnemies);
				}
			}
			void Send<T>(UnityEngine.EventSystems.ExecuteEvents.EventFunction<T> handler) where T : UnityEngine.EventSystems.IEventSystemHandler
			{
				UnityEngine.EventSystems.ExecuteEvents.Execute(background.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), handler);
			}

			PlayUntil(pressed);
			RunUntil(() => group.alpha == 1f);
			Send(UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
			Assert.Same(afterPress, tutorial.CurrentStep);
			Run(30);
			Assert.Equal(1f, group.alpha);

			PlayUntil(released);
			Send(UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
			Send(UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
			Send(UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
			Assert.Same(afterRelease, tutorial.CurrentStep);
			Assert.True(tutorial.transform.Find("Characters").gameObject.activeSelf);
			Run(60);
			Assert.True(tutorial.transform.Find("Characters").gameObject.activeSelf);
		}
	
		/// <summary>The team falls, the game over panel is shown and the player goes back to the menu.</summary>
		void LoseAndGoBack()
		{
			foreach (var character in Game.LivingCharacters)
				character.TakeDamage(character.Health);
			RunUntil(() => Find<Text>("Title").text == "Game over");
			Click(Find<Button>("Continue Button"));
			RunUntil(() => Loading.CurrentScene == "Main" && !UnityEngine.SceneManagement.SceneManager.GetSceneByName("Loading").isLoaded);
		}

		[Fact]
		public void ADuelIsFoughtAgainstTheChosenOpponentAndTheRaidAfterItAgainstScoutedOnes()
		{
			var account = StartAsPlayer(1, 2, 3, 4, 5);
			var rival = Server.Api.NewAccount("rival", "secret", false);
			// Of the first duel rank.
			account.Add("pvpPoints", 50);
			account.PvpRank = account.PvpRankRewarded = 1;
			Run(1);
			Assert.True(Find<Button>("Raid Button").gameObject.activeInHierarchy);
			Click(Find<Button>("Raid Button"));
			// A raid tapped before its scouted opponents are known doesn't start and spends no scout.
			Click(Find<RectTransform>("Raid Opponent 1").Find("Raid Button"));
			Assert.Equal(3, ServerConnection.PlayerInfo.Scouts);
			Click(Find<Button>("Duels Button"));
			RunUntil(() => Find<PvpOpponentPanel>("Duel Opponent 0").gameObject.activeInHierarchy);
			// The opponents are drawn from the data set's and the other players, never the player:
			// here three, so that no place is left to tell about the scouts.
			var duels = new[] { 0, 1, 2 }.Select(i => Find<PvpOpponentPanel>("Duel Opponent " + i)).ToArray();
			Assert.Equal(new[] { "Adventurer", "Aria", "rival" }, duels.Select(d => d.transform.Find("name").GetComponent<Text>().text).OrderBy(n => n));
			Assert.False(Find<RectTransform>("Scout Panel").gameObject.activeSelf);
			// The next rank brings a card.
			Assert.Equal("1", Find<RewardDisplay>("Next Rewards").transform.Find("Value").GetComponent<Text>().text);

			Click(duels.Single(d => d.transform.Find("name").GetComponent<Text>().text == "Aria").transform.Find("Fight Button"));
			RunUntil(() => Loading.CurrentScene == "Play" && Game.Instance != null && Game.Instance.IsPlaying);
			Assert.Equal(-1, Game.Instance.Level.Id);
			// A wave for each card of Aria's deck.
			Assert.Equal(4, account.Battles.Values.Single().Waves);
			LoseAndGoBack();
			// The loss takes the player back under the first rank.
			Assert.Equal(40, account.Count("pvpPoints"));
			RunUntil(() => PopupDisplayer.Instance.CurrentPopup != null && PopupDisplayer.Instance.CurrentPopup.name == "Pvp Level Down Popup");
			Click(PopupDisplayer.Instance.CurrentPopup.transform.Find("Close Button"));
			// Back from a duel, the duels' popup opens again.
			RunUntil(() => Find<PvpPopup>("Pvp Popup").gameObject.activeInHierarchy);
			Assert.Equal(3, account.Scouts);

			// The other player's team is emptied: a player with no team is no opponent. A raid
			// spends a scout on one of the two scouted opponents, whose cards its waves hold.
			rival.Deck = new int[4];
			Click(Find<PvpPopup>("Pvp Popup").transform.Find("Close Button"));
			MainScreen.Instance.ShowPageByName("Multiplayer Page");
			var raids = new[] { 1, 2 }.Select(i => Find<RectTransform>("Raid Opponent " + i)).ToArray();
			RunUntil(() => raids.Select(r => r.Find("Name").GetComponent<Text>().text).OrderBy(n => n).SequenceEqual(new[] { "Adventurer", "Aria" }));
			Run(1);
			Click(raids.Single(r => r.Find("Name").GetComponent<Text>().text == "Aria").Find("Raid Button"));
			RunUntil(() => Loading.CurrentScene == "Play" && Game.Instance != null && Game.Instance.IsPlaying);
			var aria = new[] { 1022, 1042, 1072, 1141 }.Select(unid => ServerConnection.FindCard(Data.PlayerCardLevel.CreateTemporary(unid))).ToList();
			Assert.All(Game.Instance.Level.Waves, wave => Assert.Contains(wave.Enemies, enemy => aria.Contains(ServerConnection.FindCard(enemy))));
			Assert.Equal(2, account.Scouts);
			Assert.Equal(3, account.Battles.Values.Single().Waves);

			// A raid won pays what its level shows, and is not a duel.
			int gold = account.Gold;
			Win();
			RunUntil(() => account.Battles.Count == 0);
			Assert.Equal(gold + 40, account.Gold);
			Assert.Equal(40, account.Count("pvpPoints"));

			// The next scout comes back in three hours.
			RunUntil(() => Find<Text>("Title").text == "Victory!");
			Click(Find<Button>("Continue Button"));
			RunUntil(() => Loading.CurrentScene == "Main" && !UnityEngine.SceneManagement.SceneManager.GetSceneByName("Loading").isLoaded);
			MainScreen.Instance.ShowPageByName("Multiplayer Page");
			RunUntil(() => Find<RectTransform>("Scout Timer").GetComponentInChildren<Text>().text.StartsWith("02:59:"));
			Assert.Equal("2/3", Find<RectTransform>("Scout Counter").GetComponentInChildren<Text>().text);

			// The first rank won back brings no second card.
			int cards = account.Collection.Count;
			account.Add("pvpPoints", 10);
			ServerConnection.RefreshPlayerInfo();
			RunUntil(() => account.PvpRank == 1);
			Assert.Equal(cards, account.Collection.Count);

			// With the server out of reach, the duels' popup closes and says why.
			ServerConnection.ApiPath = ClosedServer();
			Click(Find<Button>("Duels Button"));
			RunUntil(() => Find<PvpPopup>("Pvp Popup").closed && PopupDisplayer.Instance.CurrentPopup is PopupInfo);
			Click(PopupDisplayer.Instance.CurrentPopup.GetComponentInChildren<Button>());
			ServerConnection.ApiPath = Server.Url;

			// A duel the server refuses, such as one against a player who has emptied his team
			// since, takes the game back to the menu.
			Game.PlayPvp(rival.PlayerId);
			Run(2);
			RunUntil(() => Loading.CurrentScene == "Main" && !UnityEngine.SceneManagement.SceneManager.GetSceneByName("Loading").isLoaded);
			Assert.Empty(account.Battles);
		}

		[Fact]
		public void TheInfinityPageBuildsItsLevelFromTheServersSettings()
		{
			// The first star of the campaign at index 24 opens the infinity page.
			var account = StartAsPlayer(Enumerable.Range(1, 30).ToArray());
			Run(1);
			Click(Find<Button>("Infinity Button"));
			RunUntil(() => Find<RectTransform>("Level Info").gameObject.activeSelf);
			Assert.Equal("Gold is earned for every wave.", Find<Text>("Gold Rule").text);
			Assert.Equal("5", Find<Text>("Stamina Cost").text);

			Click(Find<RectTransform>("Level Info").Find("Battle Button"));
			RunUntil(() => Loading.CurrentScene == "Play" && Game.Instance != null && Game.Instance.IsPlaying);
			Assert.Equal(-2, Game.Instance.Level.Id);
			Assert.Equal(4, Game.Instance.Level.Waves.Count);
			Assert.Equal(20 - 5, account.Stamina);

			// Its waves pay 0, 10, then 10 again for each wave repeated, and the win 60.
			int gold = account.Gold;
			Win();
			RunUntil(() => account.Gold == gold + 0 + 10 + 10 + 10 + 60);
			RunUntil(() => ServerConnection.PlayerInfo.Gold == account.Gold);
		}

		/// <summary>Wins the level: each wave's enemies, left with a point of health, fall to the next shot.</summary>
		static void Win()
		{
			while (true)
			{
				RunUntil(() => Game.Instance.CurrentPhase == Game.Phase.Canon || Game.LastLevelWasWon);
				if (Game.LastLevelWasWon)
					return;
				foreach (var enemy in Game.Instance.LivingEnemies)
					enemy.TakeDamage(enemy.Health - 1);
				PlayTurn(Game.Instance.LivingEnemies);
			}
		}

		[Fact]
		public void AReplayKeepsTheShotsThroughJsonAndShootsThemAgain()
		{
			PlayFromMain(1, 1, 2, 3, 4, 5);
			Win();
			RunUntil(() => Find<Text>("Title").text == "Victory!");
			Click(Find<Button>("Continue Button"));
			RunUntil(() => Loading.CurrentScene == "Main" && !UnityEngine.SceneManagement.SceneManager.GetSceneByName("Loading").isLoaded);
			var recorded = GameRecorder.LastReplay;
			Assert.NotEmpty(recorded.StrokesAngles);
			Assert.All(recorded.StrokesAngles, angle => Assert.Equal(90f, angle));

			var replay = Data.Replay.FromJson(recorded.SerializeToJson());
			Assert.Equal(1, replay.levelId);
			Assert.Equal(recorded.StrokesAngles, replay.StrokesAngles);
			Assert.Equal(recorded.Deck.Select(c => c.LevelUnid), replay.Deck.Select(c => c.LevelUnid));

			// Played back from the debug options, each shot leaves the cannon with no touch, to the
			// same victory.
			DebugOptions.UnlockDebugMode();
			Click(Find<Button>("ReplayLastGame Button"));
			int shots = 0;
			while (true)
			{
				RunUntil(() => Loading.CurrentScene == "Play" && Game.Instance != null && (Game.Instance.CurrentPhase == Game.Phase.PlayerProjectiles || Game.LastLevelWasWon));
				if (Game.LastLevelWasWon)
					break;
				var ball = Assert.Single(Game.Instance.ActiveProjectiles);
				shots++;
				foreach (var enemy in Game.Instance.LivingEnemies)
					enemy.TakeDamage(enemy.Health - 1);
				Roll(ball, Game.Instance.LivingEnemies);
			}
			RunUntil(() => Find<Text>("Title").text == "Victory!");
			Assert.Equal(recorded.StrokesAngles.Count, shots);
		}
	
		[Fact]
		public void APopupPausesTheBattleUntilItIsClosed()
		{
			PlayFromMain(1, 1, 2, 3, 4, 5);
			var info = PopupMessageManager.NewInfoPopup("Hello");
			Run(1);
			Assert.Equal(0f, Time.timeScale);
			Assert.True(Game.Instance.InputDisabled);

			Click(info.GetComponentInChildren<Button>());
			Assert.False(Game.Instance.InputDisabled);
			Run(2);
			Assert.Equal(1f, Time.timeScale);
		}
	}
}
