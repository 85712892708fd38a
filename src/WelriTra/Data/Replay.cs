/*
 * Holds a recorded level attempt (level id, deck and stroke angles) and converts it to and from
 * JSON through the Tools serializer. The deck and the angle list are added to the serialized
 * dictionary by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tools;

namespace WelriTra.Data
{
    public class Replay
    {
        [JsonSerializable]
        public int levelId { get; set; }
        public PlayerCardLevel[] Deck { get; set; }
        public List<float> StrokesAngles = new List<float>();

        public string SerializeToJson()
        {
            // Only flagged properties are picked up here, so the unflagged deck and angle list are
            // added by hand under the fixed keys that FromJson reads back.
            var properties = Tools.JsonSerialization.SerializeFlaggedProperties(this);
            properties.Add("StrokesAngles", StrokesAngles);
            properties.Add("Deck", Tools.JsonSerialization.SerializeFlaggedProperties(Deck));

            return JsonSerialization.SerializeToJson(properties);
        }

        public static Replay FromJson(string json)
        {
            var deserialized = JsonSerialization.DeserializeJson(json) as Dictionary<string, object>;
            if (deserialized != null)
            {
                var deck = (IList<object>)deserialized["Deck"];
                var strokes = (System.Collections.IEnumerable)deserialized["StrokesAngles"];
				UnityEngine.Debug.LogWarning(deserialized["levelId"].GetType());
                // Unboxing levelId with the (Int64) cast throws unless the parser returned that
                // number as a boxed Int64. A missing key also throws.
                return new Replay()
                {
					levelId = Convert.ToInt32((Int64)deserialized["levelId"]),
                    Deck = JsonSerialization.DeserializeFlaggedPropertiesToArray<PlayerCardLevel>(deck, true, true),
                    StrokesAngles = strokes.Cast<object>().Select(Convert.ToSingle).ToList()
                };
            }

            UnityEngine.Debug.LogWarning("Failed to decode json");
            return null;
        }
    }

}
