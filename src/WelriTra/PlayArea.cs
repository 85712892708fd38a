/*
 * Manages the play field's background and a set of child container transforms that group enemies,
 * projectiles, widgets, effects, sounds, loot and spells. Initialize creates the containers once;
 * each Root property stays null until it has been called.
 */
using UnityEngine;

namespace WelriTra
{
    public class PlayArea : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer _background;

        [SerializeField]
        private float _screenHeight = 512;

        public float ScreenHeight
        {
            get { return _screenHeight; }
        }

        public Transform EnemiesRoot { get; private set; }

        public Transform ProjectilesRoot { get; private set; }

        public Transform WidgetsRoot { get; private set; }

        public Transform EffectsRoot { get; private set; }

        public Transform SfxRoot { get; private set; }

        public Transform LootRoot { get; private set; }

        public Transform SpellsRoot { get; private set; }

        public Transform SpellsFxRoot { get; private set; }

        public void Initialize()
        {
            // The this != null check uses Unity's overloaded equality to skip a destroyed
            // component, and the EnemiesRoot check turns later calls into no-ops.
            if (this != null && EnemiesRoot == null)
            {
                System.Func<string, Transform> mkdir = name =>
                {
                    var trans = new GameObject(name).transform;
                    // Passing false keeps the new container's local transform unchanged, so it
                    // sits at the play area's own origin.
                    trans.SetParent(transform, false);
                    return trans;
                };
                EnemiesRoot = mkdir("Enemies");
                ProjectilesRoot = mkdir("Projectiles");
                WidgetsRoot = mkdir("Widgets");
                EffectsRoot = mkdir("Effects");
                SfxRoot = mkdir("Sfx");
                LootRoot = mkdir("Loot");
                SpellsRoot = mkdir("Spells");
                SpellsFxRoot = mkdir("SpellsFx");
            }
        }

        public void SetBackgroundSprite(Sprite background)
        {
            // Unlike ChangeBackgroundColor, this method does not check for a destroyed component.
            _background.sprite = background;
        }

        public void ChangeBackgroundColor(Color color)
        {
            if (this != null)
            {
                _background.color = color;
            }
        }
    }
}
