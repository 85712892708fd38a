// The map page of the Main scene: the scrolling map with a pin per campaign, the stamina bar, the
// raid and infinity buttons, and the campaign panel that a pin opens.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelriTra;
using static Host.Cards;
using static Host.Scenes;

namespace Host
{
	/// <summary>
	/// Builds the map page and the campaign panel of the Main scene. Both need the canvas or the
	/// displayer passed in, so MainScene calls them after those exist.
	/// </summary>
	public static class Map
	{
		/// <summary>The map page, with its pins' prefab; the settings button slides out with it.</summary>
		public static void NewMapPage(RectTransform page, RectTransform canvas, Button settingsButton)
		{
			var mapPage = page.gameObject.AddComponent<MapPage>();
			var scroll = NewUI("Scroll", page).gameObject.AddComponent<ScrollRect>();
			var viewport = NewUI("Viewport", scroll.transform);
			viewport.sizeDelta = new Vector2(1080f, 1920f);
			scroll.viewport = viewport;
			var content = NewUI("Content", viewport);
			// The content is 1080 by 5200 inside a 1080 by 1920 viewport, which leaves 3280 units
			// to scroll.
			content.sizeDelta = new Vector2(1080f, 5200f);
			scroll.content = content;

			// The campaigns' pins stand at their heights above the bottom of the map.
			var map = NewUI("Map", content);
			// Map is anchored at the bottom centre of the content with zero offset, so heights
			// above it count from the content's bottom edge.
			map.anchorMin = map.anchorMax = new Vector2(0.5f, 0f);
			map.anchoredPosition = Vector2.zero;
			var factory = map.gameObject.AddComponent<MapFactory>();
			factory.gameObject.AddComponent<AudioSource>();
			Set(factory, "_mapPointPrefab", NewMapPoint());
			Set(factory, "_pointsPrefab", Engine.NewPrefab("Path Point").AddComponent<RectTransform>().gameObject);
			// One blank clip is given for the pins' sounds.
			Set(factory, "_mapPointAudio", new[] { new AudioClip() });
			var raid = NewButton("Raid Button", content, null, null);
			// The raid button is built unwired and then calls ShowPageByName with "Multiplayer
			// Page" on the canvas's MainScreen, which must already be on the canvas.
			raid.onClick.AddPersistentListener(MainScreenOf(canvas), "ShowPageByName", "Multiplayer Page");
			Set(factory, "_raidButtonPos", raid.transform);
			Set(factory, "_cloudManager", NewUI("Clouds", content).gameObject.AddComponent<CloudManager>());

			// The stamina bar and the login callout hang on the canvas rather than the page, so
			// they stay put when the map page slides away.
			var stamina = NewUI("Stamina Bar", canvas).gameObject.AddComponent<StaminaBar>();
			Set(stamina, "_barImage", NewImage("Bar", stamina.transform));
			Set(stamina, "_countdownTimer", NewText("Countdown", stamina.transform));
			var callout = NewUI("Login Callout", canvas).gameObject.AddComponent<ShowLoginCalloutPopup>();
			Set(callout, "_loginCallout", NewUI("Callout", callout.transform));
			var infinity = NewButton("Infinity Button", page, null, null);
			infinity.onClick.AddPersistentListener(MainScreenOf(canvas), "ShowPageByName", "Infinity Page");

			Set(mapPage, "_staminaBar", stamina);
			// ButtonSettingsMenu is added to the settings button here, and MapPage holds it.
			Set(mapPage, "_settingsButton", settingsButton.gameObject.AddComponent<ButtonSettingsMenu>());
			Set(mapPage, "_loginCallout", callout);
			Set(mapPage, "_multiplayerButton", raid.transform);
			Set(mapPage, "_infinityButton", infinity);
			Set(mapPage, "_scrollContent", content);
		}

		static MainScreen MainScreenOf(RectTransform canvas)
		{
			return canvas.GetComponent<MainScreen>();
		}

		/// <summary>A campaign's pin: its button, label, earned stars and roadblock sign.</summary>
		static MapPoint NewMapPoint()
		{
			// The pin is built as a prefab and handed to the factory.
			var root = Engine.NewPrefab("Map Point").AddComponent<RectTransform>();
			var point = root.gameObject.AddComponent<MapPoint>();
			var button = root.gameObject.AddComponent<Button>();
			Set(point, "_button", button);
			// The pin image doubles as the button's target graphic.
			Set(point, "_mainImage", button.targetGraphic = NewImage("Pin", root));
			Set(point, "_label", NewText("Label", root));
			Set(point, "_roadblockChains", NewUI("Chains", root));
			var sign = NewUI("Roadblock Sign", root);
			Set(point, "_roadblockSign", sign);
			Set(point, "_roadblockSignText", NewText("Text", sign));
			Set(point, "_roadblockStarImage", NewImage("Star", sign));
			var stars = NewUI("Stars", root);
			// Three earned-star images are made, all hidden at first.
			for (int i = 0; i < 3; i++)
				NewImage("Star " + i, stars).gameObject.SetActive(false);
			Set(point, "_starGroup", stars);
			return point;
		}

		/// <summary>
		/// The campaign panel, a popup of the scene: the current level's story, rules and stamina, the
		/// star's progression, and the carousel of the stars' card rewards.
		/// </summary>
		public static CampaignPanel NewCampaignPanel(Transform displayer, HelperEventMethods helper)
		{
			var root = Popups.NewPopupRoot("Campaign Panel", displayer);
			var panel = root.gameObject.AddComponent<CampaignPanel>();

			var slider = NewUI("Panels", root);
			// The slider holds three panels, each with a CanvasGroup. It starts on index 1, the
			// level panel; panel 2 holds the rewards and panel 0 is left empty.
			var panels = Enumerable.Range(0, 3).Select(i => NewUI("Panel " + i, slider)).ToArray();
			foreach (var p in panels)
				p.gameObject.AddComponent<CanvasGroup>();
			var panelSlider = slider.gameObject.AddComponent<PanelSlider>();
			panelSlider._panels = panels;
			panelSlider._startIndex = 1;
			Set(panel, "_panelSlider", panelSlider);

			var level = panels[1];
			foreach (var text in new[] { "_name", "_storyTitle", "_storyBody", "_starLeft", "_starRight", "_boostText", "_stamina" })
				Set(panel, text, NewText(text.TrimStart('_'), level));
			var boss = NewImage("Boss Sign", level);
			NewText("Text", boss.transform);
			boss.gameObject.SetActive(false);
			Set(panel, "_bossSign", boss);
			// Range(1, 3) yields 1, 2 and 3, so the bars hold one, two and three connectors.
			Set(panel, "_progressionBars", Enumerable.Range(1, 3).Select(n => NewProgressionBar(level, n)).ToArray());
			Set(panel, "_flag", NewImage("Flag", level));
			// There are three flag colours, white, yellow and red in that order, and no campaign
			// characters.
			Set(panel, "_flagColors", new[] { Color.white, Color.yellow, Color.red });
			Set(panel, "_campaignCharacters", new RectTransform[0]);
			Set(panel, "_ruleSlots", Enumerable.Range(0, 2).Select(i => NewRuleSlot(level, i)).ToArray());
			Set(panel, "_warningStamina", NewUI("Warning Stamina", level));
			Set(panel, "_warningTeam", NewUI("Warning Team", level));
			var battle = NewButton("Battle Button", level, panel, "Battle");
			battle.gameObject.AddComponent<Animator>();
			battle.gameObject.AddComponent<CanvasGroup>();
			// NewButton gives the battle button no image, so an Image is added and kept both as
			// its target graphic and as _battleButtonImage.
			Set(panel, "_battleButtonImage", battle.targetGraphic = battle.gameObject.AddComponent<Image>());
			Set(panel, "_backButton", NewButton("Back Button", root, panel, "BackButtonAction"));
			NewButton("Banner Button", root, panel, "BannerButtonAction");
			// The refill popup goes under the same displayer as the panel, not inside the panel.
			Set(panel, "_refillStaminaPopup", NewRefillStaminaPopup(displayer, helper));
			Set(panel, "_cardReward", NewCardInfoPanel("Card Reward", level));

			var rewards = panels[2];
			var completion = NewUI("Stars Completion", rewards).gameObject.AddComponent<CompletitionDisplay>();
			Set(completion, "_root", NewUI("Stars", completion.transform));
			Set(completion, "_prefab", Engine.NewPrefab("Star").AddComponent<Image>());
			Set(panel, "_starsCompletiton", completion);
			var carousel = NewUI("Carousel", rewards).gameObject.AddComponent<Carousel>();
			Set(panel, "_carousel", carousel);
			var display = rewards.gameObject.AddComponent<CampaignCardRewardsDisplay>();
			Set(display, "_root", carousel.transform);
			Set(display, "_carousel", carousel);
			// There are three reward items, one per carousel slot. Each is a clickable full card
			// info panel with a lock image.
			Set(display, "_cardItems", Enumerable.Range(0, 3).Select(i => NewCarouselCardItem(carousel.transform, i)).ToArray());
			Set(panel, "_campaignCardRewardsDisplay", display);
			return panel;
		}

		/// <summary>The connectors between a star's levels, for a star of that many levels.</summary>
		static RectTransform NewProgressionBar(Transform parent, int levels)
		{
			// For levels 2 the bar is "Progression 2", holding "Connector 0" and "Connector 1".
			var bar = NewUI("Progression " + levels, parent);
			for (int i = 0; i < levels; i++)
				NewImage("Connector " + i, bar);
			return bar;
		}

		internal static LevelRuleSlot NewRuleSlot(Transform parent, int index)
		{
			var slot = NewUI("Rule " + index, parent).gameObject.AddComponent<LevelRuleSlot>();
			foreach (var image in new[] { "_elementImg", "_statImg", "_glow", "_glowWithElement" })
				Set(slot, image, NewImage(image.TrimStart('_'), slot.transform));
			Set(slot, "_value", NewText("Value", slot.transform));
			return slot;
		}

		static CarouselCardItem NewCarouselCardItem(Transform carousel, int index)
		{
			var item = NewUI("Reward " + index, carousel).gameObject.AddComponent<CarouselCardItem>();
			var button = item.gameObject.AddComponent<Button>();
			// The clickable wrapper gets the same Button that the item carries.
			Set(item.gameObject.AddComponent<CarouselClickableItem>(), "_button", button);
			Set(item, "_cardInfoPanel", NewCardInfoPanel("Card", item.transform));
			Set(item, "_lock", NewImage("Lock", item.transform));
			return item;
		}

		/// <summary>Offers to refill the stamina with gems when a level costs more than the player has.</summary>
		static Popup NewRefillStaminaPopup(Transform displayer, HelperEventMethods helper)
		{
			var root = Popups.NewPopupRoot("Refill Stamina Popup", displayer);
			var popup = root.gameObject.AddComponent<Popup>();
			NewText("Message", root);
			// The offer built by Shop goes between the message and the refill button, which calls
			// RefillStaminaPurchase on the helper.
			Shop.NewRefillOffer(root);
			NewButton("Refill Button", root, helper, "RefillStaminaPurchase");
			Popups.NewCloseButton(popup);
			return popup;
		}
	}
}
