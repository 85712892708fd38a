/*
 * Represents one player card on the battlefield: it tracks health, holds stat modifiers in a
 * StatsHandler, shoots projectiles, casts the card's spells and draws hit, heal and status
 * feedback. Initialize must run once before stats are read, because every bonus property reads the
 * handler it creates. Damage goes from TakeDamage, or from the handler's health callback, into the
 * Health setter, which records amounts that Update later shows through ShowDamages. Game turn,
 * wave and phase events, subscribed in Initialize, advance the modifiers and trigger the spell
 * cast. ElementConvert maps elements to spell names for the level rules.
 */
using System;
using System.Collections;
using System.Linq;

using Tools;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using WelriTra.Data;

namespace WelriTra
{
    [RequireComponent(typeof(Collider2D))]
    public class Character : MonoBehaviour, ICardRenderer, IEntityWithStats, IPointerClickHandler
    {
        [SerializeField]
        private SpriteRenderer _cardSprite;
        [SerializeField]
        private SpriteRenderer _backgroundSprite;
        [SerializeField]
        private Transform _levelTransform;
        [SerializeField]
        private Transform _bitCrystalsTransform;
        [SerializeField]
        private Transform _attackBonusTransform;
        [SerializeField]
        private Transform _shieldTransform;
        [SerializeField]
        private Transform _speedTransform;
        /// <summary>
        /// Number of white-to-colour-to-white cycles played within _hitFlashingDuration after a
        /// hit.
        /// </summary>
        [SerializeField]
        private int _numFlashesOnHit = 2;
        [SerializeField]
        private float _hitFlashingDuration = 1.0f;
        [SerializeField]
        private Color _hitFlashingColor = Color.red;
        /// <summary>
        /// This prefab will be drawn at the character's position when the character gets hurt.
        /// </summary>
        [SerializeField]
        private GameObject _hitNumberPrefab;
        [SerializeField]
        private Color _healEffectTextColor;
        [SerializeField]
        private Transform _spellLogosLocation;
        [SerializeField]
        private SpellOrb _spellOrbPrefab;

        /// <summary>
        /// Invoked with this card's PlayerCardLevel when the character is clicked.
        /// </summary>
        public UnityEventWithPlayerCardLevel _viewCard;

        /// <summary>
        /// The handler is created only in Initialize, so a non-null handler marks the character as
        /// initialized.
        /// </summary>
        private bool IsInitialized
        {
            get { return (_statsHandler != null); }
        }
        public PlayerCardLevel PlayerCardLevel { get; private set; }
        public CardLevel CardLevel { get { return PlayerCardLevel == null ? null : PlayerCardLevel.CardLevel; } }

        public bool IsDead
        {
            get { return (Health <= 0); }
        }
        public int Health
        {
            get { return _currentHealth; }
            // Has no effect once the character is dead, so dying is permanent and Died and OnDead
            // fire once.
            private set
            {
                if (!IsDead)
                {
                    int oldHealth = _currentHealth;
                    // The stored value is clamped to 0..MaxHealth, but the damage and gain figures
                    // below use the unclamped value. For example, old 5 set to -3 stores 0 and
                    // reports 8 damage, and old 8 with +5 at max 10 stores 10 but reports a gain
                    // of 5.
                    int newHealth = Mathf.Clamp(value, 0, MaxHealth);
                    _currentHealth = newHealth;
                    int damage = oldHealth - value;
                    if (damage > 0)
                    {
                        _hitTime = Time.time;
                        _showDamagesTime = Time.time + _showHitDelay;
                        // Hits within the display delay add up and are shown as one number; each
                        // hit pushes the display time back.
                        _lastDamages += damage;

                        Debug.Log("Character '" + name + "' received " + (oldHealth - newHealth) + " damage out of " + damage
                                  + ", new health = " + Health);
                        if (OnHealthLost != null)
                            OnHealthLost.Invoke(damage);
                    }
                    else if (value > oldHealth)
                    {
                        Debug.Log("Character '" + name + "' received " + (newHealth - oldHealth) + " health points, new health = " + newHealth);
                        _showDamagesTime = Time.time + _showHitDelay;
                        // Here damage is negative, so a heal lowers the pending total; if it goes
                        // below zero, ShowDamages shows a heal.
                        _lastDamages += damage;

                        if (OnHealthGain != null)
                            OnHealthGain.Invoke(-damage);
                    }

                    // Only reachable through the damage branch, since the character was alive and
                    // a value at or below zero lowers its health.
                    if (newHealth <= 0)
                    {
                        if(Died != null)
                        {
                            Died();
                        }
                        if (OnDead != null)
                            OnDead.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// The base maximum comes from the card level and the handler's callback; the bonus comes
        /// from the level's health rules.
        /// </summary>
        public int MaxHealth { get { return _maxHealth + _maxHealthBonus; } }
        public int MaxHealthBonus { get { return _maxHealthBonus; } }

        public int Attack
        {
            // Needs the character to be initialized; the bonus comes from active Attack modifiers.
            get { return CardLevel.Attack + AttackBonus; }
        }

        public int AttackBonus
        {
            get { return _statsHandler.GetStatValue(CardStatModifier.CardStatChange.Attack); }
        }

        public int Shield
        {
            get { return _statsHandler.GetStatValue(CardStatModifier.CardStatChange.Shield); }
        }
        public int NegativeShield
        {
            get { return _statsHandler.GetStatValue(CardStatModifier.CardStatChange.NegativeShield); }
        }

        public int SpeedModifier
        {
            // Net speed from modifiers: Speed minus NegativeSpeed, so the result can be negative.
            get
            {
                return
                    _statsHandler.GetStatValue(CardStatModifier.CardStatChange.Speed)
                    - _statsHandler.GetStatValue(CardStatModifier.CardStatChange.NegativeSpeed);
            }
        }

        public int PoisonEffect
        {
            get { return _statsHandler.GetStatValue(CardStatModifier.CardStatChange.Poison); }
        }

        public int RecoilEffect
        {
            get { return _statsHandler.GetStatValue(CardStatModifier.CardStatChange.Recoil); }
        }

        public int ProjAtkBonusOnHit
        {
            get { return _statsHandler.GetStatValue(CardStatModifier.CardStatChange.ProjAtkBonusOnHit); }
        }

        public event DiedHandler Died;
        public delegate void DiedHandler();

        [HideInInspector]
        public UnityEvent OnInitialized = new UnityEvent();
        public UnityEvent ProjectileShot = new UnityEvent();
        public UnityEvent OnSpellCast = new UnityEvent();
        public UnityEventWithInt OnHealthLost = new UnityEventWithInt();
        public UnityEventWithInt OnHealthGain = new UnityEventWithInt();
        [HideInInspector]
        public UnityEvent OnDead = new UnityEvent();

        public bool SpellsCasted { get; private set; }

        /// <summary>
        /// Unity's overloaded equality makes this null for a destroyed object, so callers get null
        /// and not an exception.
        /// </summary>
        Transform IEntity.Transform { get { return (this == null ? null : transform); } }
        GameObject IEntity.GameObject { get { return (this == null ? null : gameObject); } }
        /// <summary>
        /// Falls back to Ether while no card level is set.
        /// </summary>
        Element ICardEntity.CardElement { get { return (CardLevel == null ? Element.Ether : CardLevel.Element); } }

        public void Initialize(PlayerCardLevel playerCardLevel)
        {
            // A second call would create a new handler and add the event listeners again.
            if (IsInitialized)
                throw new InvalidOperationException();

            if (playerCardLevel == null)
                throw new ArgumentNullException();

            if (playerCardLevel.CardLevel == null)
                throw new ArgumentException();

            PlayerCardLevel = playerCardLevel;

            // Must exist before SetupStatModifiers, which adds modifiers through it.
            _statsHandler = new StatsHandler(HealthChangeCallbalck, HealthMaxChangeCallback, null);

            // Averages white with the element colour for a paler tint; the alpha is forced back to
            // opaque.
            Color backgroundColor = 0.5f * (Color.white + GameSettings.ElementsGuiData.GetColor(CardLevel.Element));
            backgroundColor.a = 1.0f;
            _backgroundSprite.color = backgroundColor;

            _currentHealth = CardLevel.Health;
            _maxHealth = CardLevel.Health;

            _levelTransform.GetComponentsInChildren<TextMesh>()
                .ForEach(t => t.text = Localisation.Number(CardLevel.LevelNumber));

            _bitCrystalsTransform.gameObject.SetActive(playerCardLevel.IsBlockchainOwned);

            var spellLogos = CardLevel.Spells
                .Select(s => GameObjectUtilities.CreateObjectForSprite(s.Name.ToString(), GameSettings.SpellsGuiData.GetSprite(s.Name))).ToArray();

            // Logos are laid out 0.3 units apart by index; a null entry leaves a gap but does not
            // shift the later logos.
            for (int i = 0; i < spellLogos.Length; i++)
            {
                GameObject go = spellLogos[i];
                if (go != null)
                {
                    Transform t = go.transform;
                    t.parent = _spellLogosLocation;
                    t.localPosition = Vector2.zero;
                    t.localPosition += i * 0.3f * Vector3.right;
                    t.localScale = new Vector3(0.05f, 0.05f, 1.0f);
                    t.GetComponent<SpriteRenderer>().sortingLayerName = "Player UI";
                    t.GetComponent<SpriteRenderer>().sortingOrder = 20;
                }
            }

            // Must run before health is filled, because it can raise _maxHealthBonus.
            SetupStatModifiers();

            // Starts at full health including any level health bonus, overriding the base value
            // set above.
            _currentHealth = MaxHealth;

            UnityEventHelpers.SafeCreate(ref Game.Instance.NewTurn).AddListener(this.OnNewTurn);
            UnityEventHelpers.SafeCreate(ref Game.Instance.NewWave).AddListener(this.OnNewWave);
            UnityEventHelpers.SafeCreate(ref Game.Instance.EnemyPhaseEnd).AddListener(OnPreNewTurn);
            UnityEventHelpers.SafeCreate(ref Game.Instance.CharacterPhaseEnd).AddListener(OnCharacterPhaseEnd);
            StartCoroutine(UpdateColor());
            OnInitialized.Invoke();
        }

        #region stat-modifier handling
        /// <summary>
        /// Losses go through TakeDamage so shields apply; gains go straight into the setter, which
        /// clamps to MaxHealth.
        /// </summary>
        public void HealthChangeCallbalck(int hp)
        {
            if (hp < 0)
            {
                TakeDamage(-hp);
            }
            else
            {
                Health += hp;
            }
        }
        public void HealthMaxChangeCallback(int hp)
        {
            // Changes only the base maximum; current health is not adjusted here.
            _maxHealth += hp;
        }
        #endregion

        #region protagonist
        public Projectile ThrowProjectile(Vector2 position, float throwAngle)
        {
            Projectile playerProjectile = Game.Instance.CreateProjectile();

            // Team speed plus this character's modifier, floored at zero, is the index into the
            // speed table.
            int speedBonus = Mathf.Max(0, Game.Player.Deck.TeamSpeed + SpeedModifier);
            // SPEED
            float projectileSpeed = GameSettings.GameConstants.PlayerProjectileSpeeds.SafeGetItem(speedBonus);

            float dragDelay = 0.0f; // This variable determines how long the user is required to drag the projectile before it is spawned.

            // Bonus above the speed table picks a drag delay. For example, with 4 speeds, drag
            // delays [0.1, 0.2] and bonus 7, the index is 3, past the table, so the delay is 0.2 +
            // 0.1 * (3 - 2 + 1) = 0.4.
            speedBonus -= GameSettings.GameConstants.PlayerProjectileSpeeds.Length;
            if (speedBonus >= 0)
            {
                int dragDelaysNum = GameSettings.GameConstants.PlayerProjectileDragDelays.Length;
                if (speedBonus < dragDelaysNum)
                {
                    dragDelay = GameSettings.GameConstants.PlayerProjectileDragDelays[speedBonus];
                }
                else
                {
                    // Found the last user defined drag delay, extending the data linearly.
                    dragDelay = GameSettings.GameConstants.PlayerProjectileDragDelays[dragDelaysNum - 1];
                    // With a single entry there is no slope, so the last delay is used as it is.
                    if (dragDelaysNum >= 2)
                    {
                        float diff = dragDelay - GameSettings.GameConstants.PlayerProjectileDragDelays[dragDelaysNum - 2];
                        dragDelay = dragDelay + diff * (speedBonus - dragDelaysNum + 1);
                    }
                }
            }

            // ProjAtkBonusOnHit and SpeedModifier are read before the handler is told of the shot,
            // so the projectile uses the values in force before OnShoot.
            playerProjectile.Initialize(position, throwAngle, projectileSpeed, dragDelay, this, null, ProjAtkBonusOnHit);

            _statsHandler.OnShoot();
            if (ProjectileShot != null)
                ProjectileShot.Invoke();

            return playerProjectile;
        }

        public int TakeDamage(int damage)
        {
            if (damage < 0)
            {
                Debug.LogWarning("Trying to deal " + damage + " damage to Character '" + name + "'");
                damage = 0;
            }

            // Kept only for the log message when the whole hit is blocked.
            float initialDamage = damage;

            // Shield reduces and NegativeShield increases incoming damage, floored at zero. For
            // example, 5 damage with shield 3 and negative shield 1 gives 3.
            damage = Mathf.Max(0, damage + NegativeShield - Shield);
            if (damage <= 0)
            {
                Debug.Log("Character '" + name + "' blocked " + initialDamage + " damage, health = " + Health);
            }
            else
            {
                Health -= damage;
            }

            // Returns the damage after shields, not the health actually lost; it can exceed
            // remaining health, and it is still returned when the character is already dead.
            return damage;
        }

        public int RestoreHealth(int points)
        {
            // Zero or negative amounts are ignored; the return value is the health after clamping.
            if (points > 0)
                Health += points;
            return Health;
        }
        #endregion

        public void RemoveStatModifier(CardStatModifier statMod)
        {
            bool stateModifierRemoved = _statsHandler.RemoveModifier(statMod);
            if (stateModifierRemoved)
            {
                Debug.Log("PlayerCard '" + name + "' lost stat modifier: " + statMod);
            }
        }

        void SetupStatModifiers()
        {
            // Without a valid level, no rule bonuses apply.
            if (!Game.LevelToPlay.IsValid)
                return;

            Level.Rule[] rules = MapUtility.GetRulesForLevel(Game.LevelToPlay);

            foreach (var modRule in rules)
            {
                if (modRule.Stat == CardStat.SpellStrength)
                {
                    if (CardLevel.Spells.Count > 0)
                    {
                        Spell.SpellName? spellName = modRule.Element.ToSpell();
                        // A spell-strength rule applies only when its element maps to the card's
                        // first spell; the bonus is then added to every spell this card casts.
                        if (spellName == CardLevel.Spells[0].Name && spellName != null)
                        {
                            _spellBonus += modRule.Bonus;
                        }
                    }
                }
                else if (modRule.Stat == CardStat.Health && modRule.Element == CardLevel.Element)
                {
                    // A health rule for another element falls to the last branch but adds nothing
                    // there, because the element check below fails too.
                    this._maxHealthBonus += modRule.Bonus;
                }
                else
                {
                    CardStatModifier.CardStatChange stat;
                    switch (modRule.Stat)
                    {
                        case CardStat.Speed:
                            stat = CardStatModifier.CardStatChange.Speed;
                            break;
                        // Any other stat is treated as an attack bonus.
                        case CardStat.Attack:
                        default:
                            stat = CardStatModifier.CardStatChange.Attack;
                            break;
                    }
                    if (CardLevel.Element == modRule.Element)
                    {
                        // Rule modifiers are built with zero for both extra arguments.
                        AddStatModifier(new CardStatModifier(stat, modRule.Bonus, 0, 0));
                    }
                }
            }
        }

        public void AddStatModifier(CardStatModifier statMod)
        {
            // Dead characters take no new modifiers; the log shows whether the handler accepted
            // the modifier.
            if (!IsDead)
            {
                bool stateModifierAdded = _statsHandler.AddModifier(statMod);

                if (stateModifierAdded)
                {
                    Debug.Log("PlayerCard '" + name + "' got stat modifier: " + statMod);
                }
                else
                {
                    Debug.LogWarning("PlayerCard '" + name + "' not affected by " + statMod + " stat modifier");
                }
            }
        }

        public bool HasActiveStatModifier(CardStatModifier.CardStatChange statChange)
        {
            return _statsHandler.HasStat(statChange);
        }

        public int GetStatModifierValue(CardStatModifier.CardStatChange statChange)
        {
            return _statsHandler.GetStatValue(statChange);
        }

        #region private methods

        void ICardRenderer.SetSprite(Sprite sprite)
        {
            _cardSprite.sprite = sprite;
        }

        void ShowDamages()
        {
            // A _showDamagesTime of zero means nothing is pending; otherwise the total is shown
            // once its delay has passed.
            if (_showDamagesTime > 0 && _showDamagesTime <= Time.time)
            {
                try
                {
                    if (_hitNumberPrefab != null)
                    {
                        GameObject fx = Game.Instance.InstantiateEffect(_hitNumberPrefab, this.transform.position);
                        TextMesh[] texts = fx.GetComponentsInChildren<TextMesh>();
                        // Shows the magnitude only; a net heal is shown by colouring the first
                        // text instead of by a sign.
                        texts.ForEach(tx => tx.text = Localisation.Number(Mathf.Abs(_lastDamages)));
                        if (_lastDamages < 0)
                        {
                            //changed the number colour
                            texts[0].color = _healEffectTextColor;
                        }
                    }
                }
                finally
                {
                    // Reset even if spawning throws, so a failed spawn is not retried every frame.
                    _showDamagesTime = 0.0f;
                    _lastDamages = 0;
                }
            }

            float interpolant = Time.time - _hitTime;
            if (_hitTime > 0.0f && interpolant <= _hitFlashingDuration)
            {
                // Maps elapsed time to a 0..2 sawtooth repeating _numFlashesOnHit times. For
                // example, with duration 1 and 2 flashes, 0.3 s gives 1.2, which falls in the
                // fading-back half at 0.2.
                interpolant = Mathf.Repeat(2.0f * interpolant / _hitFlashingDuration * _numFlashesOnHit, 2.0f);
                if (interpolant <= 1.0f)
                {
                    _cardSprite.color = Color.Lerp(Color.white, _hitFlashingColor, interpolant);
                }
                else
                {
                    _cardSprite.color = Color.Lerp(_hitFlashingColor, Color.white, interpolant - 1.0F);
                }
            }
            else if (IsDead)
            {
                // Multiplying the colour also halves alpha, so a dead card is dimmed and half
                // transparent.
                this._cardSprite.color = 0.5f * Color.white;
            }
        }

        IEnumerator UpdateColor()
        {
            // Waits until the game and card data exist before pulsing.
            while (Game.Instance == null || CardLevel == null)
                yield return null;

            Color elemColor = new Color(0.859375f, 0.78125f, 0.703125f);
            while (!IsDead)
            {
                // The pulse runs only while this is the deck's active character during the Canon
                // phase.
                while (Game.Player.Deck.ActiveCharacter != this || Game.Instance.CurrentPhase != Game.Phase.Canon)
                    yield return null;

                // Unscaled time keeps the pulse running when the time scale changes.
                float t0 = Time.unscaledTime;
                float period = 2.0f;
                while (Game.Player.Deck.ActiveCharacter == this && Game.Instance.CurrentPhase == Game.Phase.Canon)
                {
                    float t = Mathf.Repeat(Time.unscaledTime - t0, period);
                    if (t < 0.5 * period)
                    {
                        // Because Lerp clamps, 2 * t reaches the element colour halfway through
                        // the first half and holds it, so with period 2 the ramps take 0.5 s and
                        // each colour holds 0.5 s.
                        _cardSprite.color = Color.Lerp(Color.white, elemColor, 2.0f * t);
                    }
                    else
                    {
                        _cardSprite.color = Color.Lerp(elemColor, Color.white, 2.0f * (t - 0.5f * period));
                    }
                    yield return null;

                    // Resets to white after each frame, so the card is left white when the active
                    // character or phase changes.
                    _cardSprite.color = Color.white;
                }
            }

            this._cardSprite.color = 0.5f * Color.white;
        }

        /// <summary>
        /// Time of the last damage; zero means no hit flash yet.
        /// </summary>
        float _hitTime;
        /// <summary>
        /// Time at which pending damage or heal is shown; zero means none pending.
        /// </summary>
        float _showDamagesTime;
        /// <summary>
        /// Net amount waiting to be shown: positive for damage, negative for healing.
        /// </summary>
        int _lastDamages;

        [SerializeField]
        float _showHitDelay = 0.5f;

        void OnPreNewTurn()
        {
            // Subscribed to EnemyPhaseEnd; the handler's pre-turn step runs half a second later.
            if (!IsDead)
            {
                this.ExecuteAfterDelay(_statsHandler.OnPreNewTurn, 0.5f);
            }
        }

        void OnNewTurn()
        {
            if (!IsDead)
            {
				_statsHandler.OnNewTurn (name);
            }

            var player = Game.Player;
            // Only the active character casts, and only once until OnNewWave resets SpellsCasted.
            if (player.Deck.ActiveCharacter == this && !SpellsCasted)
            {
                // Logos are hidden even for a dead character, but copies are only spawned when it
                // is alive.
                _spellLogosLocation.gameObject.SetActive(false);
                if (!IsDead)
                {
                    // Only the first logo animation gets the cast callback, so CastSpell runs once
                    // however many logos there are; OnSpellCast still fires once per logo.
                    Action cast = CastSpell;

                    foreach (Transform t in _spellLogosLocation)
                    {
                        Transform spellFxTransform = Instantiate(t);
                        spellFxTransform.position = t.position;
                        spellFxTransform.localScale = t.lossyScale;
                        spellFxTransform.parent = Game.Instance.CurrentPlayArea.SpellsFxRoot;
                        OnSpellCast.Invoke();
                        ScaleAnimation.Animate(spellFxTransform.gameObject, 0.1f, 0.2f, 0, true,cast);
                        cast = null;
                    }
                }
            }
        }

        void CastSpell()
        {
            // The check on this guards against the character being destroyed before the animation
            // callback runs.
            if (this != null && CardLevel != null && CardLevel.Spells.Count > 0)
            {
                foreach (var spell in CardLevel.Spells)
                {
                    SpellOrb orb = Instantiate(_spellOrbPrefab);
                    orb.transform.parent = Game.Instance.CurrentPlayArea.SpellsRoot;
                    // Each spell spawns its own orb with the level's spell-strength bonus added;
                    // SpellsCasted turns true when an orb calls back.
                    orb.Initialize(new Spell(spell.Name, spell.Strength + this._spellBonus), () => SpellsCasted = true);
                }
                GameEvents.TriggerSpellCast();
            }
        }

        /// <summary>
        /// Sum of spell-strength rule bonuses for this card's element, set up in
        /// SetupStatModifiers.
        /// </summary>
        int _spellBonus = 0;

        void OnCharacterPhaseEnd()
        {
            _statsHandler.OnPhaseEnd();
        }

        void OnNewWave()
        {
            if (!IsDead)
            {
                _statsHandler.OnNewWave(this.name);
            }
            // Casting is allowed again in each wave, and the logos reappear even for a dead
            // character.
            SpellsCasted = false;
            _spellLogosLocation.gameObject.SetActive(true);
        }

        StatsHandler _statsHandler;

        int _currentHealth;
        int _maxHealth;
        /// <summary>
        /// Filled from the level's health rules and added to the base maximum in MaxHealth.
        /// </summary>
        int _maxHealthBonus = 0;

        void Update()
        {
            // Nothing is drawn before Initialize, because every stat reads the handler.
            if (IsInitialized)
            {
                ShowDamages();
                int attackBonus = AttackBonus;

                _attackBonusTransform.gameObject.SetActive(attackBonus > 0);
                if (attackBonus > 0)
                    _attackBonusTransform.GetComponentsInChildren<TextMesh>().ForEach(t => t.text = Localisation.Number(attackBonus));

                // Net shield: a positive value shows the Shield sprite, a negative one the Spread
                // sprite, each with its magnitude.
                int shield = Shield - NegativeShield;
                _shieldTransform.gameObject.SetActive(shield != 0);
                if (shield != 0)
                {
                    _shieldTransform.GetComponent<SpriteRenderer>().sprite = GameSettings.SpellsGuiData.GetSprite(shield > 0 ? WelriTra.Data.Spell.SpellName.Shield : WelriTra.Data.Spell.SpellName.Spread);
                    _shieldTransform.GetComponentsInChildren<TextMesh>().ForEach(t => t.text = Localisation.Number(Mathf.Abs(shield)));
                }

                int speedMod = SpeedModifier;
                _speedTransform.gameObject.SetActive(speedMod != 0);
                if (speedMod != 0)
                {
                    _speedTransform.GetComponentsInChildren<TextMesh>().ForEach(t => t.text = Localisation.Number(speedMod));
                    // A pale green or red tint is made by averaging with white.
                    Color speedColor = 0.5f * ((speedMod > 0 ? Color.green : Color.red) + Color.white);
                    // Picks the first sprite below the badge root, not the root's own renderer.
                    _speedTransform.GetComponentsInChildren<SpriteRenderer>().First(s => s.transform != _speedTransform).color = speedColor;
                }
            }
        }

        #endregion

        #region IPointerClickHandler implementation

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (this._viewCard != null)
                this._viewCard.Invoke(this.PlayerCardLevel);
        }
        #endregion
    }

    public static class ElementConvert
    {
        /// <summary>
        /// Maps an element to its single-target spell; Ether and unlisted elements give null, so a
        /// level rule for them matches no spell.
        /// </summary>
        public static Spell.SpellName? ToSpell(this Element element)
        {
            switch(element)
            {
                default: return null;
                case Element.Water: return Spell.SpellName.Heal;
                case Element.Fire: return Spell.SpellName.Flame;
                case Element.Ice: return Spell.SpellName.Freeze;
                case Element.Earth: return Spell.SpellName.Shield;
                case Element.Light: return Spell.SpellName.Strength;
                case Element.Dark: return Spell.SpellName.Target;
                case Element.Ether: return null;
            }
        }

        /// <summary>
        /// Same mapping as ToSpell, but to the group version of each spell.
        /// </summary>
        public static Spell.SpellName? ToSpellAll(this Element element)
        {
            switch(element)
            {
                default: return null;
                case Element.Water: return Spell.SpellName.HealAll;
                case Element.Fire: return Spell.SpellName.FlameAll;
                case Element.Ice: return Spell.SpellName.FreezeAll;
                case Element.Earth: return Spell.SpellName.ShieldAll;
                case Element.Light: return Spell.SpellName.StrengthAll;
                case Element.Dark:  return Spell.SpellName.TargetAll;
                case Element.Ether: return null;
            }
        }
    }
        
}
