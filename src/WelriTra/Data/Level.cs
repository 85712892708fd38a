/*
 * Describes one playable level: its cost in stamina, gold reward, rule bonuses and optional waves,
 * built either in code or from a server JSON dictionary. After JSON loading, the deserialize
 * callback replaces missing text and rules with empty values and drops invalid waves, and
 * CreateFromJsonDict then discards levels that fail IsValid. Negative ids are reserved for
 * multiplayer, infinity and custom levels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Tools;
using UnityEngine;

namespace WelriTra.Data {
   /// <summary>
   /// A level is a static piece of data that setups the attack and defense game mechanics (waves definitions, arena size...)
   /// Note: For simplicity's sake (and to avoid deserializing crap every time, this class is considered *immutable*, though I haven't marked its fields/properties as readonly or anything)
   /// </summary>
   public class Level : IJsonDeserializeCallback {
      /// <summary>
      /// Reserved negative ids; the constructor accepts them besides positive ids, and IsCustom
      /// treats any negative id as custom.
      /// </summary>
      public const int IdForMultiplayerLevel = -1;
      public const int IdForInfinityLevel = -2;
      public const int IdForCustomLevel = -3;

      /// <summary>
      /// Either JSON key may carry the id; the Id property decides which one wins.
      /// </summary>
      [JsonSerializableOptional]
      private int id;
      [JsonSerializableOptional]
      private int levelId;
      #region Constructors
      public Level() {
      }

      /// <summary>
      /// Rules are optional and become an empty collection; waves are required and copied into a
      /// read-only array.
      /// </summary>
      public Level(int id, string title, string story, int stamina, int goldReward, IEnumerable<Wave> waves, IEnumerable<Rule> rules = null) {
         if(id <= 0 && id != IdForMultiplayerLevel && id != IdForInfinityLevel && id != IdForCustomLevel) throw new ArgumentException("id");

         if(stamina < 0) throw new ArgumentNullException("stamina");
         if(goldReward < 0) throw new ArgumentNullException("goldReward");
         if(waves == null) throw new ArgumentNullException("waves");

         Id = id;
         Title = title;
         Story = story;
         Stamina = stamina;
         GoldReward = goldReward;
         Rules = Array.AsReadOnly(rules == null ? new Rule[0] : rules.ToArray());
         Waves = Array.AsReadOnly(waves.ToArray());
      }
      #endregion

      /// <summary>
      /// levelId wins when it is non-zero: levelId 0 with id 12 gives 12, levelId 7 gives 7.
      /// Setting Id only writes levelId, so setting 0 falls back to id.
      /// </summary>
      public int Id {
         get { return levelId != 0 ? levelId : id; }
         set { levelId = value; }
      }

      [JsonSerializableOptional]
      public string Title { get; set; }

      [JsonSerializableOptional]
      public string Story { get; set; }

      [JsonSerializable]
      public int Stamina { get; private set; }

      [JsonSerializable]
      public int GoldReward { get; private set; }

      [JsonSerializableOptional]
      public ReadOnlyCollection<Rule> Rules { get; private set; }

      /// <summary>
      /// May stay null when the JSON has no waves; WavesLoaded reports that case.
      /// </summary>
      [JsonSerializableOptional]
      public ReadOnlyCollection<Wave> Waves { get; set; }

      [JsonSerializableOptional]
      public float Handicap { get; private set; }

      #region Helpers
      public bool IsValid {
         get {
            bool valid = ((Id > 0 || Id != IdForMultiplayerLevel || Id != IdForInfinityLevel || Id != IdForCustomLevel)
                          && (Stamina >= 0 && GoldReward >= 0)
                          && (Rules != null));

            // Logs each part of the check separately so the failing part is visible.
            if(!valid) {
               Debug.LogError(levelId + " - first part: id:" + (Id > 0) + " idMultiplayer:" + (Id != IdForMultiplayerLevel) + " idIfninity:" + (Id != IdForInfinityLevel) + " idCustom:" + (Id != IdForCustomLevel) +
                              " second part: stamina:" + (Stamina >= 0) + " gold:" + (GoldReward >= 0) + " rules:" + (Rules != null));
            }
            return valid;
         }
      }

      /// <summary>
      /// True for all three reserved ids and any other negative id.
      /// </summary>
      public bool IsCustom {
         get {
            return Id < 0;
         }
      }

      /// <summary>
      /// Separates waves never provided (null) from a provided but empty list.
      /// </summary>
      public bool WavesLoaded {
         get { return Waves != null; }
      }

      #endregion


      //IJsonDeserializeCallback IMPLEMENTATION:
      void IJsonDeserializeCallback.OnJsonDeserialize() {
         // Missing optional text becomes empty so display code never sees null.
         if(Title == null) {
            Title = string.Empty;
         }

         if(Story == null) {
            Story = string.Empty;
         }
         // Rules get the same empty default the constructor uses.
         if(Rules == null) Rules = Array.AsReadOnly(new Rule[0]);

         // Null waves are left null so WavesLoaded stays false.
         if(Waves != null) {
            // An empty wave list is logged but kept as is.
            if(Waves.Count == 0) {
               Debug.LogError(this + " doesn't have any wave");
            } else if(Waves.Any(w => w == null || !w.IsValid)) {
               // Only valid, non-null waves are kept; the level itself stays usable.
               Debug.LogError(this + " has some invalid waves");
               Waves = Array.AsReadOnly(Waves.Where(w => w != null && w.IsValid).ToArray());
            }
         }
      }

      public override string ToString() {
         return "Level #" + Id;
      }

      /// <summary>
      /// Used only by server connection
      /// </summary>
      public static Level CreateFromJsonDict(Dictionary<string, object> jsonDict) {
         // Returns null for a missing or empty dictionary, and also when the filled level fails
         // IsValid.
         if(jsonDict == null || jsonDict.Count == 0) {
            return null;
         }

         //deserialize
         Level level = new Level();
         JsonSerialization.DeserializeFlaggedProperties(level, jsonDict, true);
         if(!level.IsValid) {
            level = null;
         }

         return level;
      }

      #region Rule

      /// <summary>
      /// A bonus applied to cards of one element for one stat.
      /// </summary>
      public class Rule {
         #region Constructors

         public Rule(Element element, CardStat stat, int bonus) {
            Element = element;
            Stat = stat;
            Bonus = bonus;
         }

         public Rule() {
         }
         #endregion
         #region Properties

         [JsonSerializable]
         public Element Element { get; private set; }

         [JsonSerializable]
         public CardStat Stat { get; private set; }

         [JsonSerializable]
         public int Bonus { get; private set; }

         #endregion
         #region Helpers

         public bool IsValid {
            get {
               // A rule needs an element unless it targets spell strength, which may use
               // Element.None.
               return (Element != Element.None) || Stat == CardStat.SpellStrength;
            }
         }
         #endregion
      }
      #endregion
   }
}
