/*
 * Tracks stat modifiers for one card or enemy. Permanent health, damage and countdown modifiers
 * are applied at once through caller-supplied callbacks with signed deltas; all other modifiers
 * are stored and combined on request. Stored transient modifiers are also registered with a turn
 * counter, a wave counter or a shoot-based removal list. The owner must drive expiry by calling
 * OnShoot, OnPhaseEnd, OnPreNewTurn, OnNewTurn and OnNewWave at the matching game moments.
 */
using WelriTra.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WelriTra
{
    /// <summary>
    /// Class to handle card/spell stat changes.
    /// </summary>
    public class StatsHandler
    {
        private System.Action<int> _healthChangeCallback;
        private System.Action<int> _healthMaxChangeCallback;
        private System.Action<int> _countdownChangeCallback;

        /// <summary>
        /// Every stored modifier lives here; the four structures below only record when a modifier
        /// in this list expires.
        /// </summary>
        private List<CardStatModifier> _statMods;
        private List<CardStatModifier> _removeAfterShoot;
        private List<CardStatModifier> _removeAfterNextShoot;
        /// <summary>
        /// Remaining turn counts and wave counts, decremented by OnNewTurn and OnNewWave
        /// respectively.
        /// </summary>
        private Dictionary<CardStatModifier, int> _transientStatModsTurns;
        private Dictionary<CardStatModifier, int> _transientStatModsWaves;

        /// <summary>
        /// Set by OnShoot and cleared at every phase end, so after-shoot removal only happens in a
        /// phase where the owner shot.
        /// </summary>
        private bool _hasShot;

        public StatsHandler(System.Action<int> healthChangeCallback,
            System.Action<int> healthMaxChangeCallback = null,
            System.Action<int> countdownChangeCallback = null)
        {
            _statMods = new List<CardStatModifier>();
            _removeAfterNextShoot = new List<CardStatModifier>();
            _removeAfterShoot = new List<CardStatModifier>();
            _transientStatModsTurns = new Dictionary<CardStatModifier, int>();
            _transientStatModsWaves = new Dictionary<CardStatModifier, int>();

            _healthChangeCallback = healthChangeCallback;
            _healthMaxChangeCallback = healthMaxChangeCallback;
            _countdownChangeCallback = countdownChangeCallback;
        }

        public bool HasStat(CardStatModifier.CardStatChange stat)
        {
            return _statMods.Where(s => s.Stat == stat).Count() > 0;
        }

        public int GetStatValue(CardStatModifier.CardStatChange stat)
        {
            // Shield and NegativeShield don't stack: the largest matching value wins, e.g. shields
            // 3 and 5 give 5. The Count check includes all modifiers, and an empty list never
            // reaches Max.
            if ((stat == CardStatModifier.CardStatChange.Shield || stat == CardStatModifier.CardStatChange.NegativeShield) &&
                _statMods.Count() > 1)
                return _statMods.Select(s => s.Stat == stat ? s.Value : 0).Max();

            // Other stats add up, e.g. Attack 2 and Attack 3 give 5; with no matching modifiers
            // the result is 0.
            return _statMods.Select(s => s.Stat == stat ? s.Value : 0).Sum();
        }

        // Add modifier, returns true if modifier successfully added
        public bool AddModifier(CardStatModifier statMod)
        {
            bool applied = false;
            // Any nonzero turn or wave count makes the modifier transient, so it is stored rather
            // than applied once.
            var transient = statMod.NumTurns != 0 || statMod.NumWaves != 0;
            var dynamic = false;

            // Permanent (unremovable) statmods change the target's stats immediately
            if (!transient)
            {
                switch (statMod.Stat)
                {
                    default:
                        dynamic = true;
                        break;

                    case CardStatModifier.CardStatChange.Health:
                        if (_healthChangeCallback != null)
                        {
                            _healthChangeCallback(statMod.Value);
                            applied = true;
                        }
                        break;

                    // Max health is raised before current health, both by the same value. Both
                    // callbacks must exist, or nothing is applied.
                    case CardStatModifier.CardStatChange.HealthMaxHealth:
                        if (_healthChangeCallback != null && _healthMaxChangeCallback != null)
                        {
                            _healthMaxChangeCallback(statMod.Value);
                            _healthChangeCallback(statMod.Value);
                            applied = true;
                        }
                        break;

                    case CardStatModifier.CardStatChange.Damage:
                        if (_healthChangeCallback != null)
                        {
                            _healthChangeCallback(-statMod.Value);
                            applied = true;
                        }
                        break;

                    case CardStatModifier.CardStatChange.CountdownIncrease:
                    case CardStatModifier.CardStatChange.CountdownReduce:
                        if (_countdownChangeCallback != null)
                        {
                            // Example: CountdownReduce with value 2 sends -2, and
                            // CountdownIncrease with value 2 sends +2.
                            _countdownChangeCallback((statMod.Stat == CardStatModifier.CardStatChange.CountdownReduce ? -1 : 1) * statMod.Value);
                            applied = true;
                        }
                        break;
                }
            }

            // Dynamic stats simply modify an existing stat without updating the stat value.
            if (!applied)
            {
                // Reached when a permanent health, damage or countdown modifier had no callback to
                // use. It is neither applied nor stored, and the method returns false.
                if (!transient && !dynamic)
                {
                    Debug.LogWarning("A " + statMod.Stat + " stat modifier can't be dynamic");
                }
                else // By default, add the stat as a modifier
                {
                    // A Recoil or Poison modifier that is no stronger than the existing total is
                    // rejected. For example, an existing Poison 3 rejects a new 2 or 3, but a new
                    // 4 replaces it.
                    if ((statMod.Stat == CardStatModifier.CardStatChange.Recoil ||
						statMod.Stat == CardStatModifier.CardStatChange.Poison) &&
                        HasStat(statMod.Stat) && GetStatValue(statMod.Stat) >= statMod.Value)
                        return false;

                    // Shield and NegativeShield cancel each other: adding one first removes every
                    // modifier of the opposite kind.
                    if ((statMod.Stat == CardStatModifier.CardStatChange.Shield && HasStat(CardStatModifier.CardStatChange.NegativeShield)) ||
                        (statMod.Stat == CardStatModifier.CardStatChange.NegativeShield && HasStat(CardStatModifier.CardStatChange.Shield)))
                    {
                        var s = statMod.Stat == CardStatModifier.CardStatChange.Shield ? CardStatModifier.CardStatChange.NegativeShield : CardStatModifier.CardStatChange.Shield;
                        // GetModifiers returns a new array, so removing modifiers inside the loop
                        // does not disturb the enumeration.
                        foreach (var m in this.GetModifiers(s))
                            RemoveModifier(m);
                    }

                    // there should only ever be one poison stat modifier, so if one already exists, we'll remove it first.
                    if (statMod.Stat == CardStatModifier.CardStatChange.Poison && HasStat(statMod.Stat))
                        RemoveModifier(_statMods.Where(x => x.Stat == CardStatModifier.CardStatChange.Poison).First());

                    _statMods.Add(statMod);
                    // A positive wave count wins over any turn count. Otherwise the turn count
                    // selects one of the two shoot-based lists, or for any other value a countdown
                    // entry.
                    if (transient)
                    {
                        // Waves take priority over turns. ResetAfterShoot and ResetAfterNextShoot
                        // are sentinel turn counts, not real durations.
                        if (statMod.NumWaves > 0)
                            _transientStatModsWaves[statMod] = statMod.NumWaves;
                        else if (statMod.NumTurns == CardStatModifier.ResetAfterShoot) // Remove when shooting
                            _removeAfterShoot.Add(statMod);
                        else if (statMod.NumTurns == CardStatModifier.ResetAfterNextShoot) // Remove after shooting of next player turn
                            _removeAfterNextShoot.Add(statMod);
                        else // Remove after a couple turns
                            _transientStatModsTurns[statMod] = statMod.NumTurns;
                    }

                    applied = true;
                }
            }

            return applied;
        }

        public CardStatModifier[] GetModifiers(CardStatModifier.CardStatChange statChange)
        {
            return _statMods.Where(m => m.Stat == statChange).ToArray();
        }

        /// <summary>
        /// Also clears the modifier from every expiry tracker. Returns whether it was actually in
        /// the stored list.
        /// </summary>
        public bool RemoveModifier(CardStatModifier statMod)
        {
            _removeAfterShoot.Remove(statMod);
            _removeAfterNextShoot.Remove(statMod);
            _transientStatModsTurns.Remove(statMod);
            _transientStatModsWaves.Remove(statMod);

            return _statMods.Remove(statMod);
        }

        public void OnShoot()
        {
            _hasShot = true;
        }

        public void OnPreNewTurn()
        {
            // Applies poison damage from wave-tracked modifiers before the turn begins.
            // Turn-tracked and shoot-tracked poison deals no damage here.
            applyTransientEffect(_transientStatModsWaves);
        }

        public void OnNewTurn(string debugEntityName)
        {
            updateTransientStatMods(_transientStatModsTurns, debugEntityName);
        }

        public void OnPhaseEnd()
        {
            // Order matters: removal runs before the promotion below. A modifier promoted at this
            // phase end therefore survives until the next phase end in which the owner shoots.
            if (_hasShot && _removeAfterShoot.Count() > 0)
                RemoveOnPhaseEnd();

            if (_removeAfterNextShoot.Count() > 0)
            {
                // If the owner did not shoot, modifiers already queued stay queued and the
                // promoted ones join them.
                _removeAfterShoot.AddRange(_removeAfterNextShoot);
                _removeAfterNextShoot.Clear();
            }

            _hasShot = false;
        }

        private void RemoveOnPhaseEnd()
        {
            _removeAfterShoot.ForEach(s => _statMods.Remove(s));
            _removeAfterShoot.Clear();
        }

        public void OnNewWave(string debugEntityName)
        {
            updateTransientStatMods(_transientStatModsWaves, debugEntityName);
        }

        #region Update transient statmods

        private void updateTransientStatMods(Dictionary<CardStatModifier, int> transientStatMods, string debugEntityName)
        {
            // Keys are copied to an array first because entries are removed or updated inside the
            // loop.
            foreach (var statMod in transientStatMods.Keys.ToArray<CardStatModifier>())
            {
                var numberOfTurns = transientStatMods[statMod];
                // A count of 1 or less expires now. For example, NumTurns 2 becomes 1 on the first
                // call and is removed on the second.
                if (numberOfTurns <= 1)
                {
                    Debug.Log("PlayerCard " + debugEntityName + " lost stat modifier: " + statMod);
                    transientStatMods.Remove(statMod);
                    _statMods.Remove(statMod);
                }
                else
                {
                    transientStatMods[statMod] = numberOfTurns - 1;
                }
            }
        }

        private void applyTransientEffect(Dictionary<CardStatModifier, int> transientStatMods)
        {
            foreach (var statMod in transientStatMods.Keys.ToArray<CardStatModifier>())
            {
                // Poison is the only stat with a per-turn effect here. Its value is sent as
                // negative health, e.g. Poison 2 sends -2, and the wave counter is left unchanged.
                if (statMod.Stat == CardStatModifier.CardStatChange.Poison)
                {
                    // Use the health callback to change the poison health.
                    _healthChangeCallback(-statMod.Value);
                }
            }
        }

        #endregion
    }
}
