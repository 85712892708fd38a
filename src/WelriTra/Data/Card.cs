namespace WelriTra.Data {
   using System;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using Tools;

   /// <summary>
   /// A card is a building without position
   /// </summary>
   public class Card : IEquatable<Card> {
      #region Constructors

      private Card() {
      }

      #endregion
      #region Properties

      /// <summary>
      /// Set only during serialization to help level deserialize know what its "card" property is
      /// </summary>
      public static Card CardBeingDeserialized { get; private set; }

      /// <summary>
      /// Card ID, no duplicates are allowed
      /// </summary>
      [JsonSerializable]
      public int Unid { get; private set; }

      /// <summary>
      /// To which family the card belongs to. Used mostly for locking/unlocking cards
      /// </summary>
      [JsonSerializable("family")]
      public int FamilyUnid { get; private set; }

      /// <summary>
      /// Weltalio client ID (not Unid). Will be used to query Weltalio server when we need images.
      /// </summary>
      [JsonSerializable]
      public int WeltalioId { get; private set; }

      /// <summary>
      /// Card display name
      /// </summary>
      [JsonSerializable]
      public string Name { get; private set; }

      [JsonSerializableOptional]
      public string AssetName { get; private set; }

      /// <summary>
      /// Card element
      /// </summary>
      [JsonSerializable]
      public Element Element { get; private set; }

      [JsonSerializable]
      public CardRarity Rarity { get; private set; }

      /// <summary>
      /// Card leveling data (1 entry per level)
      /// </summary>
      [JsonSerializable]
      public ReadOnlyCollection<CardLevel> Levels { get; private set; }

      [JsonSerializable]
      public int EvolutionRank { get; private set; }

      [JsonSerializableOptional("evolutionFrom")]
      public int EvolveFromId { get; private set; }

      [JsonSerializableOptional("evolutionTo")]
      public int EvolveToId { get; private set; }
      #endregion
      #region Helpers

      public bool IsValid {
         get {
            return (Unid > 0) &&
            (FamilyUnid > 0) &&
            (WeltalioId > 0) &&
            (!string.IsNullOrEmpty(Name)) &&
            (Element != Element.None) &&
            (Levels != null && Levels.Count > 0) &&
            (EvolutionRank > 0) &&
            (EvolveFromId >= 0) &&
            (EvolveToId >= 0);
         }
      }

      public bool HasLevel(PlayerCardLevel playerCard) {
         // Matches by level Unid, not by 1-based level number.
         int index = Levels.IndexOf(l => l.Unid == playerCard.LevelUnid);
         return index >= 0;
      }

      public bool IsValidLevel(int level) {
         // Level numbers are 1-based: with 4 levels, 1..4 are valid and 0 or 5 are not.
         return level > 0 && level <= Levels.Count;
      }

      public CardLevel GetLevel(int level) {
         if(IsValidLevel(level)) {
            return Levels[level - 1];
         }
         return null;
      }

      public int GetMaxLevel() {
         // Rarity is used as an index into 3,4,5,6, so rarity value 2 gives a max level of 5.
         // SafeGetItem covers rarities outside the table.
         return _rarityToMaxLevel.SafeGetItem((int)Rarity);
      }

      #endregion
      #region Values
      public const int MinLevel = 1;
      public const int MaxLevel = 6;
      /// <summary>
      /// Speed 0..3 gives a cooldown of 5..2 turns, so a faster card has a shorter cooldown.
      /// </summary>
      static int[] _speedToCooldown = new int[] { 5, 4, 3, 2 };
      static int[] _rarityToMaxLevel = new int[] { 3, 4, 5, 6 };

      public static int SpeedToCooldown(int speed) {
         return _speedToCooldown.SafeGetItem(speed);
      }
      #endregion
      #region Overrides/IEquatable implementation
      public override string ToString() {
         return "Card #" + Unid + "<" + WeltalioId + ">\"" + Name + "\"";
      }

      public bool Equals(Card /*nullable*/ other) {
         return other != null && Unid == other.Unid;
      }

      public override bool Equals(object /*nullable*/ obj) {
         return Equals(obj as Card);
      }

      /// <summary>
      /// Equality and hashing use Unid only, so two instances with the same Unid are equal even if
      /// their other data differs.
      /// </summary>
      public override int GetHashCode() {
         return Unid;
      }

      public static bool operator == (Card left, Card right) {
         // Casting to object avoids calling this operator again, which would recurse forever.
         bool leftIsNull = (object)left == null;
         bool rightIsNull = (object)right == null;

         return (leftIsNull && rightIsNull) || (!leftIsNull && !rightIsNull && left.Unid == right.Unid);
      }

      public static bool operator != (Card left, Card right) {
         return !(left == right);
      }
      #endregion

      /// <summary>
      /// Used only by server connection
      /// </summary>
      public static Card CreateFromJsonDict(Dictionary<string, /*nullable*/object> jsonDict) {
         if(jsonDict == null || jsonDict.Count == 0) {
            return null;
         }

         //deserialize
         Card card = new Card();
         // This must be set before deserializing so each CardLevel's OnJsonDeserialize can take it
         // as its parent. It is cleared right after, so levels deserialized outside this call get
         // a null Card.
         CardBeingDeserialized = card; // let Level.Card property know which card is its "parent"
         JsonSerialization.DeserializeFlaggedProperties(card, jsonDict, true);
         CardBeingDeserialized = null;

         return card;
      }
   }
}
