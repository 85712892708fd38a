/*
 * Defines health state plus damage and healing methods that each return an int.
 */
namespace WelriTra
{
    public interface IKillableEntity : IEntity
    {
      bool IsDead { get; }
      int Health { get; }
      int MaxHealth { get; }
      int TakeDamage(int damage);
      int RestoreHealth(int points);
    }
}
