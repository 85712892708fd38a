/*
 * Picks and describes the current starter quest from an AchievementsStatus. The quests run in a
 * fixed order: first two levels, then first four levels, then card upgrade. The current quest is
 * the first one that is not completed at level 0 or still has an unclaimed reward for level 0.
 * Descriptions and kinds are chosen by comparing the given achievement with the status's known
 * achievement objects.
 */
using System.Linq;
using UnityEngine;
using WelriTra.Data;

namespace WelriTra
{
    public static class StarterQuests
    {
        public static AchievementProgressClaimable CurrentStarterQuest(AchievementsStatus achievementsStatus)
        {
            AchievementProgressClaimable firstTwoLevels = achievementsStatus.CompleteFirstTwoLevelsAchievement;
            AchievementProgressClaimable firstFourLevels = achievementsStatus.CompleteFirstFourLevelsAchievement;
            AchievementProgressClaimable upgradeCard = achievementsStatus.UpgradeCardAchievement;

            // A quest stays current after completion until its level-0 reward is claimed. Level 1
            // with a pending reward for LevelPassed 0 still returns it; when all three are done
            // and claimed, the result is null.
            if (!IsCompleted(firstTwoLevels, 0) || IsPending(firstTwoLevels, 0))
                return firstTwoLevels;

            if (!IsCompleted(firstFourLevels, 0) || IsPending(firstFourLevels, 0))
                return firstFourLevels;

            if (!IsCompleted(upgradeCard, 0) || IsPending(upgradeCard, 0))
                return upgradeCard;

            return null;
        }

        public static bool IsCompleted(AchievementProgressClaimable achievement, int level)
        {
            // Level is compared strictly, so with level 0 an achievement counts as completed only
            // at Level 1 or higher.
            return achievement.Level > level;
        }

        public static bool IsPending(AchievementProgressClaimable achievement, int levelToClaim)
        {
            // A null reward list counts as nothing pending.
            if (achievement.PendingRewards == null)
                return false;

            return achievement.PendingRewards.Any(reward => reward.LevelPassed == levelToClaim);
        }

        public static AchievementProgressClaimable ClaimableStarterQuest(AchievementsStatus achievmentsStatus)
        {
            return null;
        }

        public static string GetDisplayName(AchievementsStatus achievementStatus, AchievementProgressClaimable achievement)
        {
            return Localisation.GetFormattedText("starterQuest_title");
        }

        public static string GetDescription(AchievementsStatus achievementStatus, AchievementProgressClaimable achievement)
        {
            // The comparison uses ==, so the argument must be one of the status's own achievement
            // objects; anything else falls through to the warning and an empty string.
            if (achievement == achievementStatus.CompleteFirstTwoLevelsAchievement)
                return Localisation.GetFormattedText("starterQuest_secondLevel_desc");

            if (achievement == achievementStatus.CompleteFirstFourLevelsAchievement)
                return Localisation.GetFormattedText("starterQuest_fourthLevel_desc");

            if (achievement == achievementStatus.UpgradeCardAchievement)
                return Localisation.GetFormattedText("starterQuest_upgradeCard_desc");

            if (achievement == achievementStatus.MountainMinersAchievement)
                return Localisation.GetFormattedText("starterQuest_weanara_desc");

            Debug.LogWarning("Couldn't find description for a starter quest.");
            return string.Empty;
        }

        public static AchievementKind GetKind(AchievementsStatus status, AchievementProgressClaimable progress)
        {
            if (progress == status.CompleteFirstTwoLevelsAchievement)
                return AchievementKind.CompleteFirstTwoLevels;

            if (progress == status.CompleteFirstFourLevelsAchievement)
                return AchievementKind.CompleteFirstFourLevels;

            if (progress == status.UpgradeCardAchievement)
                return AchievementKind.UpgradeCard;

            Debug.LogWarning("Couldn't find AchievementKind for a starter quest.");
            return AchievementKind.None;
        }
    }
}
