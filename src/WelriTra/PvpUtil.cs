using UnityEngine;

namespace WelriTra
{
	/// <summary>
	/// Turns PvP rank and boost values into localised display text. Each lookup builds a
	/// Localisation key and uses a fallback when the key is missing.
	/// </summary>
	public static class PvpUtil
	{
		private const string pvpRankKeyPrefix = "gamevoc_pvp_rank_";
		private const string pvpRankKeySuffix = "_abbrev";
		private const string boostKeyPrefix = "gamevoc_boost_";

		private const float boostStep = 0.4f;
		private const float lastBoostStep = 3.6f;

		public static string GetPvpRankString(int rankLevel)
		{
			// Rank levels start at 0 and displayed ranks start at 1. Level 0 looks up
			// "gamevoc_pvp_rank_1_abbrev" and falls back to the plain number 1.
			int rank = rankLevel + 1;

			string key = pvpRankKeyPrefix + rank + pvpRankKeySuffix;

			if(Localisation.HasKey(key))
			{
				return Localisation.GetFormattedText(key);
			}
			else
			{
				return Localisation.Number(rank);
			}
		}

		public static string GetBoostString(float boostAmount)
		{
			if(boostAmount == 0)
			{
				return string.Empty;
			}

			// Rounds up to the next multiple of 0.4; values within 0.001 above a multiple keep it.
			// Example: 0.5 has remainder 0.1, so it becomes 0.5 + 0.4 - 0.1 = 0.8; exactly 0.8
			// stays 0.8.
			float rounded = boostAmount % boostStep > 0.001f
				? boostAmount + boostStep - (boostAmount % boostStep)
				: boostAmount;

			// Example: 5.0 rounds up to 5.2 and is capped here at 3.6.
			if(rounded > lastBoostStep)
			{
				rounded = lastBoostStep;
			}

			// Tenths padded to two digits: 0.8 gives "08" and 3.6 gives "36", so the keys read
			// "gamevoc_boost_08" and so on.
			string tenths = Mathf.RoundToInt(rounded * 10).ToString("00");

			string key = boostKeyPrefix + tenths;

			if(Localisation.HasKey(key))
			{
				return Localisation.GetFormattedText(key);
			}
			else
			{
				Debug.LogErrorFormat("No key for boost {0} (seaching for key '{1}').", boostAmount, key);

				return "Boost";
			}
		}
	}
}
