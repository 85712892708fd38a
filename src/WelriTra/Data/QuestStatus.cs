/*
 * Holds the state of one quest as read from JSON, including its objective, next reward, points and
 * whether it can be claimed. Instances come only from CreateFromJsonDict, which returns null for a
 * null or empty dictionary and otherwise fills the flagged properties.
 */
using System.Collections.Generic;
using Tools;

namespace WelriTra.Data
{
    public class QuestStatus
    {
        #region Properties

        [JsonSerializable]
        public string Name { get; private set; }

        [JsonSerializable]
        public QuestObjective Objective { get; private set; }

        /// <summary>
        /// Read from the "next_reward" key rather than the property name.
        /// </summary>
        [JsonSerializable("next_reward")]
        public Reward Reward { get; private set; }

        [JsonSerializable]
        public int Points { get; private set; }

        [JsonSerializable]
        public int CurrentLimit { get; private set; }

        [JsonSerializable]
        public bool Claimable { get; private set; }

        #endregion Properties

        #region Methods

        private QuestStatus()
        { }

        #endregion Methods

        #region Static methods

        public static QuestStatus CreateFromJsonDict(Dictionary<string, object> jsonDict)
        {
            if (jsonDict == null || jsonDict.Count == 0)
            {
                return null;
            }

            QuestStatus result = new QuestStatus();
            JsonSerialization.DeserializeFlaggedProperties<QuestStatus>(result, jsonDict, true);
            // The result isn't checked for validity.
            return result;
        }

        #endregion Static methods
    }
}
