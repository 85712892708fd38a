// The Play scene (a battle), as the scene file would hold it: the game with its cannon, the player's
// team, the factory of play areas with the enemy, projectile, spell orb and loot prefabs, and the
// battle's interface. World units are those of the level data: a play area is 512 high.
using UnityEngine;
using UnityEngine.UI;
using WelriTra;
using WelriTra.Tutorial;
using static Host.Cards;
using static Host.Scenes;

namespace Host
{
	/// <summary>
	/// Builds the battle scene in code, the way the scene file would hold it. Prefabs are built
	/// first, then handed to the objects that spawn them.
	/// </summary>
	public static class PlayScene
	{
		public static void Build()
		{
			var world = new GameObject("World");
			var canvas = NewSceneRoot("Play", 256f, world);

			// Game, player, cannon and touch area all hang under the world object. The canvas
			// carries only the interface.
			var game = NewChild("Game", world.transform, Vector3.zero).AddComponent<Game>();
			// The cannon sits 200 units below the game's origin, near the bottom edge of a
			// 512-high play area.
			var cannon = NewChild("Cannon", game.transform, new Vector3(0f, -200f, 0f)).AddComponent<Cannon>();
			var touchArea = NewChild("Touch Area", game.transform, Vector3.zero);
			// The box is 288 by 512 and centred on the game's origin, so it covers x from -144 to
			// 144 and y from -256 to 256. Drags and releases inside it are forwarded to the
			// cannon.
			touchArea.AddComponent<BoxCollider2D>().size = new Vector2(288f, 512f);
			var touch = touchArea.AddComponent<TouchListener>();
			touch.PointerDragged.AddListener(cannon.OnPointerDragged);
			touch.PointerReleased.AddListener(cannon.OnPointerReleased);

			var player = NewChild("Player", game.transform, Vector3.zero).AddComponent<Player>();
			// The hit zone's centre is at y -230, and its 20-unit height spans -240 to -220. It is
			// as wide as the touch area.
			var hitZone = NewChild("Hit Zone", player.transform, new Vector3(0f, -230f, 0f));
			hitZone.AddComponent<BoxCollider2D>().size = new Vector2(288f, 20f);
			Set(player, "_hitZone", hitZone.transform);
			// The gold and crystals counters sit 100 units left and right of centre, at y 240 near
			// the top. Their transforms are handed to the player as the loot recipients.
			Set(player, "_goldLootRecipient", NewChild("Gold Counter", player.transform, new Vector3(-100f, 240f, 0f)).transform);
			Set(player, "_crystalsLootRecipient", NewChild("Crystals Counter", player.transform, new Vector3(100f, 240f, 0f)).transform);
			// The deck is placed at z -1 and halved in scale, so every card offset and collider
			// inside it counts at half size in the game's units.
			var deck = NewChild("Deck", player.transform, new Vector3(0f, -240f, -1f));
			deck.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
			// A single spell orb prefab is built here and shared by all four characters.
			var orbPrefab = NewSpellOrb();
			for (int i = 0; i < 4; i++)
				NewCharacter(deck.transform, i, orbPrefab);
			deck.AddComponent<PlayerDeck>();

			// This one explosion prefab is reused in several places: the projectile's explosion
			// and bonus hit effect, the enemy's explosion, and the game's buffer effect.
			var explosion = Engine.NewPrefab("Explosion");
			explosion.AddComponent<ParticleSystem>();
			explosion.AddComponent<Tools.ParticleSystemAutoDestroy>();
			// The projectile is built before the enemy because the enemy prefab keeps a reference
			// to it.
			var projectile = NewProjectile(explosion);

			var factory = NewChild("Play Area Factory", world.transform, Vector3.zero).AddComponent<PlayAreaFactory>();
			// The play area prefab holds only its background sprite. The factory gets it, the
			// enemy prefab, and a container under the world to parent what it creates.
			var playArea = Engine.NewPrefab("Play Area").AddComponent<PlayArea>();
			Set(playArea, "_background", NewChild("Background", playArea.transform, Vector3.zero).AddComponent<SpriteRenderer>());
			Set(factory, "_playAreaPrefab", playArea);
			Set(factory, "_enemyPrefab", NewEnemy(projectile, explosion));
			Set(factory, "_container", NewChild("Play Areas", world.transform, Vector3.zero).transform);

			var emitter = Engine.NewPrefab("Loot Emitter").AddComponent<LootEmitter>();
			emitter.GoldLootPrefab = NewLoot("Gold");
			emitter.CrystalsLootPrefab = NewLoot("Crystal");

			Set(game, "_projectilePrefab", projectile);
			Set(game, "_lootEmitterPrefab", emitter);
			Set(game, "_bufferEffectPrefab", explosion);
			Set(game, "_borders", NewChild("Borders", game.transform, Vector3.zero).transform);
			Set(game, "_player", player);
			Set(game, "_playAreaFactory", factory);
			world.AddComponent<GameRecorder>();
			world.AddComponent<Replayer>();
			// When resources are reported loaded, game.OnGuiIsReady is called. This listener is
			// added at run time, not as a persistent one.
			world.AddComponent<ResourcesLoadedEvent>().ResourcesLoaded.AddListener(game.OnGuiIsReady);

			// The helper sits on the canvas before the displayer is built. NewDisplayer looks up a
			// HelperEventMethods among its parents for the quit button.
			var helper = canvas.gameObject.AddComponent<HelperEventMethods>();
			// The settings button is created with no target. Its click is bound further down, once
			// the settings panel exists.
			var settingsButton = NewButton("Settings Button", canvas, null, null);
			// canvas.Find reaches the child just created by its name, so each of these three names
			// must be unique among the canvas's direct children.
			Set(NewUI("Hit Counter", canvas).gameObject.AddComponent<HitCounter>(), "_text", NewText("Text", canvas.Find("Hit Counter")));
			Set(NewUI("Boost", canvas).gameObject.AddComponent<BoostDisplay>(), "_text", NewText("Text", canvas.Find("Boost")));
			Set(NewUI("Team Speed", canvas).gameObject.AddComponent<TeamSpeed>(), "_text", NewText("Text", canvas.Find("Team Speed")));

			var result = NewUI("Result Panel", canvas).gameObject.AddComponent<ResultPanel>();
			var content = NewUI("Content", result.transform);
			Set(result, "_contentRoot", content);
			Set(result, "_title", NewText("Title", content));
			Set(result, "_gainsRoot", NewUI("Gains", content));
			Set(result, "_audioSource", result.gameObject.AddComponent<AudioSource>());
			// The continue button of the result panel calls LoadMainScene on the helper.
			NewButton("Continue Button", content, helper, "LoadMainScene");
			Set(game, "_resultPanel", result);
			var displayer = Popups.NewDisplayer(NewUI("Popups", canvas));
			var settings = MainScene.NewSettingsPanel((RectTransform)displayer.transform, null, helper, game);
			settingsButton.onClick.AddPersistentListener(settings.GetComponent<Popup>(), "ShowPopup");
			// The tutorial is handed the settings button, keyed as ButtonName.Settings.
			Tutorial.NewTutorialPlayer(canvas, (ButtonName.Settings, settingsButton));
		}

		static GameObject NewChild(string name, Transform parent, Vector3 localPosition)
		{
			var go = new GameObject(name);
			// Passing false keeps the local values, so the localPosition set next is relative to
			// the parent.
			go.transform.SetParent(parent, false);
			go.transform.localPosition = localPosition;
			return go;
		}

		static SpriteRenderer NewSprite(string name, Transform parent)
		{
			return NewChild(name, parent, Vector3.zero).AddComponent<SpriteRenderer>();
		}

		/// <summary>A badge: its icon and the number on it.</summary>
		static Transform NewBadge(string name, Transform parent)
		{
			var badge = NewSprite(name, parent).transform;
			NewChild("Value", badge, Vector3.zero).AddComponent<TextMesh>();
			// Badges start inactive.
			badge.gameObject.SetActive(false);
			return badge;
		}

		/// <summary>One of the four cards of the team, in its place in the deck.</summary>
		static void NewCharacter(Transform deck, int slot, SpellOrb orbPrefab)
		{
			// Slots 0 to 3 land at x -165, -55, 55 and 165, evenly around the deck's centre. At
			// the deck's 0.5 scale these become -82.5 to 82.5. The 100-wide colliders then measure
			// 50, leaving a 5-unit gap between cards.
			var go = NewChild("Character #" + slot, deck, new Vector3((slot - 1.5f) * 110f, 0f, 0f));
			go.AddComponent<BoxCollider2D>().size = new Vector2(100f, 100f);
			var character = go.AddComponent<Character>();
			Set(character, "_cardSprite", NewSprite("Card", go.transform));
			Set(character, "_backgroundSprite", NewSprite("Background", go.transform));
			var level = NewChild("Level", go.transform, Vector3.zero);
			NewChild("Value", level.transform, Vector3.zero).AddComponent<TextMesh>();
			Set(character, "_levelTransform", level.transform);
			Set(character, "_bitCrystalsTransform", NewChild("Bit Crystals", go.transform, Vector3.zero).transform);
			Set(character, "_attackBonusTransform", NewBadge("Attack Bonus", go.transform));
			Set(character, "_shieldTransform", NewBadge("Shield", go.transform));
			var speed = NewBadge("Speed", go.transform);
			NewSprite("Icon", speed);
			Set(character, "_speedTransform", speed);
			Set(character, "_spellLogosLocation", NewChild("Spell Logos", go.transform, Vector3.zero).transform);
			Set(character, "_spellOrbPrefab", orbPrefab);
		}

		/// <summary>The ball: a body that the physics would move, its trail and glow.</summary>
		static Projectile NewProjectile(GameObject explosion)
		{
			var go = Engine.NewPrefab("Projectile");
			go.layer = Game.ProjectileLayer;
			go.AddComponent<Rigidbody2D>();
			// The ball's collider has a radius of 8 units, on the projectile layer set just above.
			go.AddComponent<CircleCollider2D>().radius = 8f;
			var projectile = go.AddComponent<Projectile>();
			Set(projectile, "_ball", NewSprite("Ball", go.transform).gameObject);
			Set(projectile, "_shotGlow", NewSprite("Shot Glow", go.transform));
			Set(projectile, "_trailParticles", NewChild("Trail", go.transform, Vector3.zero).AddComponent<ParticleSystem>());
			Set(projectile, "_explosionPrefab", explosion);
			Set(projectile, "_bonusHitEffect", explosion);
			var sounds = go.AddComponent<ProjectileSounds>();
			// Each projectile event is bound to a Play method on ProjectileSounds, as shown in
			// Sound below.
			Sound(projectile.BouncedOnWall, sounds, "WallCollision");
			Sound(projectile.HitEnemyNoDamage, sounds, "HitEnemyNoDamage");
			Sound(projectile.HitEnemyWithDamages, sounds, "HitEnemyWithDamages");
			Sound(projectile.HitPlayerCharacter, sounds, "HitPlayerWithDamages");
			Sound(projectile.BonusTriggered, sounds, "BonusTriggered");
			Sound(projectile.BeforeDestroyed, sounds, "Die");
			return projectile;
		}

		/// <summary>An enemy card: its body, sprites, countdown and the badges of its stat changes.</summary>
		static Enemy NewEnemy(Projectile projectile, GameObject explosion)
		{
			var go = Engine.NewPrefab("Enemy");
			go.layer = Game.EnemyLayer;
			go.AddComponent<Rigidbody2D>();
			go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
			var enemy = go.AddComponent<Enemy>();
			// Every visual hangs under the Auto Scale child instead of the root. A scale on that
			// child leaves the root's 1 by 1 collider and its body unchanged.
			var autoScale = NewChild("Auto Scale", go.transform, Vector3.zero).transform;
			Set(enemy, "_autoScale", autoScale);
			Set(enemy, "_cardSprite", NewSprite("Card", autoScale));
			Set(enemy, "_frameSprite", NewSprite("Frame", autoScale));
			Set(enemy, "_glowSprite", NewSprite("Glow", autoScale));
			Set(enemy, "_elementSprite", NewSprite("Element", autoScale));
			var countdown = NewChild("Countdown", autoScale, Vector3.zero);
			countdown.AddComponent<Tools.ScaleAnimation>();
			NewChild("Value", countdown.transform, Vector3.zero).AddComponent<TextMesh>().gameObject.AddComponent<AnimateTextColor>();
			Set(enemy, "_countdownNumber", countdown.transform);
			Set(enemy, "_countdownSprite", NewSprite("Countdown Sprite", autoScale));
			var effects = NewChild("Effects", autoScale, Vector3.zero).transform;
			Set(enemy, "_attackBonusTransform", NewBadge("Attack Bonus", effects));
			Set(enemy, "_shieldTransform", NewBadge("Shield", effects));
			Set(enemy, "_poisonEffectTransform", NewBadge("Poison", effects));
			Set(enemy, "_recoilEffectTransform", NewBadge("Recoil", effects));
			Set(enemy, "_spellLogosLocation", NewChild("Spell Logos", autoScale, Vector3.zero).transform);
			Set(enemy, "_shootChargeEffect", NewChild("Shoot Charge", autoScale, Vector3.zero).AddComponent<ParticleSystem>());
			Set(enemy, "_projectilePrefab", projectile);
			Set(enemy, "_explosionPrefab", explosion);
			var sounds = go.AddComponent<EnemySounds>();
			Sound(enemy.BouncedOnWall, sounds, "WallCollision");
			Sound(enemy.HitEnemyNoDamage, sounds, "HitEnemyNoDamage");
			Sound(enemy.HitEnemyWithDamages, sounds, "HitEnemyWithDamages");
			Sound(enemy.ProjectileShot, sounds, "ProjectileShot");
			Sound(enemy.OnKilled, sounds, "Die");
			return enemy;
		}

		/// <summary>The event plays the sound of that name, a blank placeholder clip.</summary>
		static void Sound(UnityEngine.Events.UnityEvent e, Component sounds, string sound)
		{
			// Sets the field named after the sound with "Sound" appended to a new clip named after
			// it, then binds the event to the matching Play method. For "Die", that is the field
			// "DieSound" and the method "PlayDieSound".
			Set(sounds, sound + "Sound", new AudioClip { name = sound });
			e.AddPersistentListener(sounds, "Play" + sound + "Sound");
		}

		/// <summary>A spell pickup: one child per spell, of which the cast one is shown.</summary>
		static SpellOrb NewSpellOrb()
		{
			var go = Engine.NewPrefab("Spell Orb");
			go.AddComponent<SpriteRenderer>();
			go.AddComponent<CircleCollider2D>().radius = 20f;
			// The orb's own collider is a trigger, so it reports overlaps without pushing bodies.
			go.GetComponent<CircleCollider2D>().isTrigger = true;
			// One child sprite is made per SpellName, in the enum's order. Each child also gets a
			// 20-radius collider, and these child colliders are not set as triggers.
			foreach (var spell in System.Enum.GetNames(typeof(WelriTra.Data.Spell.SpellName)))
				NewSprite(spell, go.transform).gameObject.AddComponent<CircleCollider2D>().radius = 20f;
			return go.AddComponent<SpellOrb>();
		}

		static Loot NewLoot(string name)
		{
			var go = Engine.NewPrefab(name);
			// A loot is a sprite with a physics body and no collider.
			go.AddComponent<SpriteRenderer>();
			go.AddComponent<Rigidbody2D>();
			return go.AddComponent<Loot>();
		}
	}
}
