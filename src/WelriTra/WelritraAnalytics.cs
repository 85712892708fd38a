/*
 * Turns each measured game event into one Debug.Log line through Track, holding the event name and
 * its values.
 */
using UnityEngine;
using WelriTra.Data;

namespace WelriTra
{
	/// <summary>
	/// Game events worth measuring. No analytics service is wired in, so they are logged.
	/// </summary>
	public static class WelritraAnalytics
	{
		public static void CardSummoned(PlayerCardLevel card, int price)
		{
			Track("card_summoned", card, price);
		}

		public static void CardLeveledUp(PlayerCardLevel card, int price)
		{
			Track("card_leveled_up", card, price);
		}

		public static void CardsFused(PlayerCardLevel newCard, PlayerCardLevel burntCard)
		{
			Track("cards_fused", newCard, burntCard);
		}

		public static void LevelStart(Level level)
		{
			Track("level_start", LevelId(level));
		}

		public static void LevelLost(Level level, int waveNum, int turns)
		{
			Track("level_lost", LevelId(level), waveNum, turns);
		}

		public static void WaveWon(Level level, int waveNum, int turns)
		{
			Track("wave_won", LevelId(level), waveNum, turns);
		}

		public static void LevelWon(Level level, int turns, int earnedGold)
		{
			Track("level_won", LevelId(level), turns, earnedGold);
		}

		/// <summary>
		/// A null level is logged as level 0.
		/// </summary>
		static int LevelId(Level level)
		{
			return level == null ? 0 : level.Id;
		}

		/// <summary>
		/// string.Join writes each value's ToString, and a null value as empty text. For example,
		/// WaveWon with level 12, wave 3 and 7 turns logs "[Analytics] wave_won 12, 3, 7".
		/// </summary>
		static void Track(string eventName, params object[] values)
		{
			Debug.Log("[Analytics] " + eventName + " " + string.Join(", ", values));
		}
	}
}
