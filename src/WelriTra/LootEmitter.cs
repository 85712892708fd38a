/*
 * Spawns a stream of gold or crystal loot from this emitter's position, each pushed by a random
 * impulse and then flying to the player's matching recipient. Emit chooses the prefab and
 * recipient and starts EmitLoot, which spaces spawns by random delays that shrink for large
 * amounts. With autoDestroy, the coroutine counts loot that report destruction and removes the
 * emitter only after all of them have done so.
 */
using System.Collections;
using UnityEngine;

namespace WelriTra
{
    public class LootEmitter : MonoBehaviour
    {
        public Loot GoldLootPrefab;
        public Loot CrystalsLootPrefab;

        public float MinForce = 1000f;
        public float MaxForce = 2000f;

        public float MinAngle = 60f;
        public float MaxAngle = 120f;

        public float MinDelay = 0.1f;
        public float MaxDelay = 0.3f;

        public int SpeedIncTreshold = 20;
        public int SpeedIncFactor = 20;

        public void Emit(LootType lootType, int amount, bool autoDestroy = false, System.Action oneAnimDoneCallback = null)
        {
            // Zero or negative amounts emit nothing; an unlisted LootType throws
            // NotImplementedException.
            if (amount > 0)
            {
                Loot loot;
                Transform destination;
                switch (lootType)
                {
                    case LootType.Gold:
                        loot = GoldLootPrefab;
                        destination = Game.Player.GoldLootRecipient;
                        break;

                    case LootType.Crystals:
                        loot = CrystalsLootPrefab;
                        destination = Game.Player.CrystalsLootRecipient;
                        break;

                    default:
                        throw new System.NotImplementedException();
                }

                StartCoroutine(EmitLoot(loot, amount, destination, autoDestroy, oneAnimDoneCallback));
            }
        }

        private IEnumerator EmitLoot(Loot lootPrefab, int amount, Transform destination, bool autoDestroy = false, System.Action oneAnimDoneCallback = null)
        {
            var destroyedLoots = 0;
            float minDelay = MinDelay;
            float maxDelay = MaxDelay;

            if (amount > SpeedIncTreshold)
            {
                // Above the threshold, both delays are divided by a factor that grows with the
                // excess: 60 loot with threshold 20 and factor 20 gives 1 + 40/20 = 3, so delays
                // fall from 0.1–0.3 s to about 0.033–0.1 s.
                float factor = 1 + (float)(amount - SpeedIncTreshold) / (float)SpeedIncFactor;
                minDelay /= factor;
                maxDelay /= factor;
            }

            for (int i = 0; i < amount; i++)
            {
                var loot = Instantiate(lootPrefab);
                // Loot is parented to the emitter, so destroying the emitter also destroys loot
                // still in flight; the autoDestroy wait below keeps that from cutting the
                // animation short.
                loot.transform.parent = transform;
                loot.transform.localPosition = Vector3.zero;
                // Angles from 60 to 120 degrees off the x axis launch each loot upward, within 30
                // degrees of vertical.
                float angle = Random.Range(MinAngle, MaxAngle) * Mathf.Deg2Rad;
                float force = Random.Range(MinForce, MaxForce);

                loot.GetComponent<Rigidbody2D>().AddForce(force * new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)));
                loot.Destination = destination;
                if (autoDestroy || oneAnimDoneCallback != null)
                {
                    // The callback closes over the coroutine's local counter, which the wait loop
                    // reads; it is attached only when autoDestroy or a callback needs it.
                    loot.OnDestroy = () =>
                    {
                        destroyedLoots++;
                        if (oneAnimDoneCallback != null)
                        {
                            oneAnimDoneCallback();
                        }
                    };
                }

                yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
            }

            if (autoDestroy)
            {
                while (destroyedLoots < amount)
                {
                    yield return null;
                }
                Destroy(gameObject);
            }
        }
    }
}
