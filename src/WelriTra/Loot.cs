/*
 * Moves a collectable sprite toward its Destination, fading it as it nears. Once below it, the
 * sprite fires OnDestroy, plays a random coin clip and removes itself.
 */
using UnityEngine;

namespace WelriTra
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class Loot : MonoBehaviour
    {
        /// <summary>
        /// Must be set before the first Update, which reads its position every frame; arrival is
        /// judged only by height, so any position below its y counts.
        /// </summary>
        public Transform Destination;
        public System.Action OnDestroy;
        public float FadeOutDistance = 20f;

        [SerializeField]
        private AudioClip[] _coinSound;
        private SpriteRenderer _spriteRenderer;

        // Use this for initialization
        void Start()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        // Update is called once per frame
        void Update()
        {
            if (transform.position.y < Destination.position.y)
            {
                if (OnDestroy != null)
                {
                    OnDestroy();
                }
                PlayCoinSound();
                Destroy(gameObject);
            }
            else
            {
                var distance = Vector2.Distance(Destination.position, transform.position);
                var col = _spriteRenderer.color;
                // Alpha is distance over FadeOutDistance, capped at 1: at 10 units away with the
                // default 20 it is 0.5, and it is fully opaque from 20 units out.
                col.a = Mathf.Min(1f, distance / FadeOutDistance);
                _spriteRenderer.color = col;
            }
        }

        private void PlayCoinSound()
        {
            if (_coinSound != null && _coinSound.Length > 0)
            {
                // The integer overload of Random.Range excludes its upper bound, so every index is
                // valid.
                var sound = Random.Range(0, _coinSound.Length);
                Game.Instance.PlayClipAtPosition(_coinSound[sound], transform);
            }
        }
    }
}
