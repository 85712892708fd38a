namespace WelriTra.Data {
   /// <summary>
   /// A stat modifier for the card instance
   /// <remarks>Do not reorder enum values! or create WelriTra.Data.CardStatModifier.CardStatChange since it's serialized as an int</remarks>
   /// <remarks>NOTE: It's a different order than the CardStat enum but is used on server. There is some code to adapt on initialization of CardInstances.</remarks>
   /// </summary>
   public class CardStatModifier {
      #region Members

      /// <summary>
      /// Stored as an int, so inserting or reordering members changes the meaning of saved and
      /// server values.
      /// </summary>
      public enum CardStatChange {
         Health,
         HealthMaxHealth, //but only if the character is on full health

         Damage,//not used
         Attack,

         Shield,

         NegativeShield,//not used

         Speed,

         NegativeSpeed,
         CountdownIncrease,
         CountdownReduce,

         ProjAtkBonusOnHit,

         Recoil, //An attacker don't take the recoil damage if it's using Track Attack or Stop Attack

         Drain,
         Poison,

         FreezeEnemy = CountdownIncrease,
         FreezeHero = NegativeSpeed,
      }

      /// <summary>
      /// Sentinel values in NumTurns, int.MaxValue and the one below it, so they never count down
      /// like a real turn number.
      /// </summary>
      public const int ResetAfterShoot = int.MaxValue;
      public const int ResetAfterNextShoot = int.MaxValue - 1;
      #endregion
      #region Constructors

      public CardStatModifier(CardStatChange stat, int value, int numTurns = 0, int numWaves = 0) {
         Stat = stat;
         Value = value;
         NumTurns = numTurns;
         NumWaves = numWaves;
      }
      #endregion
      #region Properties

      /// <summary>
      /// Stat to modify 
      /// </summary>
      public CardStatChange Stat { get; private set; }

      /// <summary>
      /// Amount to set the modifier
      /// </summary>
      public int Value { get; private set; }

      /// <summary>
      /// Number of game turn elapsed to revert the change (can be used to limit an infinite number of waves)
      /// set to CardStatModifier.ResetAfterShoot if the modifier should be removed after the next shoot
      /// </summary>
      public int NumTurns { get; private set; }

      #endregion

      /// <summary>
      /// Number of enemy waves to revert the change
      /// </summary>
      public int NumWaves { get; private set; }
      #region Overrides

      public override string ToString() {
         // For example, Attack{3} with 2 turns and 1 wave gives "Attack{3}x2w1".
         // ResetAfterNextShoot has no special label and shows as its raw number.
         return Stat.ToString() + "{" + Value + "}"
                + (NumTurns == 0 ? string.Empty : NumTurns == ResetAfterShoot ? "->shot" : "x" + NumTurns)
                + (NumWaves == 0 ? string.Empty : "w" + NumWaves);
      }
      #endregion
   }
}
