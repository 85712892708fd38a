/*
 * Builds a server notification from a JSON dictionary: CreateFromJsonDict fills the flagged
 * properties through JsonSerialization. The private constructor makes that method the only way to
 * create one from outside the class.
 */
using System.Collections.Generic;
using Tools;

namespace WelriTra.Data
{
    /// <summary>
    /// A notification the server keeps for the player: messages to show, rewards to claim, or the
    /// end of a leaderboard season.
    /// </summary>
    public class ServerNotification
    {
        #region Properties

        [JsonSerializable]
        public int Id { get; private set; }

        [JsonSerializable]
        public NotificationType Type { get; private set; }

        [JsonSerializableOptional]
        public PopupData[] Messages { get; private set; }

        [JsonSerializableOptional]
        public Reward[] Rewards { get; private set; }

        [JsonSerializableOptional]
        public int LeaderboardRank { get; private set; }

        [JsonSerializableOptional]
        public bool PlayerHasLinkedWallet { get; private set; }

        #endregion Properties

        #region Methods

        private ServerNotification()
        {
            // Set before deserialising, so a property the JSON does not fill keeps an empty array
            // instead of null.
            Messages = new PopupData[0];
            Rewards = new Reward[0];
        }

        #endregion Methods

        #region Static methods

        public static ServerNotification CreateFromJsonDict(Dictionary<string, object> jsonDict)
        {
            // A null or empty dictionary gives null rather than a notification, so callers must
            // check the result.
            if (jsonDict == null || jsonDict.Count == 0)
            {
                return null;
            }

            ServerNotification result = new ServerNotification();
            JsonSerialization.DeserializeFlaggedProperties<ServerNotification>(result, jsonDict, true);
            return result;
        }

        #endregion Static methods
    }
}
