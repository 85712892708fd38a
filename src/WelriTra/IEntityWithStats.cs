/*
 * Extends the killable and card entity contracts with adding and removing stat modifiers and
 * querying them by their change kind.
 */
using WelriTra.Data;

namespace WelriTra
{
    public interface IEntityWithStats : IKillableEntity, ICardEntity, IEntity
    {
      void AddStatModifier(CardStatModifier statMod);
      void RemoveStatModifier(CardStatModifier statMod);
      bool HasActiveStatModifier(CardStatModifier.CardStatChange statChange);
      int GetStatModifierValue(CardStatModifier.CardStatChange statChange);
    }
}
