namespace WelriTra {
	using System.Linq;
	using WelriTra.Data;
	using UnityEngine;

	#region WelriTra.Map
	public static class MapUtility {

		public static Level GetLevelFromId(int id) {
			// Searches every level of every star of every campaign; returns null when no level has
			// that id.
			return ServerConnection.Map.Campaigns
				.SelectMany(c => c.Stars
				.SelectMany(s => s.Levels))
				.FirstOrDefault(l => l.Id == id);
		}

		public static bool IsLevelCompleted(Level level) {
			return ServerConnection.PlayerInfo.CompletedLevels.Contains(level.Id);
		}

		/// <summary> Returns a bool indicating if every level of the star is completed </summary>
		public static bool IsCompleted(this CampaignStar star) {
			// A star with no levels counts as completed.
			return star.Levels.All(IsCompleted);
		}

		/// <summary> Returns a bool indicating if the level is completed </summary>
		public static bool IsCompleted(this Level level) {
			return MapUtility.IsLevelCompleted(level);
		}

		public static int GetLevelIndex(Level level) {
			return level.GetStar().Levels.IndexOf(level);
		}

		/// <summary> Extension function to get index of level in a star </summary>
		public static int GetIndex(this Level level) {
			return GetLevelIndex(level);
		}

		/// <summary> Extension function that returns a campaign of this level </summary>
		public static Campaign GetCampaign(this Level level) {
			return ServerConnection.Map.Campaigns
			.FirstOrDefault(c => c.Stars.Contains(level.GetStar()));
		}

		/// <summary> Extension function to get a star in which the level belongs </summary>
		public static CampaignStar GetStar(this Level level) {
			if (level == null) { return null; }
			return ServerConnection.Map.Campaigns
				.SelectMany(c => c.Stars)
				.FirstOrDefault(star => star.Levels.Contains(level));
		}

		/// <summary> Extension function to get index of a star in a campaign </summary>
		public static int GetStarIndex(this CampaignStar star) {
			if (star == null) { return -1; }
			var campaign = ServerConnection.Map.Campaigns.FirstOrDefault(c => c.Stars.Contains(star));
			// Assumes the star belongs to a campaign on the map; otherwise campaign is null and
			// this line throws.
			return campaign.Stars.IndexOf(star);
		}

		public static int GetCampaignIndex(Campaign campaign) {
			return ServerConnection.Map.Campaigns.IndexOf(c => c.Id == campaign.Id);
		}

		/// <summary> Get the first uncompleted level in a campaign </summary>
		public static Level FirstUncompletedLevelForCampaign(Campaign campaign) {
			var levelsCompletedByPlayer = ServerConnection.PlayerInfo.CompletedLevels;

			foreach(var star in campaign.Stars) {
				foreach(var level in star.Levels) {
					// Levels are checked in map order, so the first gap wins even if later levels
					// are done.
					if (!levelsCompletedByPlayer.Contains(level.Id)) { return level; }
				}
			}

			// campaign completed
			return null;
		}

		public static Campaign FindLastUnlockedCampaign() {
			var campaign = ServerConnection.Map.Campaigns
				.FirstOrDefault(c => MapUtility.GetStarIndex(MapUtility.FirstUncompletedLevelForCampaign(c).GetStar()) == 0);
			return campaign ?? ServerConnection.Map.Campaigns.LastOrDefault(); // last one was selected
		}

		public static Level.Rule[] GetRulesForLevel(Level level) {
			// Positive ids are replaced by the map's own level object; id -1 is a level not on the
			// map and keeps its own rules.
			if (level.Id >= 0) { level = MapUtility.GetLevelFromId(level.Id); }

			Level.Rule[] rules = new Level.Rule[0];

			if (level == null) {
				Debug.LogWarning("Level was null, returning empty set of rules");
			} else if (level.Id >= 0) {
				// Walks back from this level to the start of its star, so a level without rules
				// inherits them from the nearest earlier level that has some. E.g. index 3 looks
				// at levels 3, 2, 1, 0.
				var levels = level.GetStar().Levels.Take(1 + level.GetIndex()).Reverse().ToArray();
				if (levels == null || levels.Count() == 0) {
					rules = new Level.Rule[0];
				} else {
					var levelWithRules = levels.FirstOrDefault(l => l.Rules != null && l.Rules.Count > 0);
					rules = levelWithRules != null ? levelWithRules.Rules.ToArray() : new Level.Rule[0];
				}
			} else if (level.Id == Level.IdForMultiplayerLevel) {
				rules = level.Rules.ToArray();
			}
			return rules;
		}

		/// <summary> 
		/// Since the server forbids playing in levels past the current star, the total amount of star you've
		/// obtained won't reflect the true star count retrived by counting individual star objects on the map.
		/// This function computes the count of star a player can apprently see before having unlocked a next star
		/// </summary>
		public static int GetCompletedStarsCount() {
			int count = 0;

			// we go through both campaigns to sum up the amount of completed stars
			// locked stars are not taken into consideration even if the user has the right to progress there
			foreach(var campaign in ServerConnection.Map.Campaigns) {
				foreach (var star in campaign.Stars) {
					if (star.IsCompleted()) {
						++count;
					} else {
						// Stops at the first incomplete star, since later stars cannot be played
						// before it.
						break;
					}
				}

				var firstStar = campaign.Stars.FirstOrDefault();
				// break from the second campaign too if one star in the first isn't completed
				if ( firstStar == null  || !firstStar.IsCompleted() ) { break; }
			}

			return count;
		}

		/// <summary> return bool indicating if raid is unlocked </summary>
		public static bool IsRaidUnlocked() {
			// Raids open once the first star of the campaign at index 2 is completed.
			var campaign = ServerConnection.Map.Campaigns.GetItemOrNull(2);
			return campaign != null && campaign.Stars.First().IsCompleted();
		}

		/// <summary> 
		/// Special case when we finished last level of first star, this function returns true - so that 
		/// UI can animate heading from Campaign menu to raid menu
		/// </summary>
		public static bool FinishedLastLevelInFirstStar() {
			var lastPlayedLevel = GetLevelFromId(CampaignPanel.LastPlayedLevelId);
			if (lastPlayedLevel == null) { return false; }

			var starLevelCount = lastPlayedLevel.GetStar().Levels.Count;
			// True only for the last level of a campaign's first star, once that level is
			// completed.
			return lastPlayedLevel.GetStar().GetStarIndex() == 0 && 
							lastPlayedLevel.GetIndex() == starLevelCount - 1 &&
							lastPlayedLevel.IsCompleted();
		}
	}
	#endregion
}
