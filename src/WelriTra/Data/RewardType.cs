/*
 * Lists reward types with explicit values 0 to 16 and no gaps, so a new member needs a fresh
 * value; it carries JsonEnumPrefix with the string Reward.
 */
using Tools;

namespace WelriTra.Data
{
  [JsonEnumPrefix("Reward")]
  public enum RewardType
  {
    None = 0,
    Gold = 1,
    Gems = 2,
    Crystals = 3,
    Card = 4,
    MaxStamina = 5,
    PointsByPvpVictory = 6,
    PointsByPvpDefeat = 7,
    MaxLairScoutsReports = 8,
    MinutesBeforeScoutsReport = 9,
    CardsPlaceableInLair = 10,
    GoldEarnByPvpVictory = 11,
    GoldEarnByPvpDefeat = 12,
    RefillStamina = 13,
    Stamina = 14,
    Resource = 15,
    BlockchainCard = 16,
  }
}
