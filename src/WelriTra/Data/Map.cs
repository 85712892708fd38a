/*
 * Holds the campaigns read from a JSON dictionary and decides whether they make a usable map.
 * CreateFromJsonDict builds an empty instance, fills the flagged properties from the dictionary
 * and returns null unless IsValid holds. The callback method normalizes the campaign list: a null
 * list becomes an empty array, and only while the application is playing, null or invalid
 * campaigns are dropped.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections.ObjectModel;

namespace WelriTra.Data
{
    public class Map : Tools.IJsonDeserializeCallback
    {
        [Tools.JsonSerializable]
        public ReadOnlyCollection<Campaign> Campaigns { get; private set; }

        [Tools.JsonSerializableOptional]
        public int Version { get; private set; }

        public bool IsValid
        {
            get
            {
                // Needs at least one campaign and every campaign valid, so an empty list fails
                // just like a null one.
                return Campaigns != null && Campaigns.Count > 0 && Campaigns.All(c => c.IsValid);
            }
        }

        #region Methods

        /// <summary>
        /// Private, so instances come only from CreateFromJsonDict.
        /// </summary>
        private Map()
        {
        }

        #endregion Methods

        #region IJsonDeserializeCallback implementation

        void Tools.IJsonDeserializeCallback.OnJsonDeserialize()
        {
            if (Campaigns == null || Campaigns.Count == 0)
            {
                Debug.LogError("Map doesn't have any campaign");
                // An empty list is left as it is; only null is replaced, so later Count reads on
                // Campaigns don't throw.
                if (Campaigns == null)
                {
                    Campaigns = System.Array.AsReadOnly(new Campaign[] { });
                }
            }
            else
            {
                // Outside play mode invalid campaigns stay in the list, which leaves IsValid
                // false.
                if (Application.isPlaying)
                {
                    if (Campaigns.Any(s => s == null || !s.IsValid))
                    {
                        Debug.LogError("Map has some invalid campaign(s)");
                        // Example: three campaigns, one null and one invalid, leave a one-element
                        // list; if every campaign is dropped, the list is empty and IsValid fails.
                        Campaigns = System.Array.AsReadOnly(Campaigns.Where(c => c != null && c.IsValid).ToArray());
                    }
                }
            }
        }

        #endregion IJsonDeserializeCallback implementation

        #region Static methods

        public static Map CreateFromJsonDict(Dictionary<string, object> jsonDict)
        {
            if (jsonDict == null || jsonDict.Count == 0)
            {
                return null;
            }

            Map result = new Map();
            Tools.JsonSerialization.DeserializeFlaggedProperties<Map>(result, jsonDict, true);
            // An invalid map, such as one left with zero campaigns, gives the same null as empty
            // input.
            if (!result.IsValid)
                result = null;
            return result;
        }

        #endregion Static methods
    }
}
