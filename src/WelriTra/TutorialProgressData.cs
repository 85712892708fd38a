/*
 * Plain serializable record of boolean tutorial-progress flags, one per step, each tagged with the
 * JsonSerializable attribute from Tools. It holds no logic: other code reads and sets the flags
 * directly.
 */
using Tools;

namespace WelriTra {
	[System.Serializable]
	public class TutorialProgressData
	{
		/// <summary>
		/// Every flag defaults to false, so a new instance stands for a player who has finished
		/// none of the steps.
		/// </summary>
		[JsonSerializable] public bool Initilized;
		[JsonSerializable] public bool IntroComplete;
		[JsonSerializable] public bool ViewCardComplete;
		[JsonSerializable] public bool ReceiveQuestComplete;
		[JsonSerializable] public bool BuyCardComplete;
		[JsonSerializable] public bool CastSpellComplete;
		[JsonSerializable] public bool ClaimQuestComplete;
		[JsonSerializable] public bool QuestPanelComplete;
		[JsonSerializable] public bool ClaimAchievementComplete;
		[JsonSerializable] public bool AchievementPanelComplete;
		[JsonSerializable] public bool TeamEvolutionComplete;
		[JsonSerializable] public bool Camp2Lvl1Complete;
		[JsonSerializable] public bool Camp2Lvl2Complete;
		[JsonSerializable] public bool Camp2Lvl3Complete;
		[JsonSerializable] public bool Camp3Lvl2Complete;
		[JsonSerializable] public bool CrystaliseComplete;
		[JsonSerializable] public bool ElementalComplete;
		[JsonSerializable] public bool FusionComplete;
		[JsonSerializable] public bool RarityComplete;
		[JsonSerializable] public bool MultipleStarComplete;
		[JsonSerializable] public bool RoadblocksComplete;
        [JsonSerializable] public bool BuyCardReminder;
        [JsonSerializable] public bool HoleComplete;
        [JsonSerializable] public bool SpikesComplete;
        /// <summary>
        /// This is a stored field, not computed from the flags above, so it changes only when code
        /// sets it explicitly.
        /// </summary>
        [JsonSerializable] public bool FullyComplete;
	}

}
