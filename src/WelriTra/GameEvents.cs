/*
 * Raises static game-wide events through one Trigger method per event. Events without arguments go
 * through Raise, so triggering one that has no subscriber does nothing. Being static, the events
 * keep their handlers until each one is removed, including across scene loads.
 */
using System;

namespace WelriTra
{
	/// <summary>
	/// Game-wide notifications: pages and popups opened or closed, battle progress, spells and card
	/// actions. The tutorial listens to them to move through its sequences.
	/// </summary>
	public static class GameEvents
	{
		#region Pages
		public static event Action MapPageOpened;
		public static event Action ShopCardPageOpened;
		public static event Action PlayerPageOpened;
		public static event Action TeamPageOpened;
		public static event Action EvolutionPageOpened;

		public static void TriggerMapPageOpened() { Raise(MapPageOpened); }
		public static void TriggerShopCardPageOpened() { Raise(ShopCardPageOpened); }
		public static void TriggerPlayerPageOpened() { Raise(PlayerPageOpened); }
		public static void TriggerTeamPageOpened() { Raise(TeamPageOpened); }
		public static void TriggerEvolutionPageOpened() { Raise(EvolutionPageOpened); }
		#endregion

		#region Battle
		public static event Action<int> LevelStarted;
		public static event Action<int> NewWave;
		public static event Action WaveWon;
		public static event Action LevelWon;
		public static event Action LevelLost;
		public static event Action SpellCast;
		public static event Action SpellActivated;

		/// <summary>
		/// Events with an argument are raised inline with their own null check, since Raise only
		/// takes a parameterless Action.
		/// </summary>
		public static void TriggerLevelStarted(int levelId) { if (LevelStarted != null) LevelStarted(levelId); }
		/// <summary>
		/// The event this raises is NewWave, not one named after the method.
		/// </summary>
		public static void TriggerWaveStarted(int waveIndex) { if (NewWave != null) NewWave(waveIndex); }
		public static void TriggerWaveWon() { Raise(WaveWon); }
		public static void TriggerLevelWon() { Raise(LevelWon); }
		public static void TriggerLevelLost() { Raise(LevelLost); }
		public static void TriggerSpellCast() { Raise(SpellCast); }
		public static void TriggerSpellActivated() { Raise(SpellActivated); }
		#endregion

		#region Popups
		/// <summary>
		/// This is the only popup event whose handlers receive the popup itself.
		/// </summary>
		public static event Action<CampaignPanel> CampaignPopupOpened;
		public static event Action QuestPopupOpened;
		public static event Action AchievPopupOpened;
		public static event Action RewardPopupClosed;
		public static event Action SummonPopupClosed;
		public static event Action RoadblockPopupClosed;

		/// <summary>
		/// Sends the opened event of the popup's kind; popups of other kinds send nothing.
		/// </summary>
		public static void TriggerPopupOpened(Popup popup)
		{
			// The checks run in order, so a popup that is of more than one of these kinds raises
			// only the first matching event.
			if (popup is CampaignPanel)
			{
				if (CampaignPopupOpened != null) CampaignPopupOpened((CampaignPanel)popup);
			}
			else if (popup is QuestPanel)
				Raise(QuestPopupOpened);
			else if (popup is AchievementInfoPopup)
				Raise(AchievPopupOpened);
		}

		/// <summary>
		/// Sends the closed event of the popup's kind; the popup may be null.
		/// </summary>
		public static void TriggerPopupClosed(Popup popup)
		{
			// A null popup matches no 'is' test, so it raises nothing instead of throwing.
			if (popup is PopupCurrencyReward)
				Raise(RewardPopupClosed);
			else if (popup is SummonPopup)
				Raise(SummonPopupClosed);
		}

		public static void TriggerRoadblockPopupClosed() { Raise(RoadblockPopupClosed); }
		#endregion

		#region Cards
		public static event Action<int> CardSelectedForCrystalise;
		public static event Action CardSelected;
		public static event Action CardSwapped;
		public static event Action CardLeveledUp;

		public static void TriggerCardSelectedForCrystalise(int selectedCount) { if (CardSelectedForCrystalise != null) CardSelectedForCrystalise(selectedCount); }
		public static void TriggerCardSelected() { Raise(CardSelected); }
		public static void TriggerCardSwapped() { Raise(CardSwapped); }
		public static void TriggerCardLeveledUp() { Raise(CardLeveledUp); }
		#endregion

		/// <summary>
		/// The event's delegate is read once into the parameter, so the null check and the call use
		/// the same delegate even if a handler is removed between them.
		/// </summary>
		static void Raise(Action handler)
		{
			if (handler != null)
				handler();
		}
	}
}
