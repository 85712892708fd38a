/*
 * Maps card stats to sprites through serialized pairs. The first matching entry wins, and a
 * missing one logs a warning and returns null.
 */
namespace WelriTra {
	using System;
	using System.Linq;
	using WelriTra.Data;
	using UnityEngine;

	public class StatsGuiData : ScriptableObject {
		[SerializeField]
		private StatSprite[] _sprites;

		public Sprite GetSprite(CardStat stat) {
			Sprite ret = null;
			StatSprite statSprite = _sprites.FirstOrDefault(ss => ss.Stat == stat);
			if (statSprite != null) {
				ret = statSprite.Sprite;
			} else {
				Debug.LogWarning("Missing sprite for stat " + stat);
			}
			return ret;
		}

		[Serializable]
		private class StatSprite {
			/// <summary>
			/// New entries in the inspector start as Health.
			/// </summary>
			public CardStat Stat = CardStat.Health;
			public Sprite Sprite;
		}
	}
}
