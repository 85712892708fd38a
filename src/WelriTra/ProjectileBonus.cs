namespace WelriTra
{
    public partial class Projectile
    {
        /// Gameplay: a projectile went through this bonus, which explodes and damages the enemies around it
        private void BonusHitByProjectile(Projectile collidingProj)
        {
            if (_beingDestroyed || !collidingProj.IsPlayer)
                return;

            if (BonusTriggered != null)
                BonusTriggered.Invoke();

            ApplyAreaDamage(collidingProj.Attack, GameSettings.GameConstants.BombExplosionSize);
            ExplodeAndDestroy(GameSettings.GameConstants.BombExplosionSize);
        }
    }
}
