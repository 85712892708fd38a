using System;
using Tools;
using UnityEngine;

namespace WelriTra.Data {
   /// <summary>
   /// A building on a map
   /// </summary>
   public class CardInstance : IJsonDeserializeCallback {
      #region Constructors

      public CardInstance() {
      }

      public CardInstance(int unid, int level, float x, float y) {
         // Checked against the range every card shares, not the card's own level count.
         if(level < Card.MinLevel || level > Card.MaxLevel) {
            throw new ArgumentException("level");
         }
         RefUnid = unid;
         Level = level;
         Position = new Vector2(x, y);
      }

      #endregion
      #region Properties
      /// <summary>
      /// Card reference
      /// </summary>
      [JsonSerializable("card")]
      public int RefUnid { get; private set; }

      /// <summary>
      /// Level reference, serialized as 1-based value
      /// </summary>
      [JsonSerializableOptional]
      public int Level { get; private set; }

      /// <summary>
      /// Position on map
      /// </summary>
      [JsonSerializable]
      public Vector2 Position { get; private set; }

      #endregion
      #region Helpers

      public bool IsValid {
         get {
            return (RefUnid > 0) && (Level >= Card.MinLevel) && (Level <= Card.MaxLevel);
         }
      }

      #endregion
      void IJsonDeserializeCallback.OnJsonDeserialize() {
         // A missing or non-positive level defaults to 1, so deserialized instances always pass
         // the lower bound of IsValid.
         if(Level <= 0) Level = Card.MinLevel;
      }
   }
}
