/*
 * Builds the shop from the server's JSON: CreateFromJsonDict fills Offers through
 * JsonSerialization, then runs CleanupTypeSpecificFields on every offer before returning the shop.
 */
using System.Collections.Generic;
using Tools;

namespace WelriTra.Data
{
    /// <summary>
    /// The shop's offers, as the server sends them (get_shop).
    /// </summary>
    public class Shop
    {
        #region Properties

        [JsonSerializable]
        public ShopOffer[] Offers { get; private set; }

        #endregion Properties

        #region Methods

        private Shop()
        { }

        #endregion Methods

        #region Static methods

        public static Shop CreateFromJsonDict(Dictionary<string, object> jsonDict)
        {
            // A null or empty dictionary gives null instead of an empty shop.
            if (jsonDict == null || jsonDict.Count == 0)
            {
                return null;
            }

            Shop result = new Shop();
            JsonSerialization.DeserializeFlaggedProperties<Shop>(result, jsonDict, true);
            foreach (var offer in result.Offers)
            {
                offer.CleanupTypeSpecificFields();
            }
            return result;
        }

        #endregion Static methods
    }
}
