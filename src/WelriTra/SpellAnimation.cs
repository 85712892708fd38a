/*
 * Animates spell orbs flying from an origin to a target while the game runs in slow motion.
 * AnimateSpell builds the orb sprites and adds a SpellAnimation component to the play area's spell
 * effects root to host the coroutines. It then starts AnimateAction, which launches one
 * AnimateObject coroutine per orb. A static counter lets overlapping spells share the slow motion,
 * and time scale and background are restored only when the last running animation ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MoreLinq;
using WelriTra.Data;
using UnityEngine;
using Random = UnityEngine.Random;

namespace WelriTra
{
    public class SpellAnimation : MonoBehaviour
    {
        /// <summary>
        /// Number of animations currently holding slow motion, shared across all instances.
        /// </summary>
        private static int _slowDownCounter = 0;

        public static void AnimateSpell(Spell.SpellName spellName, Vector3 origin, Vector3 scale, Transform target,
            int quantity, Action doneCallback = null, float speedFactor = 1f, Vector2? destination = null)
        {
            var transforms = new Transform[quantity];
            for (var i = 0; i < quantity; i++)
            {
                // Orbs start inactive, and AnimateAction reveals them one at a time.
                var orbObject = new GameObject();
                var spriteRenderer = orbObject.AddComponent<SpriteRenderer>();
                spriteRenderer.sprite = GameSettings.SpellsGuiData.GetBaseSprite(spellName);
                var currentTransform = orbObject.transform;
                currentTransform.localScale = scale;
                currentTransform.parent = Game.Instance.CurrentPlayArea.SpellsFxRoot;
                currentTransform.gameObject.SetActive(false);
                transforms[i] = currentTransform;
            }

            var animationRunner = Game.Instance.CurrentPlayArea.SpellsFxRoot.gameObject.AddComponent<SpellAnimation>();
            Action animationCallback = () =>
            {
                Destroy(animationRunner);
                doneCallback?.Invoke();
            };

            Vector3 animationTarget = target.position;
            // If a collider on the Bush layer lies between origin and target, it intercepts the
            // orbs, which fly to that collider's position instead. The replacement callback only
            // removes the host component, so doneCallback is not invoked.
            RaycastHit2D hit = Physics2D.Raycast(origin,
                (target.position - origin).normalized,
                (target.position - origin).magnitude,
                LayerMask.GetMask("Bush"));
            if (hit.collider != null)
            {
                animationTarget = hit.collider.gameObject.transform.position;
                animationCallback = () => { Destroy(animationRunner); };
            }

            animationRunner.StartCoroutine(animationRunner.AnimateAction(transforms, origin, animationTarget, speedFactor, animationCallback, destination));
        }

        private IEnumerator AnimateAction(Transform[] animatedTransfs, Vector3 origin, Vector3 target,
            float speedFactor = 1f, Action doneCallback = null, Vector2? destination = null)
        {
            var counter = animatedTransfs.Length;
            // Runs once per finished orb. When the count reaches zero, this animation releases its
            // hold on slow motion and then runs its callback.
            Action oneAnimDoneCallback = () =>
            {
                counter--;
                if (counter == 0)
                {
                    _slowDownCounter--;
                    if (_slowDownCounter <= 0)
                    {
                        // back to normal speed and background
                        Time.timeScale = 1f;
                        Time.fixedDeltaTime = 0.02f;
                        Game.Instance.CurrentPlayArea.ChangeBackgroundColor(Color.white);
                    }
                    doneCallback?.Invoke();
                }
            };

            // slow motion and tinted background while the spell is animated
            Time.timeScale = GameSettings.GameConstants.SpellAnimSlowMotionSpeed;
            // Scaling the fixed step with the time scale keeps the number of physics steps per
            // real second the same as at normal speed.
            Time.fixedDeltaTime = 0.02f * Time.timeScale;
            _slowDownCounter++;
            var elemCol = GameSettings.ElementsGuiData.GetColor(Game.Player.Deck.ActiveCharacter.CardLevel.Element);
            // Mixes 62.5% element color with 25% white, so pure red (1,0,0,1) gives (0.875, 0.25,
            // 0.25, 0.875).
            Game.Instance.CurrentPlayArea.ChangeBackgroundColor(0.125f * (5f * elemCol + 2f * Color.white));

            for (var i = 0; i < animatedTransfs.Length; i++)
            {
                var transf = animatedTransfs[i];
                transf.gameObject.SetActive(true);
                transf.position = origin;

                foreach (var textMesh in transf.GetComponentsInChildren<TextMesh>())
                    textMesh.text = string.Empty;
                foreach (var spriteRenderer in transf.GetComponentsInChildren<SpriteRenderer>())
                {
                  spriteRenderer.sortingLayerName = "InGame-Spell Orbs Animation";
                  spriteRenderer.sortingOrder = 1000000;
                }

                StartCoroutine(AnimateObject(transf, target, speedFactor, oneAnimDoneCallback, destination));

                // The gap between orbs is 0.08 to 0.15 seconds of unscaled time, so slow motion
                // does not stretch it.
                var nextTime = Time.unscaledTime + Random.Range(0.08f, 0.15f);
                do
                {
                  yield return null;
                } while (Time.unscaledTime < nextTime);
            }
        }

        // activate this GO, starting at position to reach target
        private IEnumerator AnimateObject(Transform transf, Vector3 target, float speedFactor, Action doneCallback = null, Vector2? destination = null)
        {
            var constants = GameSettings.GameConstants;
            while (true)
            {
                var dest = (Vector2)target;
                var dir = Vector2Utils.Normalize(dest - (Vector2) transf.position);
                var dist = Vector2.Distance(transf.position, dest);
                // Lerp clamps dist / ramp length to 0..1. An orb farther away than the ramp length
                // moves at max speed and slows toward min speed as it nears the target. With min
                // 2, max 10 and ramp 5, an orb 2.5 away moves at 6 times speedFactor. Unscaled
                // time keeps the orbs at real-time speed despite the slow motion.
                var speed = speedFactor * Mathf.Lerp(constants.SpellAnimMinSpeed, constants.SpellAnimMaxSpeed, dist / constants.SpellAnimRampLength);
                var travel = Time.unscaledDeltaTime * speed;
                // The loop ends when the next step would overshoot, so the orb is removed just
                // short of the target rather than placed on it.
                if (travel > dist)
                    break;
                transf.position += travel * (Vector3)dir;
                yield return null;
            }

            Destroy(transf.gameObject);
            doneCallback?.Invoke();
        }
    }
}
