/*
 * While a level is playing, gives enemies near the totem an Attack modifier of _mainValue and
 * takes it back when they leave. Each frame it compares the current nearby set with the enemies it
 * has already buffed, keyed by instance ID. Start sizes the radius marker and labels the totem
 * with _mainValue.
 */
using Tools;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

namespace WelriTra
{
    public class Totem : MonoBehaviour
    {
        public enum Action
        {
            None,
            IncreaseEnemiesAttack
        }

        [SerializeField]
        Action _action = Action.None;

        [SerializeField]
        int _mainValue = 0;

        [SerializeField]
        int _secondValue = 0;

        Dictionary<int, Data.CardStatModifier> _enemiesStatModifiers;
        Dictionary<int, Enemy> _enemiesDict;

        void Start()
        {
            _enemiesStatModifiers = new Dictionary<int, Data.CardStatModifier>();
            _enemiesDict = new Dictionary<int, Enemy>();

            if (_action == Action.IncreaseEnemiesAttack)
            {
                var radius = transform.Find("Radius");
                if (radius != null)
                {
                    // The marker is scaled to the diameter, twice the _secondValue search radius,
                    // e.g. 3 gives a scale of 6.
                    radius.localScale = new Vector3(_secondValue * 2, _secondValue * 2, 1f);
                }
            }

            var texts = GetComponentsInChildren<Text>();
            texts.ForEach(t => t.text = Localisation.Number(_mainValue));
        }

        void Update()
        {
            if (Game.Instance != null && Game.Instance.CurrentPhase != Game.Phase.NotPlaying)
            {
                if (_action == Action.IncreaseEnemiesAttack)
                {
                    var enemies = Game.Instance.FindEnemies(transform.position, _secondValue);
                    // Select is lazy, so curEnemies is re-evaluated from enemies on each Except
                    // call below.
                    var curEnemies = enemies.Select(e => e.GetInstanceID());
                    var oldEnemies = _enemiesStatModifiers.Keys.ToArray();
                    // Each newly entered enemy gets its own fresh modifier, which is remembered so
                    // that exact instance can be removed later.
                    foreach (var id in curEnemies.Except(oldEnemies))
                    {
                        var m = new Data.CardStatModifier(Data.CardStatModifier.CardStatChange.Attack, _mainValue, 0, 0);
                        var enemy = enemies.First(e => e.GetInstanceID() == id);
                        enemy.AddStatModifier(m);
                        _enemiesStatModifiers.Add(id, m);
                        _enemiesDict.Add(id, enemy);
                    }
                    foreach (var id in oldEnemies.Except(curEnemies))
                    {
                        Enemy enemy;
                        // A destroyed enemy compares equal to null under Unity's check, so for it
                        // only the bookkeeping is dropped.
                        if (_enemiesDict.TryGetValue(id, out enemy) && enemy != null)
                        {
                            enemy.RemoveStatModifier(_enemiesStatModifiers[id]);
                        }
                        _enemiesStatModifiers.Remove(id);
                        _enemiesDict.Remove(id);
                    }
                }
                else
                {
                    // Logged every frame while playing, for any action other than
                    // IncreaseEnemiesAttack.
                    Debug.LogError("Unsupported action type: " + _action + " on " + name);
                }
            }
        }
    }
}
