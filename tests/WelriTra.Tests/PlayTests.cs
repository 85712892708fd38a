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
			var game = Game.Instance;
			var ball = Shoot(Vector2.up * 100f);
			Hit(ball, targets);
			// It rolls for a while, then stops.
			Run(40);
			ball.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
			var hitZone = Object.FindObjectsOfType<Collider2D>().Single(c => c.name == "Hit Zone");
			RunUntil(() =>
			{
				foreach (var enemyBall in Object.FindObjectsOfType<Projectile>().Where(p => p.IsEnemy && !p.IsDead))
					enemyBall.SendMessage("OnTriggerEnter2D", hitZone);
				return game == null || game.CurrentPhase == Game.Phase.Canon || !game.IsPlaying;
			});
		}

		[Fact]
		public void ALevelIsWonWaveByWaveAndTheWinIsSent()
		{
			var account = PlayFromMain(1, 1, 2, 3, 4, 5);
			var game = Game.Instance;
			int gold = ServerConnection.PlayerInfo.Gold;
			int wavesWon = 0;
			game.WaveWon.AddListener(() => wavesWon++);
			Assert.Equal(19, game.LivingEnemies.Single().Health);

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
			RunUntil(() => Find<Text>("Title").text == "Victory!");

			Assert.Equal(3, wavesWon);
			Assert.True(Game.LastLevelWasWon);
			Assert.Contains(1, account.CompletedLevels);
			// The waves' gold and the level's.
			Assert.Equal(gold + 5 * 3 + 20, ServerConnection.PlayerInfo.Gold);
			Assert.Equal(gold + 5 * 3 + 20, account.Gold);
			Assert.Equal(1, GameRecorder.LastReplay.levelId);
		}
	
		[Fact]
		public void ALevelIsLostWhenTheTeamDiesOrThePlayerRetreats()
		{
			var account = PlayFromMain(2, 1);
			foreach (var character in Game.LivingCharacters)
				character.TakeDamage(character.Health);
			RunUntil(() => Find<Text>("Title").text == "Game over");
			Assert.False(Game.LastLevelWasWon);
			Assert.Empty(account.Battles);
			Assert.DoesNotContain(2, account.CompletedLevels);

			Game.PlayLevel(MapUtility.GetLevelFromId(2));
			RunUntil(() => Loading.CurrentScene == "Play" && Game.Instance != null && Game.Instance.IsPlaying);
			Assert.Single(account.Battles);
			Click(Find<Button>("Retreat Button"));
			RunUntil(() => Loading.CurrentScene == "Main" && account.Battles.Count == 0);
			Assert.DoesNotContain(2, account.CompletedLevels);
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
			var stars = pins[0].transform.Find("Stars");
			Assert.True(stars.GetChild(0).gameObject.activeSelf);
			Assert.False(stars.GetChild(1).gameObject.activeSelf);
			Assert.True(pins[1].transform.Find("Chains").gameObject.activeSelf);
			Assert.Equal("1/2", pins[1].transform.Find("Roadblock Sign/Text").GetComponent<Text>().text);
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

			Click(Find<Button>("Battle Button"));
			RunUntil(() => Loading.CurrentScene == "Play" && Game.Instance != null && Game.Instance.IsPlaying);
			Assert.Equal(3, Game.Instance.Level.Id);
			Assert.Equal(20 - 3, account.Stamina);
		}
	}
}
