/*
 * Applies an obstacle's effect to an enemy or a non-enemy projectile that touches it, according to
 * the configured Action. Solid collisions handle Breakable, the heal, damage and spike variants,
 * and Hole; trigger contacts handle Bush and BushSpikes, and an action that reaches the other
 * callback is logged as unsupported. Breaking variants call SelfDestroy, which first sets the
 * action to None, then disables colliders and fades the sprites before destroying the object.
 * After each contact, the inspector-wired UnityEvents fire so that scene objects can react.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace WelriTra
{
    // SelectionBase allows to select the parent object instead of the related sprite when double-clicking on it from the editor
    [SelectionBase]
    public class Monument : MonoBehaviour
    {
        /// <summary>
        /// OnCollisionEnter2D handles Breakable, Heal, Damage, their Breakable variants, Spikes,
        /// BreakableSpikes and Hole; OnTriggerEnter2D handles Bush and BushSpikes; both callbacks
        /// accept None.
        /// </summary>
        public enum Action
        {
            None,
            Breakable,
            Heal,
            Damage,
            BreakableHeal,
            BreakableDamage,
            Hole,
            Spikes,
            BreakableSpikes,
            Bush,
            BushSpikes,
        }

        public Action ActionType { get { return _action; } }

        [SerializeField]
        private Action _action;

        /// <summary>
        /// Used only as the amount restored by Heal and BreakableHeal; damage values come from
        /// GameConstants instead.
        /// </summary>
        [SerializeField]
        private int _mainValue;

        public UnityEngine.Events.UnityEvent OnTriggered = new UnityEngine.Events.UnityEvent();
        public UnityEngine.Events.UnityEvent OnHitByPlayerProjectile = new UnityEngine.Events.UnityEvent();
        public UnityEngine.Events.UnityEvent OnHitByEnemy = new UnityEngine.Events.UnityEvent();

        /// <summary>
        /// Switching to None first means any contact reported during the fade applies no effect,
        /// though OnTriggered still fires for it.
        /// </summary>
        private void SelfDestroy(float duration = 0.3f)
        {
            _action = Action.None;
            StartCoroutine(SelfDestroyEnum(duration));
        }

        /// <summary>
        /// StartCoroutine runs this up to its first yield immediately, so the colliders are off
        /// before SelfDestroy returns.
        /// </summary>
        private IEnumerator SelfDestroyEnum(float duration)
        {
            // disable all colliders
            GetComponentsInChildren<Collider2D>().ForEach(c => c.enabled = false);

            // make sprite fade out
            var t = 0f;
            var t0 = Time.time;
            var spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
            var startAlphas = spriteRenderers.Select(sr => sr.color.a).ToArray();
            while (t < 1)
            {
                // t is elapsed time over duration, capped at 1: with the default 0.3 s, after 0.15
                // s each sprite is at half its starting alpha, and the last pass sets alpha to 0
                // before the object is destroyed.
                t = Mathf.Min(1f, (Time.time - t0) / duration);
                for (int i = 0; i < spriteRenderers.Length; i++)
                {
                    var col = spriteRenderers[i].color;
                    col.a = startAlphas[i] * (1 - t);
                    spriteRenderers[i].color = col;
                }

                yield return null;
            }

            Destroy(gameObject);
        }

        void OnCollisionEnter2D(Collision2D coll)
        {
            var enemy = coll.gameObject.GetComponent<Enemy>();
            Projectile projectile = null;
            // An Enemy component takes precedence; otherwise only projectiles not flagged IsEnemy
            // count, so a non-null projectile here is never an enemy projectile.
            if (enemy == null)
            {
                projectile = coll.gameObject.GetComponent<Projectile>();
                if (projectile != null && projectile.IsEnemy)
                {
                    projectile = null;
                }
            }

            if (enemy != null || projectile != null)
            {
                bool unsupported = false;
                // Effects land on the enemy itself or, for a projectile, on the projectile's
                // Character.
                IKillableEntity target = enemy as IKillableEntity ?? projectile.Character;
                switch (_action)
                {
                    default:
                        Debug.LogError("Unsupported action type: " + _action + " on " + name);
                        unsupported = true;
                        break;

                    case Action.None:
                        break;

                    case Action.Breakable:
                        // affect projectile speed
                        if (projectile != null)
                        {
                            projectile.AffectSpeed(GameSettings.GameConstants.BreakableBouncePropotion);
                        }
                        // hardcoded fadeout duration
                        SelfDestroy();
                        break;

                    case Action.Heal:
                    case Action.Damage:
                    case Action.BreakableHeal:
                    case Action.BreakableDamage:
                    case Action.Spikes:
                    case Action.BreakableSpikes:
                        if (_action == Action.Heal || _action == Action.BreakableHeal)
                        {
                            // heal
                            target.RestoreHealth(_mainValue);
                        }
                        else
                        {
                            // damage - calculate relative damage based on current max health
                            if (_action == Action.Spikes || _action == Action.BreakableSpikes)
                            {
                                target.TakeDamage(GameSettings.GameConstants.SpikesDamage);
                            }
                            else
                            {
                                // Damage and BreakableDamage scale with the target's max health,
                                // rounded up: 11 max health times the default 0.2 is 2.2, giving 3
                                // damage.
                                target.TakeDamage(Mathf.CeilToInt(target.MaxHealth * GameSettings.GameConstants.ObstacleDamageProportion));
                            }
                        }
                        if (_action == Action.BreakableHeal || _action == Action.BreakableDamage || _action == Action.BreakableSpikes)
                        {
                            // hardcoded fadeout duration
                            SelfDestroy();
                        }
                        break;

                    case Action.Hole:
                        // Only player projectiles are affected by a Hole: the projectile explodes
                        // at once, and its StoppedMoving event is invoked one second later,
                        // scheduled on this component.
                        if (projectile != null && projectile.IsPlayer)
                        {
                            projectile.ExplodeAndDestroy(false);
                            this.ExecuteAfterDelay(() => projectile.StoppedMoving.Invoke(), 1f);
                        }
                        break;
                }

                // OnTriggered fires for every supported action, None included, while the two hit
                // events fire by contact type even when the action is unsupported.
                if (!unsupported && OnTriggered != null)
                {
                    OnTriggered.Invoke();
                }

                if (enemy != null && OnHitByEnemy != null)
                {
                    OnHitByEnemy.Invoke();
                }
                if (projectile != null && OnHitByPlayerProjectile != null)
                {
                    OnHitByPlayerProjectile.Invoke();
                }
            }
        }

        void OnTriggerEnter2D(Collider2D coll)
        {
            var enemy = coll.gameObject.GetComponent<Enemy>();
            Projectile projectile = null;
            if (enemy == null)
            {
                projectile = coll.gameObject.GetComponent<Projectile>();
                if (projectile != null && projectile.IsEnemy)
                {
                    projectile = null;
                }
            }

            if (enemy != null || projectile != null)
            {
                bool unsupported = false;
                IKillableEntity target = enemy as IKillableEntity ?? projectile.Character;
                switch (_action)
                {
                    default:
                        Debug.LogError("Unsupported action type: " + _action + " on " + name);
                        unsupported = true;
                        break;

                    case Action.None:
                        break;

                    case Action.Bush:
                    case Action.BushSpikes:
                        if (_action == Action.BushSpikes)
                        {
                            target.TakeDamage(GameSettings.GameConstants.SpikesDamage);
                        }
                        // Bushes slow every player projectile except Earth-element ones to 5%
                        // through AffectSpeed and cut an enemy's velocity to 5% directly;
                        // BushSpikes first damages whichever target touched it.
                        if (projectile != null && projectile.IsPlayer && projectile.Character.CardLevel.Element != Element.Earth)
                        {
                            projectile.AffectSpeed(0.05f);
                        }
                        if (enemy != null)
                        {
                            enemy.GetComponent<Rigidbody2D>().velocity *= 0.05f;
                        }
                        // hardcoded fadeout duration
                        SelfDestroy();
                        // Every bush breaks on its first enemy or projectile contact.
                        break;
                }

                if (!unsupported && OnTriggered != null)
                {
                    OnTriggered.Invoke();
                }

                if (enemy != null && OnHitByEnemy != null)
                {
                    OnHitByEnemy.Invoke();
                }
                if (projectile != null && OnHitByPlayerProjectile != null)
                {
                    OnHitByPlayerProjectile.Invoke();
                }
            }
        }
    }
}
