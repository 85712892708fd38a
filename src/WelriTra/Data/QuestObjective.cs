/*
 * Assigns explicit values 0 to 4 to the quest objective kinds.
 */
namespace WelriTra.Data
{
  public enum QuestObjective
  {
    CompleteNewLevels = 0,
    DestroyEnemies = 1,
    GainCampaignStars = 2,
    WinMultiplayerMatches = 3,
    ElementalAffinity = 4,
  }
}
