namespace WelriTra.Data {
   using Tools;

   /// <summary>
   /// In-app purchase transaction informations
   /// </summary>
   public class IapTransactionInfos {
      #region Constructors

      public IapTransactionInfos() {
      }
      #endregion
      #region Properties

      /// <summary>
      /// Final price of the purchased item
      /// </summary>
      [JsonSerializable]
      public decimal Price { get; set; }

      /// <summary>
      /// ISO currency code of the purchase
      /// </summary>
      [JsonSerializable]
      public string IsoCurrencyCode { get; set; }
      #endregion

      public string ToJson() {
         // Only the properties marked for JSON, Price and IsoCurrencyCode, are included.
         return JsonSerialization.SerializeToJson(JsonSerialization.SerializeFlaggedProperties(this));
      }
   }
}
