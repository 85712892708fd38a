/*
 * Lists four card stats with implicit values 0 through 3.
 */
namespace WelriTra.Data
{
  public enum CardStat
  {
    Attack,
    Health,
    Speed,
    SpellStrength,
  }
}
