/*
 * Turns a parsed spell name and strength into stat modifiers on game entities. ParseSpell maps
 * free text such as "Heal All" to a Spell. CastSpell then picks a Cast* helper by name, which
 * chooses recipients through GetAlliedRecipients or GetOpponentRecipients and returns one
 * SpellCast record per recipient. CastSpell walks those records and starts a SpellAnimation for
 * each one with positive strength. It applies the modifier through SafeAddStatModifier, at once
 * for Target and Strength spells and inside the delegate handed to the animation for the others.
 * Names containing "All" hit every ally or opponent, and the others hit one chosen entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace WelriTra.Data
{
    /// <summary>
    /// A spell wich can be cast on enemies and to players
    /// </summary>
    public class Spell
    {
        /// <summary>
        /// Single-recipient spells take 0x00 to 0x08 and their all-recipient forms take 0x09 to
        /// 0x11 in the same order, so each All value is its single value plus 9, for example Heal
        /// 0x00 and HealAll 0x09. Spread is an alias that shares the value of ShieldLower.
        /// </summary>
        public enum SpellName
        {
            // Singe-recipient spells
            Heal           = 0x00,
            Freeze         = 0x01,
            Target         = 0x02,
            Strength       = 0x03,
            Shield         = 0x04,
            Flame          = 0x05,
            Poison         = 0x06,
            Drain          = 0x07,
            Recoil         = 0x08,

            // All-recipients spells
            HealAll        = 0x09,
            FreezeAll      = 0x0A,
            TargetAll      = 0x0B,
            StrengthAll    = 0x0C,
            ShieldAll      = 0x0D,
            FlameAll       = 0x0E,
            PoisonAll      = 0x0F,
            DrainAll       = 0x10,
            RecoilAll      = 0x11,

            // Icon of a lowered shield, shown for a negative net shield
            ShieldLower    = 0x12,
            Spread         = ShieldLower
        }

        /// <summary>
        /// One planned application of a stat modifier, built by a Cast* helper and consumed by
        /// CastSpell. NumTurns and NumWaves stay 0 unless the helper sets them. Only CastDrain
        /// fills Invoker, which then receives the drained health.
        /// </summary>
        private struct SpellCast
        {
            public IEntityWithStats Invoker;
            public IEntityWithStats Entity;
            public CardStatModifier.CardStatChange Stat;
            public int Strength;
            public int NumTurns;
            public int NumWaves;
        }

        /// <summary>
        /// First all-recipient value; every value from here through RecoilAll is an All spell.
        /// </summary>
        public const SpellName SpellsStartAll = SpellName.HealAll;
        /// <summary>
        /// Lowercased enum names and their values, filled on the first ParseSpell call and shared
        /// by all instances; a name's index in _spellNames is used to read its value from
        /// _spellEnumValues.
        /// </summary>
        private static string[] _spellNames;
        private static SpellName[] _spellEnumValues;

        private const int _numWavesForStrenght = 3;
        private int _value;

        /// <summary>
        /// Initializes a new instance of the <see cref="Spell"/> class.
        /// </summary>
        /// <param name="name">Spell's name.</param>
        /// <param name="value">Spell's strength.</param>
        public Spell(SpellName name, int value)
        {
            Name = name;
            _value = value;
        }

        /// <summary>
        /// Gets spell name.
        /// </summary>
        public SpellName Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets spell strength/magnitude value.
        /// </summary>
        public int Strength
        {
            get
            {
                return _value;
            }
        }

        /// <summary>
        /// Gets a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return Name.ToString() + Strength;
        }

        /// <summary>
        /// Checks the arguments and logs an error and casts nothing if the invoker is dead.
        /// Otherwise it builds the SpellCast list for this spell, then animates and applies each
        /// entry. Heal, Strength, Shield and Recoil work on allies; Target, Freeze, Flame, Poison
        /// and Drain work on opponents. A name with no case here, such as ShieldLower, only logs a
        /// warning and casts nothing.
        /// </summary>
        public void CastSpell(Transform spellTransf, IEntityWithStats invoker, IList<IEntityWithStats> allies, IList<IEntityWithStats> opponents)
        {
            if (invoker == null)
            {
                throw new ArgumentNullException("invoker");
            }

            if (allies == null)
            {
                throw new ArgumentNullException("allies");
            }

            if (opponents == null)
            {
                throw new ArgumentNullException("enemies");
            }

            if (invoker.IsDead)
            {
                Debug.LogError("Spell invoker is dead: " + invoker.GameObject);
                return;
            }

            List<SpellCast> spellCasts = new List<SpellCast>();

            switch (Name)
            {
                case SpellName.Heal:
                case SpellName.HealAll:
                    spellCasts = CastHeal(spellTransf, invoker, allies);
                    break;
                case SpellName.Strength:
                case SpellName.StrengthAll:
                    spellCasts = CastStrength(spellTransf, invoker, allies);
                    break;
                case SpellName.Shield:
                case SpellName.ShieldAll:
                    spellCasts = CastShield(spellTransf, invoker, allies);
                    break;
                case SpellName.Recoil:
                case SpellName.RecoilAll:
                    spellCasts = CastRecoil(spellTransf, invoker, allies);
                    break;
                case SpellName.Target:
                case SpellName.TargetAll:
                    spellCasts = CastTarget(spellTransf, invoker, opponents);
                    break;
                case SpellName.Freeze:
                case SpellName.FreezeAll:
                    spellCasts = CastFreeze(spellTransf, opponents);
                    break;
                case SpellName.Flame:
                case SpellName.FlameAll:
                    spellCasts = CastFlame(spellTransf, invoker, opponents);
                    break;
                case SpellName.Poison:
                case SpellName.PoisonAll:
                    spellCasts = CastPoison(spellTransf, invoker, opponents);
                    break;
                case SpellName.Drain:
                case SpellName.DrainAll:
                    spellCasts = CastDrain(spellTransf, invoker, opponents);
                    break;
                default:
                    Debug.LogWarning("Unsupported spell: " + Name);
                    break;
            }

            for (int i = 0; i < spellCasts.Count; ++i)
            {
                var spellCast = spellCasts[i];

                // Entries with zero or negative strength are skipped, with no animation and no
                // modifier. A single Heal whose first recipient is already at full health produces
                // such a zero entry for that recipient.
                if (spellCast.Strength > 0)
                {
                    if (spellCast.Stat == CardStatModifier.CardStatChange.NegativeShield ||
                        spellCast.Stat == CardStatModifier.CardStatChange.Attack)
                    {
                        // A 2D raycast from the spell position toward the recipient, limited to
                        // the distance between them and to the "Bush" layer, decides whether the
                        // modifier lands. Any Bush collider in between blocks the Attack or
                        // NegativeShield modifier, but the animation below still plays.
                        RaycastHit2D hit = Physics2D.Raycast(spellTransf.position, (spellCast.Entity.Transform.position - spellTransf.position).normalized, (spellCast.Entity.Transform.position - spellTransf.position).magnitude, LayerMask.GetMask("Bush"));
                        if (hit.collider == null)
                        {

                            SafeAddStatModifier(spellCast.Entity, spellCast.Stat, spellCast.Strength, spellCast.NumTurns, spellCast.NumWaves);
                        }
                        SpellAnimation.AnimateSpell(Name, spellTransf.position, spellTransf.lossyScale, spellCast.Entity.Transform, spellCast.Strength);
                    }
                    else if (spellCast.Stat == CardStatModifier.CardStatChange.Drain)
                    {
                        SpellAnimation.AnimateSpell(Name, spellTransf.position, spellTransf.lossyScale, spellCast.Entity.Transform, spellCast.Strength, delegate
                        {
                            // Computed when the delegate runs, so it uses the recipient's shield
                            // values at that moment. Example: strength 4, negative shield 2 and
                            // shield 1 give 4 + 2 - 1 = 5; with health 3 the invoker gains 3. A
                            // negative result is clamped to 0.
                            int potentualDamage = spellCast.Strength + spellCast.Entity.GetStatModifierValue(CardStatModifier.CardStatChange.NegativeShield) - spellCast.Entity.GetStatModifierValue(CardStatModifier.CardStatChange.Shield);
                            potentualDamage = potentualDamage < 0 ? 0 : potentualDamage;
                            //caps the lifedrained at the oponnents current life
                            int lifeDrained = potentualDamage > spellCast.Entity.Health ? spellCast.Entity.Health : potentualDamage;
                            Debug.Log("drain potential damange: " + potentualDamage + " oponnent health: " + spellCast.Entity.Health + " lifeDrained: " + lifeDrained);
                            // The recipient takes the full spell strength as Damage, while the
                            // invoker only gains the capped lifeDrained amount as Health.
                            SafeAddStatModifier(spellCast.Entity, CardStatModifier.CardStatChange.Damage, spellCast.Strength, spellCast.NumTurns, spellCast.NumWaves);
                            SafeAddStatModifier(spellCast.Invoker, CardStatModifier.CardStatChange.Health, lifeDrained, spellCast.NumTurns, spellCast.NumWaves);
                        });
                    } else
                    {
                        // Heal, Shield, Freeze, Flame, Poison and Recoil modifiers are applied
                        // inside the delegate handed to the animation, not right away.
                        SpellAnimation.AnimateSpell(Name, spellTransf.position, spellTransf.lossyScale, spellCast.Entity.Transform, spellCast.Strength, delegate
                        {
                            SafeAddStatModifier(spellCast.Entity, spellCast.Stat, spellCast.Strength, spellCast.NumTurns, spellCast.NumWaves);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Parses the spell.
        /// </summary>
        /// <returns>Spell.</returns>
        /// <param name="spellName">Spell name.</param>
        /// <param name="spellStrength">Spell strength.</param>
        public static Spell ParseSpell(string spellName, int spellStrength)
        {
            // Returns null for an empty name, for a strength of zero or less, or for a name that
            // matches no SpellName; only the last two cases log an error.
            Spell spell = null;

            if (String.IsNullOrEmpty(spellName))
            {
                return spell;
            }

            if (spellStrength <= 0)
            {
                Debug.LogError("Invalid spell strength: " + spellStrength);
                return spell;
            }

            if (_spellNames == null)
            {
                _spellNames = Enum.GetNames(typeof(SpellName)).Select(s => s.ToLowerInvariant()).ToArray();
                _spellEnumValues = Enum.GetValues(typeof(SpellName)) as SpellName[];
            }

            // Matching ignores case and all whitespace, so " Flame All " becomes "flameall" and
            // resolves to FlameAll.
            var filteredName = new string(spellName.Where(c => !char.IsWhiteSpace(c)).ToArray()).ToLowerInvariant();
            var idx = Array.IndexOf(_spellNames, filteredName);

            if (idx < 0)
            {
                Debug.LogError("Invalid spell name: " + spellName);
                return spell;
            }

            spell = new Spell(_spellEnumValues[idx], spellStrength);

            return spell;
        }

        /// <summary>
        /// An All spell returns every ally. For a single spell, an Enemy invoker picks the ally
        /// nearest the spell position other than itself, and falls back to itself when it has no
        /// other ally. Any other invoker targets itself. The single case therefore always yields
        /// exactly one recipient, which CastHeal relies on when it reads recipients[0].
        /// </summary>
        private List<IEntityWithStats> GetAlliedRecipients(Transform spellTransf, IEntityWithStats invoker, IList<IEntityWithStats> allies)
        {
            List<IEntityWithStats> recipients = new List<IEntityWithStats>();

            if (Name.ToString().Contains("All"))
            {
                recipients.AddRange(allies);
            }
            else
            {
                if (invoker is Enemy)
                {
                    recipients.Add(
                        allies.Where(e => e != invoker)
                              .OrderBy(e => Vector2.Distance(spellTransf.position, e.Transform.position))
                              .FirstOrDefault() ?? invoker);
                }
                else
                {
                    recipients.Add(invoker);
                }
            }

            return recipients;
        }

        /// <summary>
        /// An All spell returns every opponent; otherwise the opponent nearest the spell position
        /// is chosen. An empty opponent list gives an empty result, so the cast does nothing.
        /// </summary>
        private List<IEntityWithStats> GetOpponentRecipients(Transform spellTransf, IList<IEntityWithStats> opponents)
        {
            List<IEntityWithStats> recipients = new List<IEntityWithStats>();

            if (!Name.ToString().Contains("All"))
            {
                var target = opponents
                    .OrderBy(e => Vector2.Distance(spellTransf.position, e.Transform.position))
                    .FirstOrDefault();
                if (target != null)
                {
                    recipients.Add(target);
                }
            }
            else
            {
                recipients.AddRange(opponents);
            }

            return recipients;
        }
       
        /// <summary>
        /// A single heal gives its first recipient only as much as it is missing and spreads the
        /// surplus over other allies. Example: value 10 on an ally at 15 of 20 health heals it by 5
        /// and leaves extraHealLeft at 5 for the loop below. An All heal gives each ally the full
        /// value and redistributes nothing.
        /// </summary>
        private List<SpellCast> CastHeal(Transform spellTransf, IEntityWithStats invoker, IList<IEntityWithStats> allies)
        {
            var spellCasts = new List<SpellCast>();

            List<IEntityWithStats> recipients = this.GetAlliedRecipients(spellTransf, invoker, allies);

            // How much can we heal the first ally?
            int extraHealLeft = Name.ToString().Contains("All")
                ? 0
                : Mathf.Max(0, this._value - Mathf.Max(0, recipients[0].MaxHealth - recipients[0].Health));

            int heal = this._value - extraHealLeft;
            spellCasts.AddRange(recipients.Select(r => new SpellCast
            {
                Entity = r,
                Stat = CardStatModifier.CardStatChange.Health,
                Strength = heal
            }));

            // Use remaining heal amount
            if (extraHealLeft > 0)
            {
                // The candidates are the allies other than the first recipient. Each is drawn at
                // random at most once and gets at most what it is missing, until the surplus or
                // the candidates run out.
                List<IEntityWithStats> fullyHealedAllies = allies.Except(recipients).ToList();
                if (invoker is Enemy)
                {
                    // Enemy invoker shouldn't recieve the excess heal
                    fullyHealedAllies.Remove(invoker);
                }

                while (fullyHealedAllies.Count > 0 && extraHealLeft > 0)
                {
                    var currRecipient = fullyHealedAllies.RandomPick();
                    fullyHealedAllies.Remove(currRecipient);
                    int currExtraHeal = Mathf.Clamp(currRecipient.MaxHealth - currRecipient.Health, 0, extraHealLeft);
                    if (currExtraHeal > 0)
                    {
                        extraHealLeft -= currExtraHeal;
                        spellCasts.Add(new SpellCast
                        {
                            Entity = currRecipient,
                            Stat = CardStatModifier.CardStatChange.Health,
                            Strength = currExtraHeal
                        });
                    }
                }

                // Only an Enemy invoker can take the leftover, and only when no entry already
                // targets it, for example when it fell back to healing itself.
                if (extraHealLeft > 0 && invoker is Enemy && spellCasts.All(sr => sr.Entity != invoker))
                {
                    // Heal the invoker as well so they won't waste the heal
                    spellCasts.Add(new SpellCast
                    {
                        Entity = invoker,
                        Stat = CardStatModifier.CardStatChange.Health,
                        Strength = extraHealLeft
                    });
                }
            }

            return spellCasts;
        }

        /// <summary>
        /// Every recipient gains Attack equal to the full spell value, with no Enemy division, for
        /// a number of waves taken from GameSettings.
        /// </summary>
        private List<SpellCast> CastStrength(Transform spellTransf, IEntityWithStats invoker, IList<IEntityWithStats> allies)
        {
            var spellCasts = new List<SpellCast>();

            // The infinity level uses the infinite strength duration; Game.Instance can be null
            // outside a running game.
            var duration = Game.Instance != null && Game.Instance.Level.Id == Level.IdForInfinityLevel ? GameSettings.GameConstants.StrenghtSpellDurationInfinity : GameSettings.GameConstants.StrenghtSpellDuration;
            spellCasts.AddRange(GetAlliedRecipients(spellTransf, invoker, allies).Select(r => new SpellCast
            {
                Entity = r,
                Stat = CardStatModifier.CardStatChange.Attack,
                Strength = _value,
                NumWaves = duration
            }));

            return spellCasts;
        }

        /// <summary>
        /// Shield uses the full value even for an Enemy invoker, unlike Recoil, which has the same
        /// NumTurns setting.
        /// </summary>
        private List<SpellCast> CastShield(Transform spellTransf, IEntityWithStats invoker, IList<IEntityWithStats> allies)
        {
            var spellCasts = new List<SpellCast>();

            spellCasts.AddRange(GetAlliedRecipients(spellTransf, invoker, allies).Select(r => new SpellCast
            {
                Entity = r,
                Stat = CardStatModifier.CardStatChange.Shield,
                Strength = _value,
                NumTurns = CardStatModifier.ResetAfterNextShoot
            }));

            return spellCasts;
        }

        /// <summary>
        /// Each opponent recipient gets a NegativeShield modifier, which CastSpell applies only
        /// when no Bush collider lies between the spell and the target.
        /// </summary>
        private List<SpellCast> CastTarget(Transform spellTransf, IEntityWithStats invoker, IList<IEntityWithStats> opponents)
        {
            var spellCasts = new List<SpellCast>();

            spellCasts.AddRange(GetOpponentRecipients(spellTransf, opponents).Select(r => new SpellCast
            {
                Entity = r,
                Stat = CardStatModifier.CardStatChange.NegativeShield,
                // if the invoker is an enemy, divide strength by three (conversion)
                Strength = Mathf.CeilToInt((float)_value / (invoker is Enemy ? 3 : 1)),
                NumTurns = CardStatModifier.ResetAfterShoot
            }));

            return spellCasts;
        }

        /// <summary>
        /// Flame, Poison, Drain, Target and Recoil share the Enemy conversion: the value is divided
        /// by 3 and rounded up, so 7 becomes 3 and 1 stays 1. Other invokers use the value
        /// unchanged.
        /// </summary>
        private List<SpellCast> CastFlame(Transform spellTransf, IEntityWithStats invoker, IList<IEntityWithStats> opponents)
        {
            var spellCasts = new List<SpellCast>();

            spellCasts.AddRange(GetOpponentRecipients(spellTransf, opponents).Select(r => new SpellCast
            {
                Entity = r,
                Stat = CardStatModifier.CardStatChange.Damage,
                Strength = Mathf.CeilToInt((float)_value / (invoker is Enemy ? 3 : 1))
            }));

            return spellCasts;
        }

        /// <summary>
        /// Freeze ignores the invoker: its strength is never divided, and its stat type depends on
        /// whether each recipient is an Enemy.
        /// </summary>
        private List<SpellCast> CastFreeze(Transform spellTransf, IList<IEntityWithStats> opponents)
        {
            var spellCasts = new List<SpellCast>();
            spellCasts.AddRange(GetOpponentRecipients(spellTransf, opponents).Select(r => new SpellCast
            {
                Entity = r,
                Stat = r is Enemy ? CardStatModifier.CardStatChange.FreezeEnemy : CardStatModifier.CardStatChange.FreezeHero,
                Strength = _value,
                NumTurns = r is Enemy ? 0 : CardStatModifier.ResetAfterShoot // Enemies do not get numturns
            }));

            return spellCasts;
        }

        /// <summary>
        /// Poison carries NumWaves 1 together with the converted strength.
        /// </summary>
        private List<SpellCast> CastPoison(Transform spellTransf, IEntityWithStats invoker, IList<IEntityWithStats> opponents)
        {
            var spellCasts = new List<SpellCast>();

            spellCasts.AddRange(GetOpponentRecipients(spellTransf, opponents).Select(r => new SpellCast
            {
                Entity = r,
                Stat = CardStatModifier.CardStatChange.Poison,
                Strength = Mathf.CeilToInt((float)_value / (invoker is Enemy ? 3 : 1)),
                NumWaves = 1
            }));

            return spellCasts;
        }

        /// <summary>
        /// Drain entries carry the invoker so that CastSpell can credit it with the health taken
        /// from the recipient.
        /// </summary>
        private List<SpellCast> CastDrain(Transform spellTransf, IEntityWithStats invoker, IList<IEntityWithStats> opponents)
        {
            var spellCasts = new List<SpellCast>();
            spellCasts.AddRange(GetOpponentRecipients(spellTransf, opponents).Select(r => new SpellCast
            {
                Invoker = invoker,
                Entity = r,
                Stat = CardStatModifier.CardStatChange.Drain,
                Strength = Mathf.CeilToInt((float)_value / (invoker is Enemy ? 3 : 1))
            }));

            return spellCasts;
        }

        /// <summary>
        /// Recoil goes to allies like Shield does, but unlike Shield it applies the Enemy division.
        /// </summary>
        private List<SpellCast> CastRecoil(Transform spellTransf, IEntityWithStats invoker, IList<IEntityWithStats> allies)
        {
            var spellCasts = new List<SpellCast>();
            spellCasts.AddRange(GetAlliedRecipients(spellTransf, invoker, allies).Select(r => new SpellCast
            {
                Entity = r,
                Stat = CardStatModifier.CardStatChange.Recoil,
                Strength = Mathf.CeilToInt((float)_value / (invoker is Enemy ? 3 : 1)),
                NumTurns = CardStatModifier.ResetAfterNextShoot
            }));

            return spellCasts;
           
        }

        /// <summary>
        /// Adds the modifier only while the entity's Transform is not null; entities without one
        /// are skipped without any message.
        /// </summary>
        private void SafeAddStatModifier(
            IEntityWithStats entityWithStats,
            CardStatModifier.CardStatChange stat,
            int value,
            int numTurns = 0,
            int numWaves = 0)
        {
            if (entityWithStats.Transform != null)
            {
                entityWithStats.AddStatModifier(new CardStatModifier(stat, value, numTurns, numWaves));
            }
        }
    }
}
