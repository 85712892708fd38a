// The card views of the scenes (small panels, info panels, rarity and stat slots) and the pages that
// show cards: the team page, the evolution page and the summon screen with its popup.
using UnityEngine;
using UnityEngine.UI;
using WelriTra;
using static Host.Scenes;

namespace Host
{
	/// <summary>
	/// Builds the card views and card pages out of plain UI objects and returns the component each
	/// one adds, so callers can keep wiring it. MainScene and Map call these builders while they
	/// assemble the Main scene.
	/// </summary>
	public static class Cards
	{
		public static Text NewText(string name, Transform parent)
		{
			return NewUI(name, parent).gameObject.AddComponent<Text>();
		}

		public static Image NewImage(string name, Transform parent)
		{
			return NewUI(name, parent).gameObject.AddComponent<Image>();
		}

		/// <summary>
		/// The button gets one child Text named "Text". The team page's builder below fetches that
		/// child with GetComponentInChildren to keep the button's label.
		/// </summary>
		public static Button NewButton(string name, Transform parent, Object target, string method)
		{
			var button = NewUI(name, parent).gameObject.AddComponent<Button>();
			NewText("Text", button.transform);
			// A null target leaves the click unwired, so the caller can attach its own listener.
			// Map does this for the raid and infinity buttons, which call ShowPageByName with an
			// argument.
			if (target != null)
				button.onClick.AddPersistentListener(target, method);
			return button;
		}

		/// <summary>One row of stars for each rarity, as many as the rarity's levels.</summary>
		static RaritySlot NewRaritySlot(Transform parent)
		{
			var slot = NewUI("Rarity", parent).gameObject.AddComponent<RaritySlot>();
			// The underscored names are the slot's fields. With the underscore trimmed they also
			// name the rows, so "_epic" becomes the row "epic".
			var rarities = new[] { "_common", "_rare", "_epic", "_legendary" };
			for (int r = 0; r < rarities.Length; r++)
			{
				var row = NewUI(rarities[r].TrimStart('_'), slot.transform);
				// Row r gets r + 3 stars, so common has 3, rare 4, epic 5 and legendary 6, named
				// from "Star 0" upward.
				for (int star = 0; star < r + 3; star++)
					NewImage("Star " + star, row);
				Set(slot, rarities[r], row);
			}
			return slot;
		}

		static StatSlot NewStatSlot(string name, Transform parent)
		{
			// Creation order is sibling order, and later UI siblings draw over earlier ones. So
			// the overlay covers the frame, and the icon and value sit on top of both.
			var slot = NewUI(name, parent).gameObject.AddComponent<StatSlot>();
			Set(slot, "_frame", NewImage("Frame", slot.transform));
			Set(slot, "_frameOverlay", NewImage("Frame Overlay", slot.transform));
			Set(slot, "_statImage", NewImage("Image", slot.transform));
			Set(slot, "_statValue", NewText("Value", slot.transform));
			return slot;
		}

		/// <summary>A small card: a toggle to select it, its image, stats, element and rarity.</summary>
		public static CardSmallPanel NewCardSmallPanel(string name, Transform parent)
		{
			// With a null parent the panel becomes a prefab root, which is how the team page's
			// collection item is made; otherwise it is a child UI object. Either way the root is
			// 200 by 200.
			var root = parent == null ? Engine.NewPrefab(name).AddComponent<RectTransform>() : NewUI(name, parent);
			root.sizeDelta = new Vector2(200f, 200f);
			root.gameObject.AddComponent<Toggle>();
			var panel = root.gameObject.AddComponent<CardSmallPanel>();
			// The card's parts hang under Card Graphic, whose CanvasGroup fades or hides them all
			// at once. The selected and crystallise frames are children of the root and stay
			// outside that group.
			var graphic = NewUI("Card Graphic", root);
			graphic.gameObject.AddComponent<CanvasGroup>();
			panel._cardGraphicTransform = graphic;
			Set(panel, "_cardImage", NewImage("Image", NewUI("Image Holder", graphic)));
			Set(panel, "_missingCardImage", NewImage("Missing Image", graphic));
			Set(panel, "_frame", NewImage("Frame", graphic));
			Set(panel, "_attackValue", NewText("Attack", graphic));
			Set(panel, "_healthValue", NewText("Health", graphic));
			Set(panel, "_spellValue", NewText("Spell Value", graphic));
			Set(panel, "_spellImage", NewImage("Spell", graphic));
			Set(panel, "_element", NewStatSlot("Element", graphic));
			Set(panel, "_speed", NewStatSlot("Speed", graphic));
			Set(panel, "_rarity", NewRaritySlot(graphic));
			Set(panel, "_crystalliseValueText", NewText("Crystallise Value", graphic));
			Set(panel, "_flag", NewImage("Flag", graphic));
			Set(panel, "_selectedFrame", NewUI("Selected Frame", root));
			Set(panel, "_crystalliseFrame", NewUI("Crystallise Frame", root));
			return panel;
		}

		/// <summary>A big card: name, image, frames by evolution rank, stats, spell and rarity.</summary>
		public static CardInfoPanel NewCardInfoPanel(string name, Transform parent)
		{
			var root = NewUI(name, parent);
			var panel = root.gameObject.AddComponent<CardInfoPanel>();
			// There are four frames, one per evolution rank and one for the blockchain, each with
			// a Tint child holding a Glow image. They are created before the card image, so the
			// image and the texts draw over them.
			foreach (var frame in new[] { "_evolution1Frame", "_evolution2Frame", "_evolution3Frame", "_blockchainFrame" })
			{
				var image = NewImage(frame.TrimStart('_'), root);
				NewImage("Glow", NewUI("Tint", image.transform));
				Set(panel, frame, image);
			}
			Set(panel, "_cardImage", NewImage("Image", root));
			Set(panel, "_missingCardImage", NewImage("Missing Image", root));
			// Each text field becomes a Text named after it without the underscore; for example
			// "_cardName" gives "cardName".
			foreach (var text in new[] { "_cardName", "_health", "_attack", "_speed", "_description" })
				Set(panel, text, NewText(text.TrimStart('_'), root));
			Set(panel, "_element", NewImage("Element", root));
			Set(panel, "_rarity", NewRaritySlot(root));
			var spell = NewUI("Spell Panel", root);
			Set(panel, "_spellPanel", spell);
			Set(panel, "_spellName", NewText("Spell Name", spell));
			Set(panel, "_spellStrenght", NewText("Spell Strength", spell));
			Set(panel, "_spellIcon", NewImage("Spell Icon", spell));
			return panel;
		}

		static Material NewMaterial()
		{
			// Each call makes a new material from the "UI/Highlight" shader, so every animation
			// that receives one gets its own instance. Shader.Find gives null when the shader is
			// not included in the build.
			return new Material(Shader.Find("UI/Highlight"));
		}

		/// <summary>The summon popup: the summoned card flies from the effect's start to where the card template stands.</summary>
		public static SummonPopup NewSummonPopup(Transform displayer)
		{
			var root = Popups.NewPopupRoot("Summon Popup", displayer);
			var popup = root.gameObject.AddComponent<SummonPopup>();
			var cards = NewUI("Cards", root);
			// The card is a full info panel inside Cards, beside the Effect Start and Queue
			// markers.
			var card = NewCardInfoPanel("Card", cards);
			Set(card.gameObject.AddComponent<AnimateHighlightShader>(), "_material", NewMaterial());
			card.gameObject.AddComponent<Canvas>();
			Set(popup, "_card", (RectTransform)card.transform);
			// Effect Start sits 600 units below the centre of Cards, while Queue keeps its default
			// position.
			var start = NewUI("Effect Start", cards);
			start.anchoredPosition = new Vector2(0f, -600f);
			Set(popup, "_effectStartPosTransform", start);
			Set(popup, "_cardQuedPosTransform", NewUI("Queue", cards));
			Set(popup, "_sound", root.gameObject.AddComponent<AudioSource>());
			Set(popup, "_magicalBlackHole", NewUI("Black Hole", root));
			Set(popup, "_maxSpeed", 100000f);
			// The card lights up on its way and is plain when it lands.
			Set(popup, "_highlightCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
			Popups.NewCloseButton(popup);
			return popup;
		}

		/// <summary>The gold (and gems) summon of the shop.</summary>
		public static SummonScreen NewSummonScreen(Transform page, SummonPopup popup)
		{
			var screen = NewUI("Summon", page).gameObject.AddComponent<SummonScreen>();
			Set(screen, "_goldSummonAmount", NewText("Gold Cost", screen.transform));
			Set(screen, "_gemsSummonAmount", NewText("Gems Cost", screen.transform));
			var goldPanel = NewUI("Gold Summon", screen.transform);
			// The gold button sits inside Gold Summon, so hiding that panel hides the button too.
			// Gold Summon Disabled is a sibling, so it can show while the panel is hidden.
			NewButton("Gold Summon Button", goldPanel, screen, "GoldSummon");
			Set(screen, "_goldSummonPanel", goldPanel);
			Set(screen, "_goldSummonDisabled", NewUI("Gold Summon Disabled", screen.transform));
			NewButton("Gem Summon Button", screen.transform, screen, "GemSummon");
			Set(screen, "_summonPopup", popup);
			// Validating is parented to the popup, not to the screen, so it shows and hides with
			// the popup.
			Set(screen, "_validatingTx", NewText("Validating", popup.transform));
			return screen;
		}

		/// <summary>The evolution page: the card, and its level up, fusion and blockchain buttons.</summary>
		public static EvolutionScreen NewEvolutionScreen(RectTransform page)
		{
			var screen = page.gameObject.AddComponent<EvolutionScreen>();
			var fusion = page.gameObject.AddComponent<FusionAnimation>();
			// The screen, the spin and the fusion all share this one card. The screen shows it,
			// CardInfoAnimation runs on it for half a second with its own material, and
			// FusionAnimation gets its transform plus two position markers.
			var card = NewCardInfoPanel("Card", NewUI("Card Holder", page));
			var spin = card.gameObject.AddComponent<CardInfoAnimation>();
			Set(spin, "_sharedMaterial", NewMaterial());
			Set(spin, "_duration", 0.5f);
			Set(screen, "_cardInfo", card);
			Set(fusion, "_card", (RectTransform)card.transform);
			Set(fusion, "_cardPos1", NewUI("Card Position 1", page));
			Set(fusion, "_cardPos2", NewUI("Card Position 2", page));
			Set(fusion, "_sharedMaterial", NewMaterial());
			Set(fusion, "_fusionSound", page.gameObject.AddComponent<AudioSource>());
			Set(fusion, "_fusionParticles", NewUI("Fusion Particles", page).gameObject.AddComponent<ParticleSystem>());

			Set(screen, "_cost", NewText("Cost", page));
			Set(screen, "_resourceIcon", NewImage("Resource", page));
			// Each button calls the named EvolutionScreen method on click. The help button is
			// stored as its GameObject; the others are stored as Buttons.
			Set(screen, "_fuseButton", NewButton("Fuse Button", page, screen, "FuseCardAnimation"));
			Set(screen, "_upgradeButton", NewButton("Upgrade Button", page, screen, "LevelUpCardWithAnimation"));
			Set(screen, "_blockchainizeButton", NewButton("Blockchainize Button", page, screen, "BlockchainizeCardAction"));
			Set(screen, "_helpButton", NewButton("Help Button", page, screen, "BlockchainHelpButtonAction").gameObject);
			Set(screen, "_costPanel", NewUI("Cost Panel", page));
			Set(screen, "_notEnoughCrystals", NewUI("Not Enough Crystals", page));
			Set(screen, "_notEnoughGems", NewUI("Not Enough Gems", page));
			Set(screen, "_cardAtMaxMessage", NewText("Card At Max", page));
			Set(screen, "_blockchainizedCardCount", NewText("Blockchainized Count", page));
			Set(screen, "_blockchainizedCardTimeLeft", NewText("Blockchainized Time Left", page));
			var fuseCard = NewImage("Fuse Card", page);
			Set(screen, "_fuseCardImage", fuseCard);
			Set(screen, "_evolveCard", NewImage("Evolve Card", fuseCard.transform));
			return screen;
		}

		/// <summary>
		/// The team page: the team's four cards, the collection in pages with its page boxes, and the
		/// crystallize panel.
		/// </summary>
		public static TeamPage NewTeamPage(RectTransform page, EvolutionScreen evolution, MainScreen screen)
		{
			var team = page.gameObject.AddComponent<TeamPage>();
			var teamPanel = NewUI("Team Panel", page);
			// The four team cards are not set on the page one by one; they exist only as children
			// of the panel set as _teamPanel.
			for (int i = 0; i < 4; i++)
				NewCardSmallPanel("Team Card " + i, teamPanel);
			Set(team, "_teamPanel", teamPanel);
			Set(team, "_teamSpeed", NewUI("Team Speed", page).gameObject.AddComponent<TeamSpeed>());

			var crystallize = NewUI("Crystallize Panel", page);
			// The crystallize panel starts hidden. The Crystallize Button outside it calls
			// ToggleCrystallizePanel, and the confirm and select-commons buttons inside it show
			// only with it.
			crystallize.gameObject.SetActive(false);
			Set(team, "_crystallizePanel", crystallize);
			Set(team, "_crystallizeValue", NewText("Crystallize Value", crystallize));
			Set(team, "_crystallizeImages", new[] { NewUI("Crystals 1", crystallize), NewUI("Crystals 6", crystallize), NewUI("Crystals 21", crystallize), NewUI("Crystals 51", crystallize) });
			Set(team, "_cristalizePanelAnimator", crystallize.gameObject.AddComponent<Animator>());
			var crystallizeButton = NewButton("Crystallize Button", page, team, "ToggleCrystallizePanel");
			// NewButton adds no image, so an Image is added as this button's target graphic. Its
			// label is the "Text" child NewButton made, and passing true finds it even while
			// inactive.
			crystallizeButton.targetGraphic = crystallizeButton.gameObject.AddComponent<Image>();
			Set(team, "_crystallizeButtonText", crystallizeButton.GetComponentInChildren<Text>(true));
			Set(team, "_crystalizeButtonAnimator", crystallizeButton.gameObject.AddComponent<Animator>());
			Set(team, "_crystalizeParticleEffect", NewUI("Crystallize Particles", page).gameObject.AddComponent<ParticleSystem>());
			NewButton("Confirm Crystallize Button", crystallize, team, "Crystallize");
			NewButton("Select Commons Button", crystallize, team, "SelectAllCommonsLevel1");
			Set(team, "_teamReplacementFrame", NewUI("Team Replacement Frame", page));

			var boxes = NewUI("Boxes", page);
			// The row holds one 160 by 80 box template with a toggle and a label, a fifth of the
			// 800-wide row.
			boxes.sizeDelta = new Vector2(800f, 80f);
			var box = NewUI("Box", boxes);
			box.sizeDelta = new Vector2(160f, 80f);
			box.gameObject.AddComponent<Toggle>();
			NewText("Label", box);
			Set(team, "_boxesPanel", boxes);

			var scroll = NewUI("Collection", page).gameObject.AddComponent<ScrollRect>();
			var viewport = NewUI("Viewport", scroll.transform);
			viewport.sizeDelta = new Vector2(800f, 600f);
			viewport.pivot = new Vector2(0f, 0.5f);
			scroll.viewport = viewport;
			// The collection scrolls only sideways. Its viewport is 800 by 600, with the pivot on
			// the left edge.
			scroll.vertical = false;
			var content = NewUI("Content", viewport);
			// Content is anchored and pivoted at its top-left corner, so its size grows rightward
			// and downward from the viewport's top-left.
			content.anchorMin = content.anchorMax = content.pivot = new Vector2(0f, 1f);
			scroll.content = content;
			var grid = content.gameObject.AddComponent<ScrollGridContent>();
			var item = NewCardSmallPanel("Collection Card", null);
			item.GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 200f);
			Set(grid, "_itemPrefab", item.gameObject);
			Set(team, "_cardScrollContent", grid);

			// Only the buttons' labels are kept, so the page can rewrite their text. The clicks
			// call ToggleAdvancedView and SwitchCardsOrder.
			Set(team, "_viewModeBtnLabel", NewButton("View Mode Button", page, team, "ToggleAdvancedView").GetComponentInChildren<Text>(true));
			Set(team, "_cardsOrderBtnLabel", NewButton("Order Button", page, team, "SwitchCardsOrder").GetComponentInChildren<Text>(true));
			Set(team, "_animatedCardsContainer", NewUI("Animated Cards", page));
			// An opened card grows as it fades out.
			Set(team, "_cardOpenScaleCurve", AnimationCurve.Linear(0f, 1f, 1f, 1.5f));
			Set(team, "_evolutionPanel", evolution);
			// The event calls ShowPageByName with "Evolution Page", the same name MainScene gives
			// that page in NewPage.
			var open = new UnityEngine.Events.UnityEvent();
			open.AddPersistentListener(screen, "ShowPageByName", "Evolution Page");
			Set(team, "_openEvolutionPage", open);
			return team;
		}
	}
}
