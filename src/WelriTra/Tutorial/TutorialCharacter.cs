/*
 * Lists character variants with implicit values, None first as 0.
 */
namespace WelriTra.Tutorial
{
  public enum TutorialCharacter
  {
    None,
    ObeySerious,
    DamselSerious,
    ObeySmile,
    DamselSmile,
    DamselSmileFlipped,
    DamselSeriousFlipped,
    ObeySeriousFlipped
  }
}
