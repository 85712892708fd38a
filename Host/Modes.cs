// The other ways to battle, in the Main scene: the raid page (two scouted opponents), the duel popup
// (the opponents list) and the infinity page (an endless level built from the server's settings).
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelriTra;
using static Host.Cards;
using static Host.Scenes;

namespace Host
{
	/// <summary>
	/// Static builders that add the battle-mode components to existing scene objects and wire their
	/// children and buttons. No state is kept between calls.
	/// </summary>
	public static class Modes
	{
		/// <summary>The duels' popup: the player's rank, its next rewards and the opponents to fight.</summary>
		public static PvpPopup NewPvpPopup(Transform displayer)
		{
			// The root is made under the displayer, so NewPopupRoot creates it as an inactive
			// scene object rather than as a prefab.
			var root = Popups.NewPopupRoot("Pvp Popup", displayer);
			var popup = root.gameObject.AddComponent<PvpPopup>();
			// Passing true marks this bar as the duel score rather than experience.
			// NewScoreProgress stores the flag in the component's _isPvp field.
			popup._pvpRank = NewScoreProgress("Pvp Rank", root, true);
			popup._rewardDisplay = NewUI("Next Rewards", root).gameObject.AddComponent<RewardDisplay>();
			Set(popup._rewardDisplay, "_value", NewText("Value", popup._rewardDisplay.transform));
			Set(popup._rewardDisplay, "_image", NewImage("Image", popup._rewardDisplay.transform));
			popup._loadingMessage = NewText("Loading", root).transform;
			popup._opponentContainer = NewUI("Opponents", root);
			// Three opponent panels are built, named "Duel Opponent 0" to "Duel Opponent 2". Each
			// panel has its own fight button that calls StartBattle on that panel.
			for (int i = 0; i < 3; i++)
			{
				var panel = NewUI("Duel Opponent " + i, popup._opponentContainer).gameObject.AddComponent<PvpOpponentPanel>();
				// Each text child is named after its field without the leading underscore, so
				// "_boostText" gets a child named "boostText".
				foreach (var text in new[] { "_name", "_boostText", "_gold", "_rank" })
					Set(panel, text, NewText(text.TrimStart('_'), panel.transform));
				// The two rule slots get indices 0 and 1, one for each level rule field.
				Set(panel, "_levelRule1", Map.NewRuleSlot(panel.transform, 0));
				Set(panel, "_levelRule2", Map.NewRuleSlot(panel.transform, 1));
				NewButton("Fight Button", panel.transform, panel, "StartBattle");
			}
			popup._scoutPanel = NewUI("Scout Panel", root);
			// The empty-slot display sits on the scout panel itself. It is handed the scout
			// counter and the "No Opponent" text as game objects, not as components.
			var emptySlot = popup._scoutPanel.gameObject.AddComponent<PvpEmptySlotDisplay>();
			var counter = NewUI("Scout Counter", popup._scoutPanel);
			Set(counter.gameObject.AddComponent<ScoutCountDisplay>(), "_text", NewText("Text", counter));
			Set(emptySlot, "_scoutCouterGroup", counter.gameObject);
			Set(emptySlot, "_noOpponentAvaliable", NewText("No Opponent", popup._scoutPanel).gameObject);
			// The close button is added after the other children, so as the last sibling it draws
			// over them.
			Popups.NewCloseButton(popup);
			return popup;
		}

		/// <summary>The raid page: the scouts left, the time to the next one, and the two opponents to raid.</summary>
		public static void NewMultiplayerPage(RectTransform page, PvpPopup pvpPopup)
		{
			var screen = page.gameObject.AddComponent<MultiplayerScreen>();
			Set(screen, "_scoutCounter", NewText("Scouts", page));
			Set(screen, "_countdownTimer", NewText("Countdown", page));
			var timer = NewUI("Scout Timer", page).gameObject.AddComponent<ScoutTimerDisplay>();
			Set(timer, "_text", NewText("Text", timer.transform));
			Set(screen, "_pvpProgress", NewScoreProgress("Pvp Progress", page, true));
			Set(screen, "_loadingPanel", NewUI("Loading Panel", page));
			// i counts from 1 because it does two jobs. It builds the field names
			// ("_opponent1Name", "_gold1Amount", then the same with 2), and it is the argument the
			// raid button passes to Play.
			for (int i = 1; i <= 2; i++)
			{
				var slot = NewUI("Raid Opponent " + i, page);
				Set(screen, "_opponent" + i + "Name", NewText("Name", slot));
				Set(screen, "_gold" + i + "Amount", NewText("Gold", slot));
				// The button is made with no target, then its click is bound to screen.Play with
				// the slot number, so the second raid button calls Play(2).
				NewButton("Raid Button", slot, null, null).onClick.AddPersistentListener(screen, "Play", i);
			}
			// This button opens the duel popup passed in, so that popup has to be built before
			// this page.
			NewButton("Duels Button", page, pvpPopup, "ShowPopup");
		}

		/// <summary>The infinity page: the level's gold rule, its stamina cost and the battle button.</summary>
		public static void NewInfinityPage(RectTransform page)
		{
			var screen = page.gameObject.AddComponent<InfinityScreen>();
			var wait = NewUI("Please Wait", page);
			NewText("Text", wait);
			Set(screen, "_pleaseWaitUI", wait);
			var info = NewUI("Level Info", page);
			Set(screen, "_levelInfoPanel", info);
			Set(screen, "_goldMessage", NewText("Gold Rule", info));
			Set(screen, "_staminaCost", NewText("Stamina Cost", info));
			var battle = NewButton("Battle Button", info, screen, "PlayLevel");
			// The Image gives the button a target graphic to tint. A Button with no target graphic
			// shows no colour change between its states.
			battle.targetGraphic = battle.gameObject.AddComponent<Image>();
			battle.gameObject.AddComponent<CanvasGroup>();
			Set(screen, "_battleButton", battle);
			Set(screen, "_warningStamina", NewUI("Warning Stamina", page));
			Set(screen, "_warningTeam", NewUI("Warning Team", page));
		}

		/// <summary>
		/// This builder is shared with the player page, which uses it for both the experience bar
		/// (pvp false) and the duel bar (pvp true).
		/// </summary>
		internal static ScoreProgress NewScoreProgress(string name, Transform parent, bool pvp)
		{
			var progress = NewUI(name, parent).gameObject.AddComponent<ScoreProgress>();
			Set(progress, "_isPvp", pvp);
			Set(progress, "_level", NewText("Level", progress.transform));
			Set(progress, "_progressionBar", NewImage("Bar", progress.transform));
			Set(progress, "_progressValue", NewText("Progress", progress.transform));
			Set(progress, "_rewardValue", NewText("Reward", progress.transform));
			return progress;
		}
	}
}
