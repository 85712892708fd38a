/*
 * Lists two step completion conditions: DefaultClick as 0 and AllEnemiesDead as 1.
 */
namespace WelriTra.Tutorial
{
  public enum StepCompleteConditions
  {
    DefaultClick,
    AllEnemiesDead
  }
}
