/*
 * Describes achievement and reward data as it comes back from the server, filled through
 * Tools.JsonSerialization. Each property carries JsonSerializable or JsonSerializableOptional; a
 * few pass an explicit key name such as "value" or "card_type". Setters are private, so these
 * objects are only filled by that serializer and are read-only to the rest of the game.
 * AchievementsStatus holds one progress entry per achievement and can only be built through
 * CreateFromJsonDict. AchievementProgress holds the level, points and next rewards.
 * AchievementProgressClaimable adds the maximum level and any pending ClaimableReward entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tools;

namespace WelriTra.Data
{
	/// <summary>
	/// One reward item. Its type decides which of the optional fields carry the amount.
	/// </summary>
	public class Reward
	{
		[JsonSerializable]
		public RewardType Type { get; private set; }

		[JsonSerializableOptional("value")]
		public int value { get; private set; }

		[JsonSerializableOptional("card_type")]
		public CardRewardType CardType { get; private set; }

		[JsonSerializableOptional]
		public int OwnedCardId { get; private set; }

		[JsonSerializableOptional]
		public int ResourceAmount { get; private set; }

		[JsonSerializableOptional]
		public ResourceType ResourceType { get; private set; }

		/// <summary>
		/// Resource rewards keep their amount in ResourceAmount and other types keep it in value.
		/// Callers should read this property rather than either field. Example: a Resource reward
		/// with ResourceAmount 50 returns 50 even if value is 0.
		/// </summary>
		public int Value
		{
			get
			{
				if (Type == RewardType.Resource)
				{
					return ResourceAmount;
				}

				return value;
			}
		}
	}

	/// <summary>
	/// A reward the player has earned but not yet taken, with the achievement or level that earned
	/// it.
	/// </summary>
	public class ClaimableReward
	{
		[JsonSerializableOptional]
		public string Achievement { get; private set; }

		[JsonSerializableOptional]
		public int LevelPassed { get; private set; }

		[JsonSerializable]
		public ReadOnlyCollection<Reward> Rewards { get; private set; }

		[JsonSerializableOptional]
		public int Limit { get; private set; }

		[JsonSerializableOptional]
		public int PointsLeft { get; private set; }

		[JsonSerializableOptional]
		public bool LostRank { get; private set; }
	}

	/// <summary>
	/// Optional per-achievement claimable progress; any entry missing from the JSON stays null.
	/// </summary>
	public class AchievementsReward
	{
		[JsonSerializableOptional]
		public ClaimableReward ExperienceAchievement { get; private set; }

		[JsonSerializableOptional]
		public ClaimableReward PvpExperienceAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable QuestsAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable CrystallizeAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable FusionAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable LairAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable BlockchainAchievement { get; private set; }
	}

	/// <summary>
	/// Level and point progress for a single achievement. ToString is meant for logging it.
	/// </summary>
	public class AchievementProgress
	{
		[JsonSerializable]
		public int Level { get; private set; }

		[JsonSerializable]
		public int Points { get; private set; }

		[JsonSerializableOptional]
		public int CurrentLimit { get; private set; }

		[JsonSerializableOptional]
		public int PreviousLimit { get; private set; }

		[JsonSerializableOptional]
		public int LastLevelClaimed { get; private set; }

		[JsonSerializable]
		public ReadOnlyCollection<Reward> NextRewards { get; private set; }

		public override string ToString()
		{
			// NextRewards prints as its collection type name, not as the individual rewards.
			return string.Format("[AchievementProgress: Level={0}, Points={1}, CurrentLimit={2}, PreviousLimit={3}, LastLevelClaimed={4}, NextRewards={5}]", Level, Points, CurrentLimit, PreviousLimit, LastLevelClaimed, NextRewards);
		}
	}

	public class AchievementProgressClaimable : AchievementProgress
	{
		[JsonSerializable]
		public int LevelMax { get; private set; }

		[JsonSerializableOptional]
		public ReadOnlyCollection<ClaimableReward> PendingRewards { get; private set; }
	}

	/// <summary>
	/// The private constructor forces all creation through CreateFromJsonDict.
	/// </summary>
	public class AchievementsStatus
	{
		private AchievementsStatus()
		{
		}

		[JsonSerializable]
		public AchievementProgress ExperienceAchievement { get; private set; }

		[JsonSerializable]
		public AchievementProgress PvpExperienceAchievement { get; private set; }

		[JsonSerializable]
		public AchievementProgressClaimable QuestsAchievement { get; private set; }

		[JsonSerializable]
		public AchievementProgressClaimable CrystallizeAchievement { get; private set; }

		[JsonSerializable]
		public AchievementProgressClaimable FusionAchievement { get; private set; }

		[JsonSerializable]
		public AchievementProgressClaimable LairAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable BlockchainAchievement { get; private set; }

		[JsonSerializable]
		public AchievementProgressClaimable MountainMinersAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable AskianAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable TownsOfTradeAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable MechAndMagicAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable CompleteFirstTwoLevelsAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable CompleteFirstFourLevelsAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable CompleteFirstSixLevelsAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable UpgradeCardAchievement { get; private set; }

		[JsonSerializableOptional]
		public AchievementProgressClaimable FuseTwoCardsAchievement { get; private set; }

		/// <summary>
		/// Returns null only for a null dictionary. An empty one still yields an object, and
		/// properties it lacks stay null.
		/// </summary>
		public static AchievementsStatus CreateFromJsonDict(Dictionary<string, object> jsonDict)
		{
			if ((jsonDict == null))
			{
				return null;
			}

			var data = new AchievementsStatus();

			JsonSerialization.DeserializeFlaggedProperties(data, jsonDict, true);

			return data;
		}
	}
}
