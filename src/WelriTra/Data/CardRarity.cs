/*
 * Orders card rarities from Common as 0 up to Legendary as 3.
 */
namespace WelriTra.Data
{
  public enum CardRarity
  {
    Common = 0,

    Rare = 1,

    Epic = 2,

    Legendary = 3
  }
}
