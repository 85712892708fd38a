/*
 * Builds one play area per wave from prefabs: it places the area vertically by its index, loads
 * its background, spawns enemies from the wave's cards and instantiates the wave's widgets.
 * CreatePlayArea drives the whole path, calling CreateEnemy and CreateWidget for each entry and
 * LoadBackgroundSpriteAsync for the backdrop. The factory keeps one background sprite and its name
 * across calls, so consecutive areas with the same background share it. Enemy image fetches are
 * tracked by a TextureCounterHelper that is handed the caller's doneCallback. The shared sprite is
 * destroyed in OnDestroy.
 */
using System;
using WelriTra.Data;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
    /// <summary>
    /// Creates a complete Play Area from a wave information, including widgets, enemies and backgrounds
    /// </summary>
    public class PlayAreaFactory : MonoBehaviour
    {
        [SerializeField]
        private Enemy _enemyPrefab;

        [SerializeField]
        private PlayArea _playAreaPrefab;

        [SerializeField]
        private Transform _container;

        /// <summary>
        /// Name of the background used when a wave names none.
        /// </summary>
        private const string _defaultBackground = "Default";

        private const string _backgroundsDir = "Backgrounds";
        private const string _bonusesDir = "Widgets/Bonuses";
        private const string _totemsDir = "Widgets/Totems";
        private const string _monumentsDir = "Widgets/Monuments";

        /// <summary>
        /// Folders searched for widget prefabs, in this order; the first folder that holds a prefab
        /// of the requested name wins.
        /// </summary>
        private string[] _allWidgetDirs =
        {
            _bonusesDir,
            _totemsDir,
            "Widgets/Monuments/Breakables",
            "Widgets/Monuments/Damage",
            "Widgets/Monuments/Heal",
            "Widgets/Monuments/Walls",
            "Widgets/Monuments/Holes"
        };

        /// <summary>
        /// The last background sprite this factory created; it is reused for areas with the same
        /// background and destroyed when replaced or when the factory is destroyed.
        /// </summary>
        private Sprite _spriteToDestroy;
        /// <summary>
        /// Set only after a background load for that name returned a sprite.
        /// </summary>
        private string _currentBackgroundName;

        /// <summary>
        /// Builds and returns the area at once, while the background and enemy images keep loading;
        /// doneCallback goes to the texture counter that wraps the enemy image callbacks.
        /// </summary>
        public PlayArea CreatePlayArea(Data.Wave wave, int position = 0, Action doneCallback = null)
        {
            if (wave == null)
            {
                throw new ArgumentNullException("wave");
            }

            PlayArea playArea = Instantiate(_playAreaPrefab);
            playArea.name = _playAreaPrefab.name + " #" + position;
            // Areas are stacked upward one screen apart, e.g. with ScreenHeight 10, position 2
            // puts the area at y = 20.
            playArea.transform.position = playArea.ScreenHeight * position * Vector2.up;
            playArea.transform.parent = _container;
            playArea.Initialize();

            // After a background has loaded, later play areas with the same background reuse the
            // cached sprite instead of reading the file again. Until that load completes, the name
            // is not yet the wave's, so each call starts another load.
            if (_currentBackgroundName == wave.Background)
            {
                playArea.SetBackgroundSprite(_spriteToDestroy);
            }
            else
            {
                Destroy(_spriteToDestroy);
                LoadBackgroundSpriteAsync(wave.Background, sprite =>
                {
                    _spriteToDestroy = sprite;
                    // The `this != null` test uses Unity's destroyed-object check, so the name is
                    // not recorded on a factory destroyed while loading; a null sprite leaves the
                    // name unset, so the next call loads again.
                    if (sprite != null && this != null)
                    {
                        _currentBackgroundName = wave.Background;
                    }
                    playArea.SetBackgroundSprite(_spriteToDestroy);
                });
            }

            var texCounter = new TextureCounterHelper(doneCallback);
            // Builds one image callback per enemy, so each fetched texture lands on the enemy it
            // was requested for, and each callback is routed through the shared counter.
            Func<Enemy, Action<Texture2D>> createTextureHandler = enemy => texCounter.GetTextureCallbackFunc(tex =>
            {
                CardRendererHelper.SetSprite(enemy, tex);
            });

            foreach (Data.CardInstance c in wave.Enemies)
            {
                // Enemies whose card or card level cannot be resolved are logged and skipped; the
                // rest of the wave is still built.
                Card card = ServerConnection.FindCard(c);
                if (card == null)
                {
                    Debug.LogError("Couldn't find card id " + c.RefUnid);
                    continue;
                }

                Enemy enemy = CreateEnemy(playArea.EnemiesRoot, card, c, wave.Handicap);
                if (enemy == null)
                {
                    Debug.LogError("Couldn't instantiate enemy for card id " + c.RefUnid + " with level " + c.Level);
                    continue;
                }

                Debug.Log(
                    "New enemy: " + card +
                    ", (x;y) = " + c.Position +
                    ", atk = " + enemy.Attack +
                    ", hp = " + enemy.Health +
                    ", cd = " + enemy.CardLevel.Cooldown +
                    ", handicap = " + enemy.Handicap +
                    ", level number: " + enemy.CardLevel.LevelNumber);

                CardImageFetcher.FetchCardImage(card, CardImageSize.Big, createTextureHandler(enemy));
            }

            foreach (Data.WidgetInstance w in wave.Widgets)
            {
                CreateWidget(playArea.WidgetsRoot, w);
            }

            // Called after every fetch has been registered, so the completion handling also covers
            // a wave that requested no enemy images.
            texCounter.RunCallbackIfEmpty();

            return playArea;
        }

        /// <summary>
        /// Returns null when no folder in _allWidgetDirs holds a prefab with this name.
        /// </summary>
        private GameObject GetWidgetPrefab(string name)
        {
            GameObject widgetPrefab = null;
            foreach (string widgetDir in _allWidgetDirs)
            {
                widgetPrefab = Resources.Load<GameObject>(widgetDir + "/" + name);
                if (widgetPrefab != null)
                {
                    break;
                }
            }
            return widgetPrefab;
        }

        private Enemy CreateEnemy(Transform parent, Card card, CardInstance cardInst, float handicap)
        {
            Enemy enemy = null;

            // A card without the requested level yields null, which CreatePlayArea logs and skips.
            var cardLevel = card.GetLevel(cardInst.Level);
            if (cardLevel != null)
            {
                enemy = Instantiate(_enemyPrefab);
                Transform enemyTransform = enemy.transform;
                enemy.name = _enemyPrefab.name + " #" + Game.Instance.GenerateEnemyId() + " - " + card.Name;
                enemyTransform.parent = parent;
                enemyTransform.localPosition = cardInst.Position;
                // Position and parent are set before Initialize, together with the wave's
                // handicap.
                enemy.Initialize(cardLevel, handicap);
            }

            return enemy;
        }

        private GameObject CreateWidget(Transform parent, Data.WidgetInstance widgetInst)
        {
            GameObject widget = null;
            // A missing prefab is logged and null is returned; the widget is simply absent from
            // the area.
            GameObject widgetPrefab = GetWidgetPrefab(widgetInst.PrefabName);
            if (widgetPrefab == null)
            {
                Debug.LogError("Missing widget prefab: " + widgetInst.PrefabName);
            }
            else
            {
                Transform widgetTransform = Instantiate(widgetPrefab).transform;
                var levelEditorWidget = widgetTransform.gameObject.GetComponent<LevelEditorWidget>();
                // The LevelEditorWidget component is removed from the spawned copy; Unity's
                // Destroy takes effect at the end of the frame, not immediately.
                if (levelEditorWidget)
                {
                    Destroy(levelEditorWidget);
                }
                widgetTransform.parent = parent;
                widgetTransform.localPosition = widgetInst.Position;
                // Widget size maps to X/Y scale with Z fixed at 1, and Rotation is applied in
                // degrees around the Z axis.
                widgetTransform.localScale = new Vector3(widgetInst.Size.x, widgetInst.Size.y, 1.0f);
                widgetTransform.localEulerAngles = new Vector3(0.0f, 0.0f, widgetInst.Rotation);

                // Only widgets with movement data get a WidgetMovement component, configured with
                // the waypoints, speed and pause from the data.
                if (widgetInst.Movement != null)
                {
                    var mover = widgetTransform.gameObject.AddComponent<WidgetMovement>();
                    mover._wayPoints = widgetInst.Movement.WayPoints;
                    mover.speed = widgetInst.Movement.Speed;
                    mover.pause = widgetInst.Movement.Pause;
                }

                widget = widgetTransform.gameObject;
            }
            return widget;
        }

        private Sprite LoadBackgroundSprite(string backgroundName)
        {
            byte[] bytes = null;

            if (!String.IsNullOrEmpty(backgroundName))
            {
                bytes = Tools.StreamingAssets.ReadAllBytes(_backgroundsDir + "/" + backgroundName + ".jpg", 15);
            }

            if (bytes == null || bytes.Length == 0)
            {
                backgroundName = _defaultBackground;
                bytes = Tools.StreamingAssets.ReadAllBytes(_backgroundsDir + "/" + backgroundName + ".jpg", 15);
            }

            var tex = TextureHelper.CreateTextureFromData(bytes);
            return SpriteHelper.CreateSprite(tex);
        }

        /// <summary>
        /// An empty name falls back to the default background; empty or missing file data reaches
        /// the callback as null rather than as a sprite.
        /// </summary>
        private void LoadBackgroundSpriteAsync(string backgroundName, Action<Sprite> callback)
        {
            if (String.IsNullOrEmpty(backgroundName))
            {
                backgroundName = _defaultBackground;
            }

            Tools.StreamingAssets.ReadAllBytesAsync(this, _backgroundsDir + "/" + backgroundName + ".jpg",
                bytes =>
                {
                    if (bytes == null || bytes.Length == 0)
                    {
                        callback(null);
                        return;
                    }
                    var tex = TextureHelper.CreateTextureFromData(bytes);
                    callback(SpriteHelper.CreateSprite(tex));
                }, 15);
        }

        /// <summary>
        /// The cached background sprite belongs to this factory, so it is destroyed along with the
        /// factory.
        /// </summary>
        private void OnDestroy()
        {
            if (_spriteToDestroy != null)
            {
                Destroy(_spriteToDestroy);
            }
            _spriteToDestroy = null;
        }
    }
}
