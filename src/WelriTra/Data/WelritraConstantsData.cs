/*
 * Game constants read from JSON: crystal earning tables, level-up costs, per-occurrence blockchain
 * costs and resources, and refill rates with defaults. The two getters look up an occurrence in
 * their table and fall back with a warning when it lies past the table's end.
 */
using System.Collections.Generic;
using Tools;
using WelriTra.Data;

namespace WelriTra.Data
{
    public class WelritraConstantsData
    {
        [JsonSerializable]
        public int[][][] crystallizeEarning;

        [JsonSerializable]
        public int[][] bcCrystallizeEarning;

        [JsonSerializable]
        public int[] levelUpCrystalsCost;

        [JsonSerializable]
        public int[] levelUpBlockchainCardCrystalsCost;

        [JsonSerializable]
        public ResourceType[] blockchainizeResourcePerOccurence;

        [JsonSerializable]
        public int[] blockchainizeCostPerOccurence;

        /// <summary>
        /// The initializer's value stays unless the deserializer sets this field.
        /// </summary>
        [JsonSerializableOptional]
        public int staminaRefillRate = 600;

        [JsonSerializableOptional]
        public int scoutsRefillRate = 10800;

        public int GetBlockchainCost(int occurence)
        {
            // Only the upper bound is checked; an occurrence past the end gives cost 0.
            if(occurence < blockchainizeCostPerOccurence.Length)
            {
                return blockchainizeCostPerOccurence[occurence];
            }
            UnityEngine.Debug.LogWarning("Game constants: undefined blockchain cost for occurence "+occurence);
            return 0;               

        }

        public ResourceType GetBlockchainResource(int occurence)
        {
            if (occurence < blockchainizeResourcePerOccurence.Length)
            {
                return blockchainizeResourcePerOccurence[occurence];
            }
            UnityEngine.Debug.LogWarning("Game constants: undefined blockchain cost resource for occurence " + occurence);
            // Occurrences past the end of the table fall back to Crystals.
            return ResourceType.Crystals; // default value  
        }
        
        public static WelritraConstantsData CreateFromJsonDict(Dictionary<string, object> jsonDict)
        {
            if (jsonDict == null || jsonDict.Count == 0)
            {
                return null;
            }

            WelritraConstantsData result = new WelritraConstantsData();
            JsonSerialization.DeserializeFlaggedProperties<WelritraConstantsData>(result, jsonDict, true);
            UnityEngine.Debug.Log("deserializing game constants: " + jsonDict);
            return result;
        }
    }
}
