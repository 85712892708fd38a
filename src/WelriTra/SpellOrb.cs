/*
 * Places a spell pickup at a random free spot under its parent, shows the child visual whose name
 * matches the spell, and scales it in. Later, ActivateSpell casts the spell at most once and
 * destroys the orb.
 */
using System;
using System.Linq;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
    public class SpellOrb : MonoBehaviour
    {
        public Data.Spell Spell { get; private set; }

        public void Initialize(Data.Spell spell, Action doneCallback)
        {
            if (spell == null)
                throw new ArgumentNullException("spell");
            // Initialize may run only once per orb; a second call throws.
            if (Spell != null)
                throw new InvalidOperationException();

            Spell = spell;

            var sr = GetComponent<SpriteRenderer>();
            sr.sprite = GameSettings.SpellsGuiData.GetSprite(spell.Name);

            var colliders = GetComponentsInChildren<CircleCollider2D>();
            // The orb's own colliders are switched off during placement so the overlap test below
            // does not hit the orb itself.
            colliders.ForEach(c => c.enabled = false);
            var collider = colliders.First(c => c.isTrigger == false);
            // Clearance is based on the first solid (non-trigger) collider. First throws if every
            // collider is a trigger.
            var bonusRadiusTreshold = collider.radius*5;

            // See Game.cs
            var layerMask =
                1 << Game.EnemyLayer |
                1 << Game.BonusLayer |
                1 << Game.ObstacleLayer |
                1 << Game.HoleLayer |
                1 << Game.BushLayer |
                1 << Game.SpellLayer |
                1 << Game.NoSpellSpawnLayer;

            var randomTries = 200;
            float randomPosX, randomPosY;
            Vector3 randomWorldPos;
            bool areaIsOccupied = false;
            do
            {
                randomTries--;
                // After 100 tries have been used, the lower Y bound extends from -110 to -145,
                // which widens the search area.
                var borderSpawnOffset = randomTries < 100 ? -145 : -110;
                randomPosX = UnityEngine.Random.Range(-130, 130);
                randomPosY = UnityEngine.Random.Range(borderSpawnOffset, 210);
                randomWorldPos = transform.parent.TransformPoint(new Vector2(randomPosX, randomPosY));
                // The required clearance shrinks as tries run out. Lerp clamps t =
                // randomTries/150, so the clearance stays at 2.2 times the base radius until 150
                // tries remain. With 75 tries left it is about 1.18 times, and it reaches 0.16
                // times at zero.
                var currentBonusRadiusTreshold = Mathf.Lerp(bonusRadiusTreshold*.16f, bonusRadiusTreshold*2.2f, randomTries/150f);
                areaIsOccupied = Physics2D.OverlapCircle(randomWorldPos, currentBonusRadiusTreshold, layerMask) != null;
            } while (areaIsOccupied && randomTries > 0);

            // If every try was occupied, the last sampled point is used anyway.
            transform.localPosition = new Vector2(randomPosX, randomPosY);
            colliders.ForEach(c => c.enabled = true);

            foreach (Transform child in transform)
            {
                if (child.gameObject.name == spell.Name.ToString())
                    child.gameObject.SetActive(true);
                else if (child.gameObject.activeInHierarchy)
                    child.gameObject.SetActive(false);
            }

            // Animate
            transform.localScale = Vector3.one;
            Tools.ScaleAnimation.Animate(gameObject, GameSettings.GameConstants.SpellAnimParticleSize, .3f, 0f, false, doneCallback);
        }


        public void ActivateSpell(Character invoker)
        {
            GameEvents.TriggerSpellActivated();
            var collider = GetComponent<Collider2D>();
            // The collider flag guards against a second cast: it is disabled before casting, and
            // the orb is destroyed either way.
            if (collider.enabled)
            {
                collider.enabled = false;

                var characters = Game.LivingCharacters;
                var enemies = Game.Instance.LivingEnemies;

                if (Spell != null)
                {
                    Spell.CastSpell(transform, invoker, characters, enemies);
                }
                else
                {
                    Debug.LogWarning("Spell was null. I don't know what this is but we need to look into it.");
                }
            }

            Destroy(gameObject);
        }
    }
}
