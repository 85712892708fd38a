// The player's page of the Main scene (experience, achievements and quests) and the popups of their
// rewards: an achievement's or a quest's details, and the level reached.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelriTra;
using WelriTra.Data;
using static Host.Cards;
using static Host.Scenes;

namespace Host
{
	public static class PlayerPage
	{
		/// <summary>The page: the experience and duel ranks, the achievements of the regions and the others, and the quests.</summary>
		public static void NewPlayerPage(RectTransform page)
		{
			var screen = page.gameObject.AddComponent<PlayerScreen>();
			Set(screen, "_avatar", NewImage("Avatar", page));
			Set(screen, "_lazyAccountPanel", NewUI("Lazy Account", page));
			Set(screen, "_xpProgress", Modes.NewScoreProgress("Experience", page, false));
			var pvpBar = NewUI("Pvp Bar", page);
			Set(screen, "_pvpBar", pvpBar);
			Set(screen, "_pvpProgress", Modes.NewScoreProgress("Pvp Experience", pvpBar, true));
			var regions = NewUI("Region Achievements", page);
			NewAchievementPanel(AchievementKind.MountainMiners.ToString(), regions, AchievementKind.MountainMiners);
			Set(screen, "_regionAchievements", regions);
			var general = NewUI("General Achievements", page);
			foreach (var kind in new[] { AchievementKind.Quests, AchievementKind.Crystallize, AchievementKind.Fusion, AchievementKind.Lair })
				NewAchievementPanel(kind.ToString(), general, kind);
			Set(screen, "_generalAchievements", general);
			var quests = NewUI("Quests", page);
			for (int i = 0; i < 3; i++)
				NewQuestPanel(NewUI("Quest " + i, quests));
			Set(screen, "_quests", quests);
			Set(screen, "_loadingPanel", NewUI("Loading", page));
		}

		static Sprite Blank(string name)
		{
			var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
			sprite.name = name;
			return sprite;
		}

		/// <summary>An achievement: its image and title, its stars, its progress and the button that claims its reward.</summary>
		static AchievementPanel NewAchievementPanel(string name, Transform parent, AchievementKind kind)
		{
			var root = parent == null ? Engine.NewPrefab(name).AddComponent<RectTransform>() : NewUI(name, parent);
			var panel = root.gameObject.AddComponent<AchievementPanel>();
			Set(panel, "_kind", kind);
			Set(panel, "_title", NewText("Title", root));
			Set(panel, "_image", NewImage("Image", root));
			Set(panel, "_achievementSprites", Enumerable.Range(0, 9).Select(i => Blank("Achievement " + i)).ToArray());
			var stars = NewUI("Stars", root);
			Set(panel, "_stars", Enumerable.Range(0, 3).Select(i => NewImage("Star " + i, stars)).ToArray());
			Set(panel, "_starSprites", Enumerable.Range(0, 3).Select(i => Blank("Star part " + i)).ToArray());
			var bar = NewImage("Progression", root);
			bar.rectTransform.sizeDelta = new Vector2(300f, 20f);
			Set(panel, "_progressionBar", bar);
			Set(panel, "_progressValue", NewText("Progress", root));
			panel._claimButton = NewButton("Claim Button", root, null, null);
			if (parent != null)
				NewButton("Info Button", root, panel, "ShowAchievementInfo");
			return panel;
		}

		/// <summary>A quest: its name, element, task, progress and reward, and the button that claims it.</summary>
		static QuestPanel NewQuestPanel(RectTransform root)
		{
			var quest = root.gameObject.AddComponent<QuestPanel>();
			var main = NewUI("Main Panel", root);
			Set(quest, "_mainPanel", main);
			Set(quest, "_name", NewText("Name", main));
			Set(quest, "_description", NewText("Description", main));
			Set(quest, "_element", NewImage("Element", main));
			Set(quest, "_rewardValue", NewText("Reward", main));
			Set(quest, "_rewardImage", NewImage("Reward Image", main));
			var bar = NewImage("Progression", main);
			bar.rectTransform.sizeDelta = new Vector2(300f, 20f);
			Set(quest, "_progressionBar", bar);
			Set(quest, "_progressValue", NewText("Progress", main));
			Set(quest, "_claimButton", NewButton("Claim Button", main, null, null));
			Set(quest, "_noQuestText", NewText("No Quest", root));
			var pins = (Array)Activator.CreateInstance(Get(quest, "pinSprites").GetType(), Enum.GetValues(typeof(Element)).Length);
			var pinType = pins.GetType().GetElementType();
			int p = 0;
			foreach (Element element in Enum.GetValues(typeof(Element)))
			{
				var pin = Activator.CreateInstance(pinType);
				pinType.GetField("element").SetValue(pin, element);
				pinType.GetField("sprite").SetValue(pin, Blank("Pin " + element));
				pins.SetValue(pin, p++);
			}
			Set(quest, "pinSprites", pins);
			NewButton("Info Button", root, quest, "ShowQuestInfo");
			return quest;
		}

		/// <summary>The details of an achievement, with its reward to claim: a popup prefab.</summary>
		public static AchievementInfoPopup NewAchievementInfoPopup()
		{
			var achievement = NewAchievementPanel("Achievement Popup", null, AchievementKind.None);
			var root = (RectTransform)achievement.transform;
			root.gameObject.AddComponent<PopupTransition>();
			var popup = root.gameObject.AddComponent<AchievementInfoPopup>();
			Set(popup, "_achievement", achievement);
			Set(popup, "_title", NewText("Popup Title", root));
			Set(popup, "_info", NewText("Info", root));
			Set(popup, "_rewardText", NewText("Reward", root));
			Set(popup, "_rewardImage", NewImage("Reward Image", root));
			Set(popup, "_okButton", NewButton("OK Button", root, popup, "Close"));
			Set(popup, "_claimButton", achievement._claimButton);
			achievement._claimButton.onClick.AddPersistentListener(popup, "Close");
			return popup;
		}

		/// <summary>A quest in a popup, to claim its reward: a prefab.</summary>
		public static QuestPanel NewQuestPopup()
		{
			var root = Popups.NewPopupRoot("Quest Popup", null);
			var quest = NewQuestPanel(root);
			Popups.NewCloseButton(quest);
			quest.ClaimButton.onClick.AddPersistentListener(quest, "Close");
			return quest;
		}

		/// <summary>The level reached: it grows from the old to the new one, with the maximum stamina it brings.</summary>
		public static LevelUpPopup NewLevelUpPopup(string name, Transform displayer)
		{
			var root = Popups.NewPopupRoot(name, displayer);
			var popup = root.gameObject.AddComponent<LevelUpPopup>();
			var level = NewText("Level", root);
			var stamina = NewText("Stamina", root);
			foreach (var text in new[] { level, stamina })
			{
				var animation = text.gameObject.AddComponent<Tools.ScaleAnimation>();
				animation.Starting.AddPersistentListener(popup, "OnAnimationStarting");
				animation.Done.AddPersistentListener(popup, "OnAnimationDone");
			}
			Set(popup, "_levelText", level);
			Set(popup, "_staminaText", stamina);
			Set(popup, "_plusOneText", NewText("Plus One", root));
			Set(popup, "_startPlusOneColor", Color.green);
			Popups.NewCloseButton(popup);
			return popup;
		}

		/// <summary>
		/// The top bar: the button to the player's page, the badge of the rewards waiting to be
		/// claimed, and the player's gold, gems and crystals.
		/// </summary>
		public static PlayerInfoPanel NewPlayerInfoBar(RectTransform canvas, MainScreen screen)
		{
			var bar = NewUI("Player Info", canvas).gameObject.AddComponent<PlayerInfoPanel>();
			NewButton("Player Button", bar.transform, null, null).onClick.AddPersistentListener(screen, "ShowPageByName", "Player Page");
			Set(bar, "_pendingClaimsBadge", NewImage("Image - Pending Claims", bar.transform).rectTransform);
			var source = typeof(SelfSetText).GetNestedType("Source", System.Reflection.BindingFlags.NonPublic);
			foreach (var counter in new[] { "Gold", "Gems", "Crystals" })
			{
				var button = NewButton("Top" + counter, bar.transform, null, null);
				button.targetGraphic = button.gameObject.AddComponent<Image>();
				Set(button.transform.Find("Text").gameObject.AddComponent<SelfSetText>(), "_source", Enum.Parse(source, "Player" + counter));
			}
			return bar;
		}
	}
}
