/*
 * Lists button identifiers in the Tutorial namespace, None first as 0; values are implicit, so
 * inserting or reordering members shifts every later value.
 */
namespace WelriTra.Tutorial
{
  public enum ButtonName
  {
    None,
    MapPage,
    TeamPage,
    ShopPage,
    FirstCampaign,
    Battle,
    BuyCardOffer,
    CollectQuest,
    CloseCard,
    ViewIngameCard1,
    ViewIngameCard2,
    ViewIngameCard3,
    ViewIngameCard4,
    Settings,
    PlayerPage,
    BackPlayerPage,
    ClaimAchiev,
    CrystalizeAchiev,
    CrystaliseButton,
    ConfirmCrystalise,
    TopGold,
    TopCrystals,
    TopGems,
  }
}
