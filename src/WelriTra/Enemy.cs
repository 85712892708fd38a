/*
 * Runs one enemy card on the board, from Initialize, which has to be called once with a CardLevel
 * before Unity calls Start and before Update does any work, through its turns to its death. Stat
 * modifiers go into a StatsHandler whose callbacks change health, max health and the attack
 * countdown. The game's NewTurn and EnemyPhaseEnd events, subscribed in Start, move the countdown
 * along, and when it reaches 1 the caller's OnEnemyAttack throws a projectile and casts the card's
 * spells after a short delay. TakeDamage and RestoreHealth change Health, which resizes the body
 * and starts a coloured glow that Update fades out; at zero health a one-time death sequence runs
 * and the object is destroyed.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using MoreLinq;

using WelriTra.Data;


namespace WelriTra
{
  /// <summary>
  /// Clicking any child in the Scene view selects this root object.
  /// </summary>
  [SelectionBase]
    public class Enemy : MonoBehaviour, ICardRenderer, IEntityWithStats, IKillableEntity, ICardEntity, IEntity
    {
        //to set from the editor
        [SerializeField] SpriteRenderer _cardSprite;
        [SerializeField] SpriteRenderer _frameSprite;
        [SerializeField] SpriteRenderer _glowSprite;
        [SerializeField] SpriteRenderer _elementSprite;
        [SerializeField] Transform _autoScale;
        /// <summary>
        /// When true, Destroy waits _glowAnimDuration seconds so the dead branch of UpdateColor can
        /// fade the card out; otherwise the object goes at the end of the frame.
        /// </summary>
        [SerializeField] bool _fadeOutOnDeath = false;
        /// <summary>
        /// Its child texts show the countdown; UpdateCountdown writes them and
        /// ScaleAndFadeCountdown shrinks and hides them when a shot starts.
        /// </summary>
        [SerializeField] Transform _countdownNumber;
        /// <summary>
        /// Its material is replaced in Start by a per-instance copy tinted with the element colour,
        /// and Update feeds it the countdown each frame.
        /// </summary>
        [SerializeField] SpriteRenderer _countdownSprite;
        /// <summary>
        /// The parent of this transform is the root scanned in Start for the sprites and texts that
        /// fade out on death.
        /// </summary>
        [SerializeField] Transform _attackBonusTransform;
        [SerializeField] Transform _shieldTransform;
        [SerializeField] Transform _poisonEffectTransform;
        [SerializeField] Transform _recoilEffectTransform;
        /// <summary>
        /// Length of the glow fade in seconds, and also the destroy delay used when fading out on
        /// death.
        /// </summary>
        [SerializeField] float _glowAnimDuration = 1.2f;
        [SerializeField] GameObject _explosionPrefab;
        [SerializeField] Projectile _projectilePrefab;
        [SerializeField] GameObject _hitNumberPrefab;
        /// <summary>
        /// Used both for heal hit numbers and for the heal glow colour.
        /// </summary>
        [SerializeField] Color _healEffectTextColor;
        /// <summary>
        /// Parent of the spell logo sprites built in Initialize; it is hidden once the spells are
        /// cast.
        /// </summary>
        [SerializeField] Transform _spellLogosLocation;
        [SerializeField] ParticleSystem _shootChargeEffect;

        //internal data
        String _safeName;
        /// <summary>
        /// Makes the first countdown display immediate and without the scale animation; OnNewTurn
        /// clears it.
        /// </summary>
        bool _isFirstTurn = true;
        /// <summary>
        /// Seconds between the start of an attack and the projectile launch and spell cast,
        /// matching the charge effect.
        /// </summary>
        float _delayToShootForAnim = 0.5f;
        /// <summary>
        /// Makes the death sequence run once even if TakeDamage hits the enemy again while its
        /// health stays at zero.
        /// </summary>
        bool _deathRegistered = false;

        /// <summary>
        /// Stays null until Initialize, so IsInitialized is simply a null check on it.
        /// </summary>
        StatsHandler _statsHandler;
        /// <summary>
        /// Per-instance copy taken in Start from _countdownSprite.material, released in OnDestroy.
        /// </summary>
        Material _countdownMaterial;

        /// <summary>
        /// Rest colour of the glow sprite, captured in Start; glow fades blend back towards it.
        /// </summary>
        Color _glowSpriteColor;
        /// <summary>
        /// Red for damage or the heal colour, set by GlowAnimation.
        /// </summary>
        Color _currentGlowColor;
        /// <summary>
        /// Counts down from _glowAnimDuration to 0 in Update and weights the colour blend in
        /// UpdateColor.
        /// </summary>
        float _glowAnimTime;


        /// <summary>
        /// Both getters search the children on every call; nothing is cached.
        /// </summary>
        public UnityEngine.Renderer[] CountDownNumberRenderers{ get { return _countdownNumber.GetComponentsInChildren<UnityEngine.Renderer>(); } }
        public UnityEngine.Renderer[] SpellLogosRedenrers { get { return _spellLogosLocation.GetComponentsInChildren<UnityEngine.Renderer>(); } }

        /// <summary>
        /// Filled in Start, including inactive children, and faded with the card when dead.
        /// </summary>
        SpriteRenderer[] _spellEffectsSprites;
        TextMesh[] _spellEffectsTexts;

        /// <summary>
        /// When set, OnDestroy spawns a copy at the enemy's position if the game still lists living
        /// enemies and has a play area.
        /// </summary>
        Bonus _bonusToShowOnDestroy;


        public CardLevel CardLevel { get; private set; }
        /// <summary>
        /// Stat multiplier offset: health and base attack are scaled by 1 + Handicap in
        /// ApplyHandicap.
        /// </summary>
        public float Handicap { get; private set; }

        // State
        public bool IsDead { get { return Health <= 0; } }
        public bool IsReady { get { return GetComponent<Tools.ScaleAnimation>() == null; } }
        public int Health { get; private set; }
        public int MaxHealth { get; private set; }
        /// <summary>
        /// Base attack 4 with Handicap 0.5 gives RoundToInt(6.0001) = 6, plus any attack bonus.
        /// </summary>
        public int Attack { get { return ApplyHandicap(CardLevel.Attack) + AttackBonus; } }
        public int AttackBonus { get { return _statsHandler.GetStatValue(CardStatModifier.CardStatChange.Attack); } }
        public int Shield { get { return _statsHandler.GetStatValue(CardStatModifier.CardStatChange.Shield); } }
        /// <summary>
        /// Adds to the damage taken in TakeDamage and is shown netted against Shield in Update.
        /// </summary>
        public int NegativeShield { get { return _statsHandler.GetStatValue(CardStatModifier.CardStatChange.NegativeShield); } }
        public int PoisonEffect { get { return _statsHandler.GetStatValue(CardStatModifier.CardStatChange.Poison); } }
        public int RecoilEffect { get { return _statsHandler.GetStatValue(CardStatModifier.CardStatChange.Recoil); } }
        /// <summary>
        /// 1 means this enemy attacks in the coming enemy phase; OnEnemyAttack sets it to 0 and the
        /// next OnNewTurn reloads it from the card's Cooldown.
        /// </summary>
        public int TurnsBeforeAttack { get; private set; }
        /// <summary>
        /// Set only by CastSpell; once true, CastSpell does nothing more.
        /// </summary>
        public bool SpellsCasted { get; private set; }

        // UNITY EVENTS
        public UnityEngine.Events.UnityEvent ProjectileShot = new UnityEngine.Events.UnityEvent();
        public UnityEngine.Events.UnityEvent BouncedOnWall = new UnityEngine.Events.UnityEvent();
        public UnityEngine.Events.UnityEvent HitEnemyWithDamages = new UnityEngine.Events.UnityEvent();
        public UnityEngine.Events.UnityEvent HitEnemyNoDamage = new UnityEngine.Events.UnityEvent();
        public UnityEngine.Events.UnityEvent OnHealed = new UnityEngine.Events.UnityEvent();
        public UnityEngine.Events.UnityEvent OnHit = new UnityEngine.Events.UnityEvent();
        /// <summary>
        /// Carries the damage left after the shield, not the amount requested.
        /// </summary>
        public UnityEventWithInt OnDamaged = new UnityEventWithInt();
        public UnityEngine.Events.UnityEvent OnKilled = new UnityEngine.Events.UnityEvent();

        /// <summary>
        /// Sum of damage after the shield since the last OnNewTurn reset.
        /// </summary>
        public int DamagesThisTurn { get; private set; }


        #region IEntity
        /// <summary>
        /// Unity's overloaded == makes a destroyed component compare equal to null, so these return
        /// null instead of throwing on a destroyed enemy.
        /// </summary>
        Transform IEntity.Transform { get { return this == null ? null : this.transform; } }
        GameObject IEntity.GameObject { get { return this == null ? null : this.gameObject; } }
        /// <summary>
        /// Reports Element.None before Initialize has set the card.
        /// </summary>
        Element ICardEntity.CardElement { get { return CardLevel == null ? global::Element.None : CardLevel.Element; } }
        #endregion


        private bool IsInitialized
        {
            get
            {
                return _statsHandler != null;
            }
        }


        /// <summary>
        /// Throws InvalidOperationException on a second call and ArgumentNullException for a null
        /// card; Start reads CardLevel, so this has to run before it.
        /// </summary>
        public void Initialize(WelriTra.Data.CardLevel cardLevel, float handicap = 0f)
        {
            if (IsInitialized)
                throw new InvalidOperationException();

            if (cardLevel == null)
                throw new ArgumentNullException();

            // The name is cached for the log lines.
            _safeName = name;
            CardLevel = cardLevel;
            Handicap = handicap;

            // Health changes of 0 or more heal and negative ones go through TakeDamage, so -3
            // becomes TakeDamage(3) and the shield still applies. Max health changes leave Health
            // alone. Countdown changes are clamped to at least 1, so TurnsBeforeAttack 2 with a
            // change of -3 gives 1 and the countdown display is refreshed.
            _statsHandler = new StatsHandler(
                hp => { if (hp >= 0) RestoreHealth(hp); else TakeDamage(-hp); },
                tc => MaxHealth += tc,
                c => { TurnsBeforeAttack = Mathf.Max(1, TurnsBeforeAttack + c); StartCoroutine(UpdateCountdown()); }
            );

            // UpdateScale runs after Health is set, so the body is sized for full health.
            MaxHealth = ApplyHandicap(cardLevel.Health);
            Health = MaxHealth;
            UpdateScale();

            // Spell logos
            GameObject[] spellObjects = CardLevel.Spells.Select(s =>
                Tools.GameObjectUtilities.CreateObjectForSprite(s.Name.ToString(), GameSettings.SpellsGuiData.GetSprite(s.Name))).ToArray();
            // Each logo sits 0.3 local units right of the previous one, so index 2 lands at x =
            // 0.6. A null object is skipped but keeps its slot, leaving a gap.
            for (int id = 0; id < spellObjects.Length; id++)
            {
                GameObject go = spellObjects[id];
                if (go != null)
                {
                    Transform t = go.transform;
                    t.parent = _spellLogosLocation;
                    t.localPosition = Vector2.zero;
                    t.localPosition += id * 0.3f * Vector3.right;
                    t.localScale = new Vector3(0.03f, 0.03f, 1f);
                    // The Enemies sorting layer at order 20 draws the logos over the card sprites.
                    t.GetComponent<SpriteRenderer>().sortingLayerName = "Enemies";
                    t.GetComponent<SpriteRenderer>().sortingOrder = 20;
                }
            }

            //pop in animation
            float oldAutoScale = transform.localScale.x;
            // UpdateScale has just set the health-based scale, kept in oldAutoScale; localScale is
            // reset to one and that value is handed to Tools.ScaleAnimation.Animate.
            transform.localScale = Vector3.one;
            Tools.ScaleAnimation.Animate(gameObject, oldAutoScale, 0.3f, 1f);

            _elementSprite.sprite = GameSettings.ElementsGuiData.GetSprite(cardLevel.Element);
            // The element icon is only shown when elemental bonuses are enabled in the game
            // constants.
            _elementSprite.enabled = GameSettings.GameConstants.EnableElementalBonuses;

            // Shows the starting countdown straight away, because _isFirstTurn is still true.
            StartCoroutine(UpdateCountdown());
        }

        /// <summary>
        /// Take damage and return the actually dealt damage
        /// </summary>
        /// <param name="damage">expecting damages > 0</param>
        /// <returns>received damage. can be 0</returns>
        public int TakeDamage(int damage)
        {

            // Zero or negative damage is logged and treated as 0, yet NegativeShield can still
            // turn it into real damage: 0 with NegativeShield 2 and Shield 0 deals 2.
            if (damage <= 0)
            {
                Debug.LogWarning("Trying to deal " + damage + " damage to Enemy '" + _safeName + "'");
                damage = 0;
            }

            // The amount before the shield, kept for the log lines.
            float receivedDamages = damage;

            // Dealt damage is mitigated by shield
            damage = Mathf.Max(0, damage + NegativeShield - Shield);

            // Damage 5 with Shield 3 and NegativeShield 1 deals 3. A fully blocked hit returns 0
            // without animations or events.
            if (damage <= 0)
            {
                Debug.Log("Enemy '" + _safeName + "' blocked " + receivedDamages + " damage, health = " + Health);

                return damage;
            }

            // Health never goes below 0.
            Health = Mathf.Max(0, Health - damage);

            Debug.Log("Enemy '" + _safeName + "' received " + damage + " damage out of " + receivedDamages + ", new health = " + Health);

            if (damage > 0)
            {
                HitPointAnimation(damage);

                UpdateScale();

                GlowAnimation(false);

                // Only damage that got past the shield is counted.
                DamagesThisTurn += damage;

                if (OnDamaged != null)
                    OnDamaged.Invoke(damage);

                if (!IsDead)
                {
                    if (OnHit != null)
                        OnHit.Invoke();
                }
                else if (!_deathRegistered)
                {
                    // Set before the effects so that later hits at zero health skip this block.
                    _deathRegistered = true;

                    // Switch to the dead layer
                    GetComponentsInChildren<Transform>().ForEach(t => t.gameObject.layer = Game.DeadEnemyLayer);

                    // Spawn the death effect
                    Game.Instance.InstantiateEffect(_explosionPrefab, transform.position);

                    // Disable particle systems
                    foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
                        ps.Stop();

                    // Disable sprites
                    var spritesToDisable = GetComponentsInChildren<SpriteRenderer>().Where(sr => sr != _cardSprite && sr != _frameSprite && sr != _glowSprite);
                    // The card, frame and glow sprites stay active so UpdateColor can fade them;
                    // every other child sprite's object is turned off.
                    foreach (var sr in spritesToDisable)
                        sr.gameObject.SetActive(false);

                    if (OnKilled != null)
                        OnKilled.Invoke();

                    // GlowAnimation(false) above has just reset the glow timer, so with fading on,
                    // the alpha in UpdateColor goes from 1/3 to 0 over the same delay.
                    Destroy(gameObject, _fadeOutOnDeath ? _glowAnimDuration : 0f);
                }
            }

            return damage;
        }

        /// <summary>
        /// Restores health and returns the new health amount.
        /// </summary>
        public int RestoreHealth(int points)
        {
            // Points of 0 or less do nothing and the current health is returned. Health 8, max 10,
            // 5 points gives 10, while the hit number still shows 5.
            if (points > 0)
            {
                Health = Mathf.Min(Health + points, MaxHealth);

                // The negative value tells HitPointAnimation to use the heal colour.
                HitPointAnimation(-points);
                GlowAnimation(true);
                UpdateScale();

                if (OnHealed != null)
                    OnHealed.Invoke();

                Debug.Log("Enemy '" + _safeName + "' received " + points + " health points, new health = " + Health);
            }

            return Health;
        }

        /// <summary>
        /// The sign picks the colour and the absolute value is shown. Only the first TextMesh of
        /// the spawned object is recoloured for heals.
        /// </summary>
        public void HitPointAnimation(int damages)
        {
            //Hit numbers
            if (_hitNumberPrefab != null)
            {
                GameObject spawnedHitObj = Game.Instance.InstantiateEffect(_hitNumberPrefab, transform.position);
                TextMesh[] numberLogo = spawnedHitObj.GetComponentsInChildren<TextMesh>();
                numberLogo.ForEach(tx => tx.text = Localisation.Number(Mathf.Abs(damages)));
                if (damages < 0)
                    numberLogo[0].color = _healEffectTextColor;//heal
            }
        }

        /// <summary>
        /// animate the glow sprite accordingly
        /// </summary>
        public void GlowAnimation(bool heal)
        {
            // Sets both colours at once and restarts the timer; UpdateColor then fades them back
            // over _glowAnimDuration.
            _currentGlowColor = heal ? _healEffectTextColor : Color.red;
            _glowSprite.color = _currentGlowColor;
            _frameSprite.color = _currentGlowColor;
            _glowAnimTime = _glowAnimDuration;
        }


        /// <summary>
        /// Dead enemies ignore new modifiers. The handler decides whether a modifier applies, and a
        /// rejection is only logged.
        /// </summary>
        public void AddStatModifier(CardStatModifier statMod)
        {
            if (IsDead)
                return;

            bool success = _statsHandler.AddModifier(statMod);

            if (success)
                Debug.Log("Enemy " + _safeName + " got stat modifier: " + statMod);
            else
                Debug.LogWarning("Enemy " + _safeName + " not affected by " + statMod.Stat + " stat modifier");
        }

        public bool HasActiveStatModifier(CardStatModifier.CardStatChange statChange)
        {
            return _statsHandler.HasStat(statChange);
        }

        public int GetStatModifierValue(CardStatModifier.CardStatChange statChange)
        {
            return _statsHandler.GetStatValue(statChange);
        }

        /// <summary>
        /// Works on dead enemies too; only a successful removal is logged.
        /// </summary>
        public void RemoveStatModifier(CardStatModifier statMod)
        {
            bool success = _statsHandler.RemoveModifier(statMod);

            if (success)
                Debug.Log("Enemy " + _safeName + " lost stat modifier: " + statMod);
        }

        /// <summary>
        /// Acts only when the countdown is exactly 1 and the enemy is alive. Setting it to 0 makes
        /// the next OnNewTurn reload the Cooldown. The returned projectile is still inactive and is
        /// launched after the delay; otherwise the result is null.
        /// </summary>
        public Projectile OnEnemyAttack()
        {
            Projectile retProj = null;

            if (TurnsBeforeAttack == 1 && !IsDead)
            {
                TurnsBeforeAttack = 0;
                this.ExecuteAfterDelay(CastSpell, _delayToShootForAnim);
                retProj = ThrowProjectile();
            }
            return retProj;
        }


        /// <summary>
        /// Only the card face sprite changes; the frame and glow sprites keep theirs.
        /// </summary>
        void ICardRenderer.SetSprite(Sprite sprite)
        {
            _cardSprite.sprite = sprite;
        }

        void UpdateScale()
        {
            // Read before the resize so the child's world size before and after can be compared.
            float oldAutoScale = _autoScale.lossyScale.x;

            // Health is divided by 1 + Handicap, so handicapped enemies are not larger. With min
            // 0.5, dampening 0.5, growth 0.1 and Health 16 at Handicap 0, scale = 0.5 + 4 × 0.1 =
            // 0.9.
            float scale = GameSettings.GameConstants.EnemyMinScale + Mathf.Pow(Health / (1f + Handicap), GameSettings.GameConstants.EnemyScaleDampening) * GameSettings.GameConstants.EnemyScaleGrowth;
            transform.localScale = new Vector3(scale, scale, 1f);
            // Mass follows the scale, so bigger enemies push harder in collisions.
            GetComponent<Rigidbody2D>().mass = scale * GameSettings.GameConstants.EnemyScaleToMassRatio;

            // Ratio of the child's old world size to its new one. If the body shrinks and the
            // child's world size drops from 1 to 0.8, the ratio is 1.25 and the local scale is
            // multiplied by it to bring the child back to its old size, after shifting it along
            // transform.up by half its local width times (1 − ratio).
            float invAutoScale = oldAutoScale / _autoScale.lossyScale.x;
            _autoScale.localPosition -= 0.5f * _autoScale.localScale.x * (1f - invAutoScale) * transform.up;
            Vector3 s = invAutoScale * _autoScale.localScale;
            s.z = 1f;
            _autoScale.localScale = s;
        }

        /// <summary>
        /// While alive, the colour moves linearly from the glow colour, when the timer is full, to
        /// the rest colour at 0; the weights add up to the duration, which is why the sum is
        /// divided by it. When dead, every faded item gets alpha = time / (3 × duration).
        /// </summary>
        void UpdateColor()
        {
            float glowOverTime = _glowAnimDuration - _glowAnimTime;
            if (IsDead)
            {
                Color ctmp = Color.white;

                ctmp.a = 1f * _glowAnimTime / (_glowAnimDuration * 3f);
                _cardSprite.color = ctmp;

                ctmp = (Color.red * _glowAnimTime + _glowSpriteColor * glowOverTime) / 1.2f;
                ctmp.a = 1f * _glowAnimTime / (_glowAnimDuration * 3f);
                _glowSprite.color = ctmp;

                ctmp = (Color.red * _glowAnimTime + Color.white * glowOverTime) / 1.2f;
                ctmp.a = 1f * _glowAnimTime / (_glowAnimDuration * 3f);
                _frameSprite.color = ctmp;

                ctmp = Color.white;
                ctmp.a = 1f * _glowAnimTime / (_glowAnimDuration * 3f);

                foreach (SpriteRenderer sr in _spellEffectsSprites)
                    sr.color = ctmp;

                foreach (TextMesh tm in _spellEffectsTexts)
                {
                    Color txtCol = tm.color;
                    txtCol.a = ctmp.a;
                    tm.color = txtCol;
                }
            }
            else
            {
                _glowSprite.color = (_currentGlowColor * _glowAnimTime + _glowSpriteColor * glowOverTime) / _glowAnimDuration;
                _frameSprite.color = (_currentGlowColor * _glowAnimTime + Color.white * glowOverTime) / _glowAnimDuration;
            }
        }

        /// <summary>
        /// Runs at most once. Each spell gets a temporary sprite object at the enemy's position
        /// under SpellsRoot, on the spell layer, which is passed to the spell and then destroyed.
        /// The lists of living enemies and characters are taken once, before the loop. The logos
        /// are hidden even when the card has no spells.
        /// </summary>
        void CastSpell()
        {
            if (!SpellsCasted && !IsDead)
            {
                SpellsCasted = true;

                if (CardLevel != null && CardLevel.Spells.Count > 0)
                {
                    float particleSize = GameSettings.GameConstants.SpellAnimParticleSize;

                    Character[] characters = Game.LivingCharacters;
                    Enemy[] enemies = Game.Instance.LivingEnemies;

                    foreach (var spell in CardLevel.Spells)
                    {
                        GameObject effectObj = Tools.GameObjectUtilities.CreateObjectForSprite(spell.Name.ToString(), GameSettings.SpellsGuiData.GetSprite(spell.Name));
                        if (effectObj != null)
                        {
                            Transform effectTransform = effectObj.transform;
                            effectTransform.parent = Game.Instance.CurrentPlayArea.SpellsRoot;
                            effectTransform.position = transform.position;
                            effectTransform.localScale = new Vector3(particleSize, particleSize, 1f);

                            effectTransform.GetComponentsInChildren<Transform>().
                                ForEach(t => t.gameObject.layer = Game.SpellLayer);

                            spell.CastSpell(effectTransform, this, enemies, characters);

                            Destroy(effectObj);
                        }
                    }
                }
                _spellLogosLocation.gameObject.SetActive(false);
            }

        }

        private Projectile ThrowProjectile()
        {
            Projectile retProj = null;
            if (!IsDead)
            {
                // The projectile starts half the enemy's world height below its centre.
                float offsetProj = 0.5f * transform.lossyScale.y;
                Vector2 projPos = (Vector2)transform.position + offsetProj * Vector2.down;

                // Straight down, used when no character is alive.
                float angle = -90f;

                Vector2[] characterPositions = Game.LivingCharacters.Select(c => (Vector2)(c.transform.position)).ToArray();

                if (characterPositions.Length > 0)
                {
                    // Targets the character closest horizontally, at the player's hit-zone height,
                    // moved up to ±40% of the active character's width: a width of 2 gives ±0.8.
                    Vector2 positionToShoot = characterPositions.MinBy(p => Mathf.Abs(p.x - projPos.x));
                    float width = Game.Player.Deck.ActiveCharacter.transform.lossyScale.x;
                    positionToShoot.y = Game.Player.HitZoneY;
                    positionToShoot.x += width * 0.8f * (UnityEngine.Random.value - 0.5f); // Random spot within character width
                    angle = Mathf.Atan2(positionToShoot.y - projPos.y, positionToShoot.x - projPos.x) * Mathf.Rad2Deg;
                }

                _shootChargeEffect.Play();
                StartCoroutine(ScaleAndFadeCountdown());

                // Created inactive so it does nothing during the charge delay. The position and
                // angle captured now are used when it is activated.
                retProj = Instantiate(_projectilePrefab);
                retProj.gameObject.SetActive(false);

                //shoot projectile after animation
                this.ExecuteAfterDelay(
                    new Action(() =>
                    {
                        retProj.gameObject.SetActive(true);
                        retProj.Initialize(projPos, angle, GameSettings.GameConstants.EnemyProjectileSpeed, 0f, null, this, 0);
                        // The stats handler is told about the shot only once the projectile has
                        // actually been launched.
                        _statsHandler.OnShoot();

                        if (ProjectileShot != null)
                            ProjectileShot.Invoke();
                    }
                ), _delayToShootForAnim);

            }
            return retProj;
        }

        /// <summary>
        /// Each frame for about 0.2 s the number shrinks by 10% and its text alpha halves, so the
        /// number of steps depends on frame rate: at 60 fps about 12 frames give 0.9^12 ≈ 0.28.
        /// </summary>
        IEnumerator ScaleAndFadeCountdown()
        {
            float t = 0f;
            Vector3 baseScale = _countdownNumber.transform.localScale;

            while (t < 0.2f)
            {
                _countdownNumber.transform.localScale *= 0.9f;
                foreach (var tm in _countdownNumber.GetComponentsInChildren<TextMesh>())
                {
                    Color txtColor = tm.color;
                    txtColor.a *= 0.5f;
                    tm.color = txtColor;
                }

                t += Time.deltaTime;
                yield return null;
            }

            // Hidden, then restored to full scale and alpha with empty text, so the next
            // UpdateCountdown starts clean.
            _countdownNumber.gameObject.SetActive(false);
            _countdownNumber.transform.localScale = baseScale;

            foreach (var tm in _countdownNumber.GetComponentsInChildren<TextMesh>())
            {
                Color txtColor = tm.color;
                txtColor.a = 1f;
                tm.color = txtColor;
                tm.text = string.Empty;
            }
        }

        /// <summary>
        /// Subscribed to EnemyPhaseEnd before OnEnemyPhaseEnd; the handler's pre-new-turn step runs
        /// 0.5 s later, and only while alive.
        /// </summary>
        void OnPreNewTurn()
        {
            if (!IsDead)
                this.ExecuteAfterDelay(_statsHandler.OnPreNewTurn, 0.5F);
        }

        /// <summary>
        /// With Cooldown 3: the attack sets 0, then the turns show 3, 2, 1, and the enemy attacks
        /// again. The countdown moves even when dead, but the stats only update while alive.
        /// </summary>
        void OnNewTurn()
        {
            DamagesThisTurn = 0;

            if (TurnsBeforeAttack <= 0)
            {
                TurnsBeforeAttack = CardLevel.Cooldown;
            }
            else
            {
                TurnsBeforeAttack--;
            }

            if (!IsDead)
                _statsHandler.OnNewTurn(_safeName);

            // StartCoroutine runs UpdateCountdown up to its first yield at once, so it still sees
            // _isFirstTurn as true on the first turn before the next line clears it.
            StartCoroutine(UpdateCountdown());

            _isFirstTurn = false;
        }

        void OnEnemyPhaseEnd()
        {
            if (!IsDead)
                _statsHandler.OnPhaseEnd();
        }

        /// <summary>
        /// OnDestroy spawns the pending bonus, releases the countdown materials and unsubscribes
        /// from the game events.
        /// </summary>
        void OnDestroy()
        {
            // Both checks avoid spawning a bonus while the game itself is being torn down.
            if (_bonusToShowOnDestroy != null && Game.Instance != null)
            {
                Enemy[] enemies = Game.Instance.LivingEnemies;
                PlayArea area = Game.Instance.CurrentPlayArea;
                if (enemies != null && enemies.Length > 0 && area != null)
                {
                    Bonus bonus = Instantiate(_bonusToShowOnDestroy);
                    bonus.IgnoreCollider(GetComponent<Collider2D>());
                    bonus.transform.parent = area.WidgetsRoot;
                    bonus.transform.position = transform.position;
                }
            }

            // Both references to the per-instance countdown material are released here.
            if (IsInitialized && _countdownSprite != null)
                Destroy(_countdownSprite.sharedMaterial);

            if (_countdownMaterial != null)
            {
                Destroy(_countdownMaterial);
                _countdownMaterial = null;
            }

            // The game's events no longer call this enemy once it is gone.
            if (Game.Instance != null)
            {
                Game.Instance.NewTurn.RemoveListener(OnNewTurn);
                Game.Instance.EnemyPhaseEnd.RemoveListener(OnPreNewTurn);
                Game.Instance.EnemyPhaseEnd.RemoveListener(OnEnemyPhaseEnd);
            }
        }

        /// <summary>
        /// Reads CardLevel, so Initialize has to run first.
        /// </summary>
        void Start()
        {
            _safeName = name;

            _glowSpriteColor = _glowSprite.color;

            // Reading .material gives this renderer its own copy, so the tint and cooldown value
            // do not reach other enemies.
            _countdownMaterial = _countdownSprite.material;

            //Set the Element Color to the CountDown Numbers
            Color elementfx = GameSettings.ElementsGuiData.GetColor(CardLevel.Element);
            // Only the RGB comes from the element colour; the material's own alpha is kept.
            elementfx.a = _countdownMaterial.GetColor("_Color").a;
            _countdownMaterial.SetColor("_Color", elementfx);
            _countdownSprite.sharedMaterial = _countdownMaterial;

            // Listen to game events
            UnityEventHelpers.SafeCreate(ref Game.Instance.NewTurn).AddListener(OnNewTurn);
            UnityEventHelpers.SafeCreate(ref Game.Instance.EnemyPhaseEnd).AddListener(OnPreNewTurn);
            UnityEventHelpers.SafeCreate(ref Game.Instance.EnemyPhaseEnd).AddListener(OnEnemyPhaseEnd);

            // Cache references to sprites and texts to animate
            _spellEffectsSprites = _attackBonusTransform.parent.GetComponentsInChildren<SpriteRenderer>(true);
            _spellEffectsTexts = _attackBonusTransform.parent.GetComponentsInChildren<TextMesh>(true);
        }

        /// <summary>
        /// Does nothing until Initialize. The indicators are shown only for non-zero values and
        /// refreshed every frame.
        /// </summary>
        void Update()
        {
            if (IsInitialized)
            {
                // Animations
                UpdateColor();
                _countdownSprite.sharedMaterial.SetFloat("_CooldownValue", TurnsBeforeAttack);

                //UPDATE DISPLAY
                int attackBonus = AttackBonus;
                _attackBonusTransform.gameObject.SetActive(attackBonus > 0);
                if (attackBonus > 0)
                {
                    _attackBonusTransform.GetComponentsInChildren<TextMesh>().ForEach(t => t.text = Localisation.Number(attackBonus));
                }

                // Net shield: Shield 1 with NegativeShield 3 gives −2, shown as the ShieldLower
                // icon with "2".
                int shield = Shield - NegativeShield;
                _shieldTransform.gameObject.SetActive(shield != 0);
                if (shield != 0)
                {
                    _shieldTransform.GetComponent<SpriteRenderer>().sprite = GameSettings.SpellsGuiData.GetSprite(shield > 0 ? Spell.SpellName.Shield : Spell.SpellName.ShieldLower);
                    _shieldTransform.GetComponentsInChildren<TextMesh>().ForEach(t => t.text = Localisation.Number(Mathf.Abs(shield)));
                }

                _poisonEffectTransform.gameObject.SetActive(PoisonEffect > 0);
                if (PoisonEffect > 0)
                {
                    _poisonEffectTransform.GetComponentsInChildren<TextMesh>().ForEach(t => t.text = Localisation.Number(PoisonEffect));
                }

                _recoilEffectTransform.gameObject.SetActive(RecoilEffect > 0);
                if (RecoilEffect > 0)
                {
                    _recoilEffectTransform.GetComponentsInChildren<TextMesh>().ForEach(t => t.text = Localisation.Number(RecoilEffect));
                }

                // Glow fade
                _glowAnimTime -= Time.deltaTime;
                if (_glowAnimTime < 0f)
                    _glowAnimTime = 0f;
            }
        }

        IEnumerator UpdateCountdown()
        {
            // Pause before updating countdown
            float wait = _isFirstTurn ? 0f : _countdownNumber.GetComponent<Tools.ScaleAnimation>().Duration / 2f;

            if (!_isFirstTurn)
                _countdownNumber.GetComponent<Tools.ScaleAnimation>().Play();
            _countdownNumber.gameObject.SetActive(true);

            // Built before the wait, so it shows the value at call time; 0 or less shows empty
            // text.
            string countdownStr = TurnsBeforeAttack <= 0 ? string.Empty : Localisation.Number(TurnsBeforeAttack);

            yield return new WaitForSeconds(wait);

            _countdownNumber.GetComponentsInChildren<TextMesh>().ForEach(t =>
            {
                t.text = countdownStr;
            });

            // The colour animation is on only when the attack is due next phase.
            _countdownNumber.GetComponentInChildren<AnimateTextColor>().enabled = TurnsBeforeAttack == 1;
        }

        void OnCollisionEnter2D(Collision2D coll)
        {
            var enemy = coll.collider.GetComponent<Enemy>();
            if (enemy != null)
            {
                // Dealing damage when collide with an enemy
                if (GameSettings.GameConstants.EnemyHitEnemyHealthLoss > 0f && !enemy.IsDead)
                {
                    int damage = TakeDamage(Mathf.CeilToInt(GameSettings.GameConstants.EnemyHitEnemyHealthLoss * Health));

                    if (damage > 0 && HitEnemyWithDamages != null)
                        HitEnemyWithDamages.Invoke();
                    else if (damage <= 0 && HitEnemyNoDamage != null)
                        HitEnemyNoDamage.Invoke();
                }
            }
            else
            {
                // Projectiles resolve the hit themselves.
                var proj = coll.collider.GetComponent<Projectile>();
                if (proj != null)
                {
                    proj.OnEnemyCollision(this);
                }
                else
                {
                    // Anything that is neither an enemy, a projectile nor the player's hit zone
                    // counts as a wall bounce.
                    if (!Game.Player.IsHitZone(coll.transform))
                    {
                        BouncedOnWall.Invoke();
                    }
                }
            }
        }

        int ApplyHandicap(int stat)
        {
            // Mathf.RoundToInt rounds an exact .5 to the even number; the tiny addition pushes it
            // up instead: 3 × 1.5 = 4.5 becomes 5, not 4.
            return Mathf.RoundToInt(stat * (1f + Handicap) + 0.0001f);
        }

    }
}
