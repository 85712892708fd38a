/*
 * Holds the player's account state as received from the server: currencies, stamina, scouts,
 * pending claims and timing fields. CreateFromJsonDict fills every property flagged with a JSON
 * attribute from a dictionary, and the optional ones may be missing. The Earn methods add only
 * non-negative amounts, and the TrySpend methods subtract only when the balance stays at or above
 * zero, reporting success as a bool. Time values are whole seconds since the Unix epoch in UTC,
 * measured against CurrentEpochTimestamp.
 */
using System.Collections.Generic;
using WelriTra.Data;
using UnityEngine;
using static Tools.JsonSerialization;

namespace WelriTra
{
    public class PlayerInfo
    {
        private int[] _completedLevels;

        [Tools.JsonSerializableOptional]
        public bool BlockchainizationEnabled;

        [Tools.JsonSerializableOptional]
        public int CardBlockchainizeMax;

        [Tools.JsonSerializableOptional]
        public int CardBlockchainizedCount;

        /// <summary>
        /// Epoch seconds, compared with CurrentEpochTimestamp by CardBlockchainizeRefillTimeLeft.
        /// </summary>
        [Tools.JsonSerializableOptional]
        public int CardBlockchainizeRefillTimestamp;

        [Tools.JsonSerializable]
        public int PlayerId { get; set; }

        [Tools.JsonSerializable]
        public int Gold { get; set; }

        [Tools.JsonSerializable]
        public int Gems { get; set; }

        [Tools.JsonSerializable]
        public int Crystals { get; set; }

        [Tools.JsonSerializable]
        public int[] CompletedLevels { get; set; }

        [Tools.JsonSerializable]
        public int Stamina { get; set; }

        [Tools.JsonSerializable]
        public int StaminaNextGain { get; set; }

        [Tools.JsonSerializable]
        public int MaxStamina { get; set; }

        /// <summary>
        /// Seconds until the refill timestamp; it turns negative once that moment has passed, e.g.
        /// a timestamp 90 seconds ahead gives 90.
        /// </summary>
        public float CardBlockchainizeRefillTimeLeft
        {
            get
            {
                Debug.Log(CardBlockchainizeRefillTimestamp);
                Debug.Log(System.DateTime.UtcNow.Second);
                return CardBlockchainizeRefillTimestamp - CurrentEpochTimestamp();
            }
        }

        [Tools.JsonSerializable]
        public bool DisplayAd { get; set; }

        [Tools.JsonSerializable]
        public int Scouts { get; set; }

        [Tools.JsonSerializable]
        public int ScoutsNextGain { get; set; }

        [Tools.JsonSerializable]
        public int MaxScouts { get; set; }

        [Tools.JsonSerializable]
        public int SummonGoldCost { get; set; }

        [Tools.JsonSerializable]
        public int SummonGemsCost { get; set; }

        [Tools.JsonSerializable]
        public int GameCardsVersion { get; set; }

        [Tools.JsonSerializable]
        public int MpVictoryGoldReward { get; set; }

        [Tools.JsonSerializableOptional]
        public TutorialProgressData TutorialProgression { get; set; }

        /// <summary>
        /// CreationTime carries no JSON flag, so it records when this object was built on the
        /// client.
        /// </summary>
        public PlayerInfo()
        {
            CreationTime = System.DateTime.UtcNow;
        }

        //   This is private to match deserialization conventions
        [Tools.JsonSerializableOptional]
        public int PendingAchievementClaims
        {
            get
            {
                return _pendingAchievemetnClaims;
            }

            private set
            {
                // A negative server value is logged and stored as 0, so PendingClaimables never
                // sums a negative count.
                if (value < 0)
                {
                    Debug.LogWarning("PendingAchievementClaims defaulted to 0 due to server value of: " + value);
                    _pendingAchievemetnClaims = 0;
                }
                else
                {
                    _pendingAchievemetnClaims = value;
                }
            }
        }

        private int _pendingAchievemetnClaims = 0;

        [Tools.JsonSerializableOptional]
        public int PendingQuestClaims
        {
            get
            {
                return _pendingQuestClaims;
            }

            private set
            {
                if (value < 0)
                {
                    Debug.LogWarning("PendingQuestClaims defaulted to 0 due to server value of: " + value);
                    _pendingQuestClaims = 0;
                }
                else
                {
                    _pendingQuestClaims = value;
                }
            }
        }

        private int _pendingQuestClaims = 0;

        public int PendingClaimables
        {
            get
            {
                // Total of quest and achievement claims, each already clamped to at least 0.
                return PendingQuestClaims + PendingAchievementClaims;
            }
        }

        [Tools.JsonSerializableOptional]
        public bool WalletLinked { get; set; }

        [Tools.JsonSerializableOptional]
        public bool IsDebug { get; set; }
        public System.DateTime CreationTime { get; set; }

        /// <summary>
        /// Negative amounts count as 0, so earning never lowers the balance; e.g. Gold 100 with
        /// EarnGold(-5) stays 100. Returns the new balance.
        /// </summary>
        public int EarnGold(int amount)
        {
            amount = Mathf.Max(0, amount);
            Gold = amount + Gold;
            return Gold;
        }

        public int EarnGems(int amount)
        {
            amount = Mathf.Max(0, amount);
            Gems = amount + Gems;
            return Gems;
        }

        public int EarnCrystals(int amount)
        {
            Crystals = Mathf.Max(0, amount) + Crystals;
            return Crystals;
        }

        /// <summary>
        /// Negative amounts count as 0 and always succeed without change; otherwise the balance is
        /// left untouched when short, e.g. Gold 50, spend 80 returns false.
        /// </summary>
        public bool TrySpendGold(int amount)
        {
            amount = Mathf.Max(0, amount);
            bool enoughGold = Gold - amount >= 0;
            if (enoughGold)
            {
                Gold -= amount;
            }
            return enoughGold;
        }

        public bool TrySpendGems(int amount)
        {
            amount = Mathf.Max(0, amount);
            bool enoughJewels = Gems - amount >= 0;
            if (enoughJewels)
            {
                Gems -= amount;
            }
            return enoughJewels;
        }

        public bool TrySpendCrystals(int amount)
        {
            amount = Mathf.Max(0, amount);
            bool enoughCrystals = Crystals - amount >= 0;
            if (enoughCrystals)
            {
                Crystals -= amount;
            }
            return enoughCrystals;
        }

        public bool TrySpendStamina(int amount)
        {
            amount = Mathf.Max(0, amount);
            bool enoughStamina = Stamina - amount >= 0;
            if (enoughStamina)
            {
                Stamina -= amount;
            }
            return enoughStamina;
        }

        /// <summary>
        /// Uses exactly one scout, failing when none are left.
        /// </summary>
        public bool TryUseScout()
        {
            bool hasScout = Scouts > 0;
            if (hasScout)
            {
                Scouts--;
            }
            return hasScout;
        }

        public override string ToString()
        {
            return
                "gld:" + Gold +
                ",gms:" + Gems +
                ",cry:" + Crystals +
                ",sta:" + Stamina +
                ",sco:" + Scouts;
        }

        private static string TimestampToString(int timestamp)
        {
            System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
            dateTime = dateTime.AddSeconds(timestamp).ToLocalTime();
            return DateTimeToString(dateTime);
        }

        private static string DateTimeToString(System.DateTime dateTime)
        {
            return dateTime.ToString(System.Globalization.CultureInfo.InvariantCulture).Replace(' ', '_').Replace('/', '-');
        }

        private static System.DateTime StringToDateTime(string dateTime)
        {
            return System.DateTime.Parse(dateTime.Replace('_', ' ').Replace('-', '/'), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A null or empty dictionary yields null rather than an empty PlayerInfo, so callers must
        /// handle null.
        /// </summary>
        public static PlayerInfo CreateFromJsonDict(Dictionary<string, object> jsonDict)
        {
            if (jsonDict == null || jsonDict.Count == 0)
            {
                return null;
            }

            PlayerInfo playerInfo = new PlayerInfo();
            DeserializeFlaggedProperties(playerInfo, jsonDict, true);
            return playerInfo;
        }

        /// <summary>
        /// Unlike the TrySpend methods, the amount is not clamped, so a negative amount is always
        /// affordable; unsupported resource types log an error and return false.
        /// </summary>
        public bool CanAfford(ResourceType resource, int amount)
        {
            switch (resource)
            {
                case ResourceType.Gold:
                    return amount <= Gold;
                case ResourceType.Gems:
                    return amount <= Gems;
                case ResourceType.Crystals:
                    return amount <= Crystals;
                case ResourceType.Stamina:
                    return amount <= Stamina;
                default:
                    Debug.LogErrorFormat("PlayerInfo.CanAfford: Resource of type {0} not supported!", resource);
                    return false;
            }
        }

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC, with the fraction truncated by the int cast.
        /// </summary>
        public static int CurrentEpochTimestamp()
        {
            System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            return (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;
        }
    }
}
