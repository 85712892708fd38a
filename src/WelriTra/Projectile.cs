/// A Ball that moves around, shoots the player character, gets absorbed by them when they touch it
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using MoreLinq;
using WelriTra.Data;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelriTra
{
    [SelectionBase]
    public partial class Projectile : MonoBehaviour
    {
        /// The ball to instantiate on spawn
        [SerializeField]
        private GameObject _ball;
        /// The bonus to instantiate when the ball is stopped
        [SerializeField]
        private GameObject _bonus;
        /// Number of player turns a projectile lives before exploding
        [SerializeField]
        private int _bonusLifeTime = 4;
        /// Sprite used for the 'cast shadow'
        [SerializeField]
        private SpriteRenderer _shotGlow;
        /// Particles that follow along the trajectory of this projectile
        [SerializeField]
        private ParticleSystem _trailParticles;
        /// Prefab to instantiate for the 'player hit by an attack' effect
        [SerializeField]
        private GameObject _explosionPrefab;
        [SerializeField]
        private GameObject _bonusHitEffect;

        // A few events that will get triggered when different things happen
        public UnityEvent BouncedOnWall = new UnityEvent();
        public UnityEvent HitEnemyWithDamages = new UnityEvent();
        public UnityEvent HitEnemyNoDamage = new UnityEvent();
        public UnityEvent HitPlayerCharacter = new UnityEvent();
        public UnityEvent StoppedMoving = new UnityEvent();
        public UnityEvent BeforeDestroyed = new UnityEvent();
        public UnityEvent BonusTriggered = new UnityEvent();

        /// Character that instantiated this projectile
        public Character Character { get; private set; }
        /// Enemy that instantiated this projectile
        public Enemy Enemy { get; private set; }
        /// Returns true when this projectile was instantiated by the player
        public bool IsPlayer { get { return !IsBonus && !IsEnemy; } }
        /// Returns true when this projectile is a bonus and not anymore a moving ball
        public bool IsBonus { get { return GetComponent<Rigidbody2D>().isKinematic; } }
        /// Returns true when this projectile was instantiated by an enemy
        public bool IsEnemy { get { return Enemy != null; } }
        /// Returns true when this projectile is dead (eg. stopped moving or destroyed)
        public bool IsDead { get; private set; }

        /// Total attack power: character's attack value plus current projectile attack bonus
        public int Attack { get { return AttackBonus + ((Character != null) ? Character.Attack : Enemy != null ? Enemy.Attack : 0); } }
        /// Current attack bonus of this projectile
        public int AttackBonus { get; private set; }
        /// Bonus attack provided when projectile hits a unit
        public int AttackBonusOnHit { get; private set; }

        // time before then end of life if not hit once (decreased for each player turn)
        private int _lifetimeLeft;
        private bool _beingDestroyed;
        private UnityAction _onNewTurn;

        private float _startDrag;
        private float _dragTime;
        private float _incDragTime;

        private int _FrameHitCounter;
        private HashSet<Enemy> _FrameHitEnemies;

        private List<Enemy> _hitList;

        /// Initialize the projectile after it was instantiated by the Character or Game (for enemies)
        public void Initialize(Vector2 position, float angle, float startVelocity, float dragDelay, Character character = null, Enemy enemy = null, int attackBonusOnHit = 0)
        {
            if (character == null && enemy == null)
                throw new System.ArgumentNullException();

            Character = character;
            Enemy = enemy;
            AttackBonusOnHit = attackBonusOnHit;

            // Drops the last 7 characters of the name and appends a unique id, so the name is
            // assumed to end with a 7-character suffix such as "(Clone)"; a shorter name throws.
            name = name.Remove(name.Length - 7) + " #" + Game.Instance.GenerateProjectileId();

            transform.parent = Game.Instance.CurrentPlayArea.ProjectilesRoot;
            transform.position = position;

            // launch the ball
            Rigidbody2D rigidBody = GetComponent<Rigidbody2D>();
            rigidBody.isKinematic = false;
            rigidBody.velocity = startVelocity * Vector2Utils.Euler(angle);

            // Drag is read before it may be zeroed below, so _startDrag always holds the prefab
            // value used later for restoring and scaling.
            _startDrag = rigidBody.drag;

            // we wan't enemy projectiles to go through squares
            GetComponent<Collider2D>().isTrigger = IsEnemy;

            // Drag stays at zero until this time, then MovingUpdate restores the prefab's drag;
            // with a zero or negative delay drag applies from the start.
            _dragTime = Time.time + dragDelay;
            if (dragDelay > 0f)
                rigidBody.drag = 0f;

            // bonus skill on shot or kill
            if (!IsEnemy)
            {
                // define end-of-life on first player turn after shot (because time will be frozen)
                UnityEventHelpers.SafeCreate(ref Game.Instance.NewTurn).AddListener(_onNewTurn = () =>
                {
                    // Counts down per player turn from _bonusLifeTime (set in Start); with the
                    // default 4, the ball explodes on the fourth NewTurn after the shot.
                    _lifetimeLeft--;
                    if (_lifetimeLeft <= 0)
                        ExplodeAndDestroy(GameSettings.GameConstants.ProjectileEnfOfLifeExplosionSize);
                });

                // if the character dies just stop at rest after a while
                Character.OnDead.AddListener(() => // no need to remove, should be gone at the same time then this
                {
                    // The lambda may run after this object is destroyed; Unity's overloaded null
                    // check skips it then. Setting speed just under ProjectileMinSpeed makes
                    // MovingUpdate stop the ball on the next physics step.
                    if (this != null)
                        rigidBody.velocity = rigidBody.velocity.normalized * GameSettings.GameConstants.ProjectileMinSpeed * 0.9f;
                });
            }
            else
            {
                // change to Static layer
                gameObject.layer = 0;
            }

            _ball.SetActive(true);
            if (_bonus != null)
                _bonus.SetActive(false);

            if (Character != null && Character.CardLevel != null && _shotGlow != null)
            {
                var elementColor = GameSettings.ElementsGuiData.GetColor(Character.CardLevel.Element);
                _shotGlow.color = elementColor;
                var gradient = new Gradient();
                gradient.alphaKeys = new GradientAlphaKey[]
                {
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(0f, 1f)
                };
                gradient.colorKeys = new GradientColorKey[]
                {
                    new GradientColorKey(Color.white, 0f),
                    new GradientColorKey(elementColor, .032f),
                    new GradientColorKey(Color.black, .7f),
                    new GradientColorKey(Color.black, 1f)
                };
                var color = _trailParticles.colorOverLifetime;
                color.color = new ParticleSystem.MinMaxGradient(gradient);
            }
            _trailParticles.Play();
        }

        /// Increase the attack of this projectile
        public void IncreaseAttack(int bonus)
        {
            if (bonus > 0)
                AttackBonus += bonus;
        }

        /// Explode, which triggers collision with enemies, and ultimatly destroys this
        public void ExplodeAndDestroy(bool skipExplosion = false)
        {
            // -1 means no explosion effect (fade the ball instead); 0 means the effect at its
            // prefab size.
            ExplodeAndDestroy(skipExplosion ? -1 : 0);
        }

        // to change eg. the speed of enemy projectiles in acidic areas - may be used for ice then water/lightning
        public void AffectSpeed(float proportion)
        {
            var rigidBody = GetComponent<Rigidbody2D>();
            rigidBody.velocity *= proportion;
        }

        public void OnEnemyCollision(Enemy enemy)
        {
            // Counts contacts this physics step; the set keeps each enemy once, so several
            // contacts with one enemy give a single hit.
            _FrameHitCounter += 1;
            _FrameHitEnemies.Add(enemy);
        }

        /// Explode this projectile, trigger effects and destroy the game object
        private void ExplodeAndDestroy(float effectSize)
        {
            // Guards against a second explosion when several triggers fire before Destroy takes
            // effect at frame end.
            if (_beingDestroyed)
                return;
            _beingDestroyed = true;

            // instantiate exploding visual effects
            if (effectSize >= 0f)
            {
                var explosionFx = Game.Instance.InstantiateEffect(_explosionPrefab, transform.position);
                if (effectSize > 0f)
                {
                    foreach (var particlesComponent in explosionFx.GetComponentsInChildren<ParticleSystem>())
                    {
                        particlesComponent.startSize = effectSize;
                    }
                }
            }
            else
            {
                // The ball is moved out of this object so it survives Destroy and can fade out;
                // the coroutine runs on Game because this object is going away.
                _ball.transform.parent = Game.Instance.CurrentPlayArea.EffectsRoot;
                Game.Instance.StartCoroutine(AnimateAlpha(_ball, 0.5f));
            }

            if (_trailParticles.isPlaying)
            {
                _trailParticles.Stop();
                // The trail is detached so its remaining particles finish after this object is
                // destroyed, then remove themselves.
                _trailParticles.transform.parent = Game.Instance.CurrentPlayArea.EffectsRoot;
                _trailParticles.gameObject.AddComponent<Tools.ParticleSystemAutoDestroy>();
            }

            DestroySelf();
        }

        private void DestroySelf()
        {
            // BeforeDestroyed fires before StoppedMoving, and both fire before Destroy, so
            // listeners still see a live object.
            BeforeDestroyed?.Invoke();
            StoppedMoving?.Invoke();

            Destroy(gameObject);
        }

        private IEnumerator AnimateAlpha(GameObject goWithSprites, float duration)
        {
            var sprites = goWithSprites.GetComponentsInChildren<SpriteRenderer>();
            float t = Time.deltaTime;
            while (t < duration)
            {
                sprites.ForEach(s =>
                {
                    var c = s.color;
                    // Alpha falls linearly from 1 to 0 over duration; with 0.5 s, at t = 0.25
                    // alpha is 0.5.
                    c.a = (duration - t) / duration;
                    s.color = c;
                });
                t += Time.deltaTime;
                yield return null;
            }
            // Ensures alpha ends at exactly 0 even if the last frame stepped past duration.
            sprites.ForEach(s =>
            {
                var c = s.color;
                c.a = 0f;
                s.color = c;
            });
        }

        /// Gameplay: Explode this projectile and damage surrounding enemies
        private void ApplyAreaDamage(int damage, float radius)
        {
            var power = GameSettings.GameConstants.BombPushBackForce;
            var enemies = Game.Instance.FindEnemies(transform.position, radius);

            foreach (var enemy in enemies)
            {
                // damages and push back the enemy
                // Note that the enemy may be destroyed when pushed/damaged!
                var distance = Vector2.Distance((Vector2)transform.position, (Vector2)enemy.transform.position);

                // Damage comes before the push; the enemy may be destroyed by TakeDamage, yet its
                // transform and rigidbody are still used below.
                enemy.TakeDamage(damage);

                Vector2 push = (Vector2)enemy.transform.position - (Vector2)transform.position;
                // Force falls linearly with distance: full power at the centre, half at radius/2,
                // zero at the radius edge.
                push = power * (1 - distance / radius) * push.normalized;
                enemy.GetComponent<Rigidbody2D>().AddForce(push);

                Debug.Log("Area damage of " + damage + " and force of " + push.magnitude + " for " + enemy.name + " dist = " + distance);
            }
        }

        /// Enemy Gameplay: reach the player, damage player character and destroy self
        private void DamagePlayerCharacter()
        {
            Character[] characters = Game.LivingCharacters;

            if (characters.Length > 0)
            {
                Vector2 thisPos = transform.position;
                // Picks the living character whose x is nearest to the ball; y is ignored.
                Character targetChar = characters.MinBy(c => Mathf.Abs(c.transform.position.x - thisPos.x));     // simplified the closest path algorithm

                // Recoil hurts the shooting enemy by the target's modifier value before the
                // character takes damage.
                if (targetChar.HasActiveStatModifier(CardStatModifier.CardStatChange.Recoil))
                    Enemy.TakeDamage(targetChar.GetStatModifierValue(CardStatModifier.CardStatChange.Recoil));

                targetChar.TakeDamage(Attack);

                HitPlayerCharacter?.Invoke();
            }

            // Runs even when no character is alive, so the projectile always ends here.
            ExplodeAndDestroy();
        }

        private void Start()
        {
            _lifetimeLeft = _bonusLifeTime;

            _FrameHitEnemies = new HashSet<Enemy>();
            // When enemies may be hit only once, _hitList records them; while it stays null, the
            // same enemy can be hit again in later steps.
            if (GameSettings.GameConstants.PlayerProjectileHitEnemiesOnce)
            {
                _hitList = new List<Enemy>();
            }
        }

        private void OnDestroy()
        {
            // The ball may go without exploding (off screen, or with its play area), so the turn
            // listener is released here.
            if (_onNewTurn != null && Game.Instance != null)
                Game.Instance.NewTurn.RemoveListener(_onNewTurn);
        }

        private void FixedUpdate()
        {
            // Hits collected by OnCollisionEnter2D since the last step are applied here once per
            // physics step.
            if (_FrameHitEnemies.Count > 0)
            {
                if (_FrameHitCounter % 2 != 0)   // should always happn 2 by 2 if double synch Update() not out of alignment
                    Debug.LogError("Collision Miss! _FrameHitCounter=" + _FrameHitCounter);

                foreach (var hitEnemy in _FrameHitEnemies)
                {
                    if (!hitEnemy.IsDead)
                    {
                        if (_hitList == null || !_hitList.Contains(hitEnemy))
                        {
                            // Recoil damages the shooting character by the enemy's modifier value.
                            if (hitEnemy.HasActiveStatModifier(CardStatModifier.CardStatChange.Recoil))
                                Character.TakeDamage(hitEnemy.GetStatModifierValue(CardStatModifier.CardStatChange.Recoil));

                            // Attack is read per enemy, so a bonus from AttackBonusOnHit already
                            // adds to the next enemy hit in the same step.
                            var realDamage = hitEnemy.TakeDamage(CalculateDamage(Attack, Character.CardLevel.Element, hitEnemy.CardLevel.Element));
                            if (_hitList != null)
                                _hitList.Add(hitEnemy);

                            if (realDamage > 0)
                                HitEnemyWithDamages?.Invoke();
                            else
                                HitEnemyNoDamage?.Invoke();

                            if (AttackBonusOnHit > 0)
                            {
                                AttackBonus += AttackBonusOnHit;
                                Debug.Log("Projectile got attack bonus of " + AttackBonusOnHit);
                            }
                        }
                    }
                }

                // security
                _FrameHitCounter = 0;
                // Cleared after the loop so each batch of hits is applied only once.
                _FrameHitEnemies.Clear();
            }

            // check if it's out of screen
            var screenPos = Camera.main.WorldToScreenPoint(transform.position);
            // Allows a margin of 10% of screen width on every side; on a 1080-pixel-wide screen a
            // ball more than 108 px outside is removed.
            float gap = 0.1f * Screen.width;

            if (screenPos.x < -gap || screenPos.y < -gap || screenPos.x > Screen.width + gap || screenPos.y > Screen.height + gap)
            {
                Debug.LogError("Destroying out of screen projectile: " + name);

                // Removed without an explosion effect.
                DestroySelf();

                return;
            }

            if (!IsBonus)
            {
                MovingUpdate();
            }
        }

        /// Gameplay: Check collisions
        private void OnCollisionEnter2D(Collision2D coll)
        {
            var enemy = coll.gameObject.GetComponent<Enemy>();
            if (enemy != null)
            {
                OnEnemyCollision(enemy);
            }
            else
            {
                bool onPlayer = Game.Player.IsHitZone(coll.transform);
                // Collisions with other projectiles raise no wall bounce event.
                var isProjectile = coll.collider.GetComponent<Projectile>() != null; // prevent top of the heap projectile to play collision fx...

                if (!onPlayer && !isProjectile)
                {
                    BouncedOnWall?.Invoke();
                }
            }
        }

        /// Gameplay: Check collisions with player character and triggers
        private void OnTriggerEnter2D(Collider2D coll)
        {
            // Enemy projectiles are triggers, so they reach the player through this handler rather
            // than OnCollisionEnter2D.
            if (IsEnemy)
            {
                if (Game.Player.IsHitZone(coll.transform))
                {
                    DamagePlayerCharacter();
                    return;
                }
            }
            else if (IsBonus)
            {
                // Once the ball has become a bonus, it reacts only to other projectiles passing
                // through it.
                var collidingProj = coll.GetComponent<Projectile>();
                if (collidingProj != null)
                {
                    BonusHitByProjectile(collidingProj);
                }
            }
            else
            {
                var spellOrb = coll.GetComponentInParent<SpellOrb>();

                if (spellOrb != null)
                {
                    spellOrb.ActivateSpell(Character);
                }
                else if (coll.GetComponent<Bonus>() != null)
                {
                    Game.Instance.InstantiateEffect(_bonusHitEffect, coll.transform.position);
                }
            }
        }

        /// Use the dictionary {Element, weakest against} to compute damage dealt by a given element
        private int CalculateDamage(int baseDammage, Element attackElement, Element targetElement)
        {
            if (!GameSettings.GameConstants.EnableElementalBonuses)
                return baseDammage;

            // Ice targets are treated as Water, so Ice is never the weak target itself.
            if (targetElement == Element.Ice)
                targetElement = Element.Water;

            var weakestAgainsts = new Dictionary<Element, Element>
            {
                { Element.Water, Element.Fire },
                { Element.Ice, Element.Fire },      // Ice not made weakest, only shooting element
                { Element.Fire, Element.Earth },
                { Element.Earth, Element.Water },
                { Element.Light, Element.Dark },
                { Element.Dark, Element.Light },
            };

            // Only a matching attacker/target pair gets the bonus; any other pair keeps the base
            // damage.
            if (weakestAgainsts.TryGetValue(attackElement, out var weakness) && targetElement == weakness)
            {
                var dmgMult = 1.5f;

                // Multiplies by 1.5; the +0.1 makes half values round up: 5 gives 7.5 + 0.1 = 7.6,
                // rounded to 8.
                var result = Mathf.RoundToInt(baseDammage * dmgMult + 0.1f);
                Debug.LogWarningFormat("Adventage: {0} against {1}; {2} damage instead of {3}", attackElement, targetElement, result, baseDammage);
                return result;
            }

            return baseDammage;
        }

        #region MovingBall
        
        // animation while moving
        private void MovingUpdate()
        {
            // Moving logic only applies while the rigidbody is not kinematic.
            if (IsBonus) throw new System.InvalidOperationException();

            var rigidBody = GetComponent<Rigidbody2D>();

            if (IsEnemy)
            {
                // accelerate!!
                rigidBody.AddForce(GameSettings.GameConstants.EnemyProjectileAccelerationForce * Time.deltaTime * rigidBody.velocity.normalized);
            }
            else
            {
                // Restores the prefab drag once the delay set in Initialize has passed.
                if (rigidBody.drag == 0f && _dragTime <= Time.time)
                    rigidBody.drag = _startDrag;

                // adding friction if speed too low and avoiding twirls
                if (rigidBody.velocity.magnitude < GameSettings.GameConstants.ProjectileSlowDownTreshold)
                {
                    // The first slow frame is remembered; drag then rises from _startDrag to (1 +
                    // ProjectileDragFactor) times it over one second.
                    if (_incDragTime == 0f)
                        _incDragTime = Time.time;
                    rigidBody.drag = (1f + GameSettings.GameConstants.ProjectileDragFactor * Mathf.Clamp01(Time.time - _incDragTime)) * _startDrag;
                }
            }

            // if the speed is too low, stop the ball.
            if (rigidBody.IsSleeping() || rigidBody.velocity.magnitude < GameSettings.GameConstants.ProjectileMinSpeed)
            {
                // Set before any branch so the ball counts as dead whether it is destroyed, turned
                // into a bonus or exploded.
                IsDead = true;
                if (this.IsEnemy)
                {//if an enemy projectile doesnt hit hte player, no problem!
                    DestroySelf();
                    //but for now shouldn't happen
                    if (this.IsEnemy)
                        Debug.LogError("An enemy projectile didn't hit the player: " + name);
                }
                else if (GameSettings.GameConstants.PlayerProjectileLeaveBonus && _bonus != null)
                {
                    // convert to bonus, with damned tricks
                    rigidBody.isKinematic = true;
                    // A trigger collider lets later balls pass through the bonus and raise
                    // OnTriggerEnter2D instead of bouncing off it.
                    GetComponentInChildren<Collider2D>().isTrigger = true;   // fix default hit fx sometimes triggered
                    _trailParticles.Stop();
                    _ball.SetActive(false);
                    // With isKinematic now true, IsBonus returns true and MovingUpdate is no
                    // longer called.
                    _bonus.SetActive(true);
                    Destroy(GetComponent<Rigidbody>());
                }
                else
                {
                    // explode if the speed is low enough - no matter if enemy or player or bonusmissile
                    ExplodeAndDestroy(true);
                }
            }
        }
        #endregion
    }
}
