/*
 * Lists forty tutorial sequences with implicit values from MapToBattleDefault as 0 to
 * CampFirstHole as 39. Because values follow declaration order, inserting or reordering a member
 * changes the number of every later one, which matters wherever these values are stored or
 * compared as integers.
 */
namespace WelriTra.Tutorial
{
  public enum TutorialSequence
  {
    MapToBattleDefault,
    Camp1Lvl1W1Intro,
    Camp1Lvl1W2Both,
    Camp1Lvl1W3Timer,
    MapGoToCamp1Lvl2,
    Camp1Lvl2W1Card,
    MapFirstQuest,
    MapOpenShop,
    ShopBuyCard,
    ShopOpenMap,
    MapGoToCamp1Lvl3,
    CampFirstSpellUse,
    CampFirstSpellSuccess,
    Camp1Lvl3W3FindUs,
    MapSecondQuest,
    MapGoToQuestPanel,
    PlayerQuestPanel,
    Camp2Lvl1W1Size,
    Camp2Lvl2W1Attacks,
    Camp2Lvl3W1Spells,
    Camp3Lvl2W1Strat,
    MapFirstAchiev,
    MapGoToAchiev,
    PlayerAchievPanel,
    PlayerAchievPopup,
    ShopOpenTeam,
    TeamExplain,
    TeamCardSelection,
    TeamCardSwap,
    EvolutionExplain,
    StartCrystaliseCards,
    CrystaliseCards,
    TeamFullLvlCard,
    TeamRareCard,
    MapElementRules,
    MapMultipleStars,
    MapFirstBoss,
    MapBuyMoreCards,
    CampFirstSpike,
    CampFirstHole
  }
}
