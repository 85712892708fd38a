/*
 * Numbers five resource types explicitly, from Gold as 0 to Scouts as 4.
 */
namespace WelriTra.Data
{
  public enum ResourceType
  {
    Gold = 0,
    Crystals = 1,
    Gems = 2,
    Stamina = 3,
    Scouts = 4,
  }
}
