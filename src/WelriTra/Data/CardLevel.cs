/*
 * Holds one upgrade step of a card: its stats, costs and optional spell, filled from JSON and then
 * completed in the deserialize callback. That callback links the level back to its owning card
 * through Card.CardBeingDeserialized, so Element, Rarity, LevelNumber and the cost helpers only
 * work for levels loaded inside Card.CreateFromJsonDict. The crystal helpers read their amounts
 * from ServerConnection.GameConstantsData tables, indexed by the 1-based level number.
 */
using System;
using System.Collections.ObjectModel;
using Tools;
using UnityEngine;

namespace WelriTra.Data {
   /// <summary>
   /// A card level is a specific upgrade of a generic card
   /// Shall be accessed by {@link Card} class
   /// </summary>
   public class CardLevel : IEquatable<CardLevel>, IJsonDeserializeCallback {
      #region Properties

      /// <summary>
      /// Unique ID
      /// </summary>
      [JsonSerializable]
      public int Unid { get; private set; }

      /// <summary>
      /// Card attack on this level
      /// </summary>
      [JsonSerializable]
      public int Attack { get; private set; }

      /// <summary>
      /// Card health on this level
      /// </summary>
      [JsonSerializable]
      public int Health { get; private set; }

      /// <summary>
      /// Card speed on this level
      /// </summary>
      [JsonSerializable]
      public int Speed { get; private set; }

      /// <summary>
      /// Gold upgrade cost
      /// </summary>
      [JsonSerializableOptional]
      public int UpgradeCost { get; private set; }

      [JsonSerializableOptional]
      public int CrystallizeValue { get; private set; }

      /// <summary>
      /// Derived from Speed through Card's speed table { 5, 4, 3, 2 }, so a speed of 2 gives a
      /// cooldown of 3.
      /// </summary>
      public int Cooldown { get { return Card.SpeedToCooldown(Speed); } }

      /// <summary>
      /// Informative description of level for improvements (optionnal)
      /// </summary>
      [JsonSerializableOptional]
      public string Description { get; private set; }

      /// <summary>
      /// Raw spell data read from JSON; the callback turns the name and strength into Spell and
      /// Spells.
      /// </summary>
      [JsonSerializableOptional("spell")]
      string _spellName;
      [JsonSerializableOptional]
      int _spellStrength;


      public Spell Spell { get; private set; }

      /// <summary>
      /// Holds either no spell or the single Spell, so callers can loop without a null check.
      /// </summary>
      public ReadOnlyCollection<Spell> Spells { get; private set; }

      /// <summary>
      /// Card holding the level (inverse reference)
      /// </summary>
      public Card Card { get; private set; }

      /// <summary>
      /// Needs Card to be set, which only the deserialize callback does.
      /// </summary>
      public Element Element {
         get { return Card.Element; }
      }

      public CardRarity Rarity {
         get { return Card.Rarity; }
      }

      /// <summary>
      /// Retrieves the 1-based index of the level. Used a lot.
      /// </summary>
      public int LevelNumber { get { return 1 + Card.Levels.IndexOf(this); } }

      #endregion
      #region Methods

      /// <summary>
      /// Looks up the cost for this level's 1-based number in the matching constants table.
      /// </summary>
      public int GetLevelUpCrystalsCost(bool isBlockchain) {
         if(ServerConnection.GameConstantsData != null) {
            return isBlockchain
               ? ServerConnection.GameConstantsData.levelUpBlockchainCardCrystalsCost.SafeGetItem(LevelNumber)
               : ServerConnection.GameConstantsData.levelUpCrystalsCost.SafeGetItem(LevelNumber);
         }
         // Falls back to 0 while the game constants have not been received.
         return 0;
      }

      /// <summary>
      /// The blockchain table is indexed by rarity, then level number; the other is indexed by
      /// evolution rank minus one, then rarity, then level number, so rank 1 uses the first row.
      /// </summary>
      public int GetCrystallizeValue(bool isBlockchain) {
         if(ServerConnection.GameConstantsData != null) {
            return isBlockchain
               ? ServerConnection.GameConstantsData.bcCrystallizeEarning[(int)Rarity].SafeGetItem(LevelNumber)
               : ServerConnection.GameConstantsData.crystallizeEarning[Card.EvolutionRank - 1][(int)Rarity].SafeGetItem(LevelNumber);
         }
         return 0;
      }

      /// <summary>
      /// LevelNumber is 1-based, so Levels[LevelNumber] is the following entry: level 2 of 3
      /// returns Levels[2], the third; the last level returns null.
      /// </summary>
      public CardLevel GetNextLevel() {
         CardLevel nextLevel = null;
         if(LevelNumber < Card.Levels.Count) {
            nextLevel = Card.Levels[(LevelNumber)];
         }
         return nextLevel;
      }

      #endregion
      #region Overrides/IEquatable implementation
      /// <summary>
      /// Levels are equal when their Unid matches, whatever their stats; IndexOf in LevelNumber
      /// relies on this.
      /// </summary>
      public bool Equals(CardLevel other) {
         return other != null && Unid == other.Unid;
      }

      public override bool Equals(object obj) {
         return Equals(obj as CardLevel);
      }

      public override int GetHashCode() {
         return Unid;
      }

      /// <summary>
      /// Casting to object keeps the null checks from calling this operator again.
      /// </summary>
      public static bool operator == (CardLevel left, CardLevel right) {
         bool leftIsNull = (object)left == null;
         bool rightIsNull = (object)right == null;

         return (leftIsNull && rightIsNull) || (!leftIsNull && !rightIsNull && left.Unid == right.Unid);
      }

      public static bool operator != (CardLevel left, CardLevel right) {
         return !(left == right);
      }

      public override string ToString() {
         return "CardLevel #" + Unid + "<" + Attack + "/" + Health + "/" + Speed + ">";
      }
      #endregion

      //IJsonDeserializeCallback IMPLEMENTATION:
      void IJsonDeserializeCallback.OnJsonDeserialize() {
         // Must run first, since later steps and the properties above depend on the owning card.
         Card = Card.CardBeingDeserialized;
         // Negative stats from the data are clamped to 0.
         Attack = Mathf.Max(0, Attack);
         Health = Mathf.Max(0, Health);
         Speed = Mathf.Max(0, Speed);
         // Strength is clamped before parsing so the Spell never gets a negative value.
         _spellStrength = Mathf.Max(0, _spellStrength);
         Spell = Spell.ParseSpell(_spellName, _spellStrength);
         Spells = Array.AsReadOnly(Spell == null ? new Spell[0] : new[] { Spell });

         if(Description == null) {
            Description = string.Empty;
         }
      }
   }
}
