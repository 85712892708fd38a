/*
 * Lists seven finger animation kinds with implicit values, Idle as 0.
 */
namespace WelriTra.Tutorial
{
  public enum FingerAnim
  {
    Idle,
    Swipe,
    Click,
    BattleClick,
    Point,
    BattleSwipeRTL,
    BattleSwipeLTR
  }
}
