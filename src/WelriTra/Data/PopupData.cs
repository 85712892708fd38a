/*
 * Holds one message of a server notification as the JSON attribute deserializer fills it. The
 * localised title and message arrive as object dictionaries in the private fields.
 * OnJsonDeserialize copies them into the string dictionaries LocalizedTitle and LocalizedMessage,
 * so it has to run after those fields are set.
 */
using System.Collections.Generic;
using System.Linq;
using Tools;

namespace WelriTra.Data
{
    /// <summary>
    /// One message of a server notification: a localisation key, or texts by language name
    /// ("English", "French"...), and an optional image.
    /// </summary>
    public class PopupData : IJsonDeserializeCallback
    {
        #region Properties

        [JsonSerializableOptional]
        public string ImageUrl { get; set; }

        [JsonSerializableOptional]
        public string TitleKey { get; set; }

        [JsonSerializableOptional]
        public string MessageKey { get; set; }

        public Dictionary<string, string> LocalizedTitle { get; private set; }

        public Dictionary<string, string> LocalizedMessage { get; private set; }

        /// <summary>
        /// Values are kept as objects, as they are read from the JSON; only strings survive the
        /// copy into LocalizedTitle.
        /// </summary>
        [JsonSerializableOptional("localizedTitle")]
        private Dictionary<string, object> _localizedTitleData;

        [JsonSerializableOptional("localizedMessage")]
        private Dictionary<string, object> _localizedMessageData;

        #endregion Properties

        #region Methods

        public void InsertLocalisedTitle(string lang, string text)
        {
            LocalizedTitle = Insert(LocalizedTitle, lang, text);
        }

        public void InsertLocalisedMessage(string lang, string text)
        {
            LocalizedMessage = Insert(LocalizedMessage, lang, text);
        }

        static Dictionary<string, string> Insert(Dictionary<string, string> texts, string lang, string text)
        {
            // The dictionary is made on the first insert, so LocalizedTitle and LocalizedMessage
            // stay null until a text is added. Inserting a language again replaces its text.
            texts = texts ?? new Dictionary<string, string>();
            texts[lang] = text;
            return texts;
        }

        public void OnJsonDeserialize()
        {
            if (_localizedTitleData != null)
            {
                // A value that is not a string is stored as null for its language.
                _localizedTitleData.ToList().ForEach(kv => InsertLocalisedTitle(kv.Key, kv.Value as string));
            }
            if (_localizedMessageData != null)
            {
                _localizedMessageData.ToList().ForEach(kv => InsertLocalisedMessage(kv.Key, kv.Value as string));
            }
        }

        #endregion Methods
    }
}
