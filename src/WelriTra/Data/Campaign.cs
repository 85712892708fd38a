namespace WelriTra.Data {
   using System;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.Linq;
   using Tools;
   using UnityEngine;


   /// <summary>
   /// A campaign is a group of connected levels forming a single "chapter"
   /// Note: The Campaign class is not "sealed", as it could be inherited in the future for different expansions
   /// </summary>
   public class Campaign : IJsonDeserializeCallback {
      /// <summary>
      /// Campain ID, no duplicates are allowed
      /// </summary>
      [JsonSerializable]
      public int Id { get; private set; }
      /// <summary>
      /// Campaign display name
      /// </summary>
      [JsonSerializable]
      public string Name { get; private set; }
      /// <summary>
      /// Campaign location on the map
      /// </summary>
      [JsonSerializable]
      public Vector2 Location { get; private set; }
      /// <summary>
      /// Number of required earned stars to unlock next Campaign
      /// </summary>
      [JsonSerializableOptional]
      public int RequiredStarsCount { get; private set; }
      /// <summary>
      /// List of stars in this campaign. A star is made of several levels
      /// </summary>
      [JsonSerializable]
      public ReadOnlyCollection<CampaignStar> Stars { get; private set; }
      /// <summary>
      /// Map location for each level step
      /// </summary>
      [JsonSerializable]
      public ReadOnlyCollection<Vector2> Path { get; private set; }
      #region Helpers
      public bool IsValid {
         get {
            bool valid = (Id >= 0) &&
            !string.IsNullOrEmpty(Name) &&
            (Stars != null && Stars.Count > 0 && Stars.All(s => s != null && s.IsValid));

            if(!valid) {
               // Stars.Count and Stars.All are evaluated here even when Stars is null, so an
               // invalid campaign with no stars throws instead of logging.
               Debug.LogError(Name + " - id:" + (Id >= 0) + " name:" + (!string.IsNullOrEmpty(Name)) + " stars:" + (Stars != null) + " starCount:" + (Stars.Count > 0) + " starsValid:" + (Stars.All(s => s != null && s.IsValid)));
            }

            return valid;
         }
      }
      #endregion
      /// <summary>
      /// Runs after JSON deserialization, so it always leaves Stars non-null; a campaign with no
      /// stars is kept but only logged as a warning.
      /// </summary>
      void IJsonDeserializeCallback.OnJsonDeserialize()
      {
         if (Stars == null || Stars.Count==0)
         {
            Debug.LogWarning(this + " doesn't have any level");
            if (Stars == null) Stars = Array.AsReadOnly<CampaignStar>(new CampaignStar[0]);
         }
         else
         {
            if (Stars.Any(s => s == null || !s.IsValid))
            { // make sure all levels are valid
                Debug.LogError(this + "' has some invalid levels");
                // Invalid or null stars are dropped rather than rejecting the whole campaign, so
                // star indexes can shift after loading.
                Stars = Array.AsReadOnly(Stars.Where(s => s != null && s.IsValid).ToArray());
            }
         }
      }
      /// <summary>
      /// Formats the object as a human readble string
      /// </summary>
      public override string ToString()
      {
         // Used in the log messages above, so it must not depend on Stars.
         return "Campaign $" + Id + " (" + Name + ")";
      }
   }

   /// <summary>
   /// One reward card per star; a star is valid only if it has at least one level and every level
   /// is valid.
   /// </summary>
   public class CampaignStar {
      /// <summary>
      /// Card rewarded for this star
      /// </summary>
      [JsonSerializable("cardReward")]
      public int CardRewardUnid { get; private set; }



      /// <summary>
      /// Levels of this star
      /// </summary>
      [JsonSerializable]
      public ReadOnlyCollection<Level> Levels { get; private set; }





      #region Helpers

      /// <summary>
      /// Data integrity validation
      /// </summary>
      public bool IsValid {
         get {
            bool valid = (CardRewardUnid >= 0) &&
            (Levels != null && Levels.Count > 0 && Levels.All(l => l != null && l.IsValid));

            if(!valid) {
               Debug.LogError("some star - cardReward:" + (CardRewardUnid >= 0) + " levels:" + (Levels != null) + " levelCount:" + (Levels != null && Levels.Count > 0)
                              + " levelsValid:" + (Levels != null && Levels.All(l => l != null && l.IsValid)));
            }
            return valid;
         }
      }
      #endregion
   }
}
