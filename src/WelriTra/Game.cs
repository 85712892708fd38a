/*
 * Runs one level from scene load to result screen. Static entry points keep the chosen level and
 * opponent across the switch to the "Play" scene. Start waits for the server map, hooks the cannon
 * and calls Initialize, which goes through LoadLevel, CreatePlayArea, the scroll callback and
 * MoveAndStartPlaying to StartNextTurn. Each turn goes Canon, then PlayerProjectiles when a shot
 * is fired, then EnemyProjectiles when that projectile stops, then back to Canon. LateUpdate polls
 * UpdateStatus every frame to detect a dead player or a cleared wave; LoadNextWave then builds the
 * next wave or pays out and reports the finished level.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WelriTra.Data;
using WelriTra.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UnityEngine.Events;
using Object=UnityEngine.Object;
using Tools;


namespace WelriTra {
    /// <summary>
    /// OnEnable makes the enabled component the static Instance, which the static Player and
    /// PlayAreaFactory accessors and InstantiateBufferEffect read through.
    /// </summary>
    public class Game : MonoBehaviour, IResourceLoader {

        /// <summary>
        /// Reset to false whenever a level starts or a result is sent; only a server-confirmed,
        /// non-retreat victory sets it to true.
        /// </summary>
        public static bool LastLevelWasWon;

        [SerializeField]
        private Projectile _projectilePrefab;

        [SerializeField]
        private LootEmitter _lootEmitterPrefab;

        [SerializeField]
        private GameObject _bufferEffectPrefab;

        [SerializeField]
        private Transform _borders;

        [SerializeField]
        private Player _player;

        [SerializeField]
        private PlayAreaFactory _playAreaFactory;

        [SerializeField]
        private ResultPanel _resultPanel;

        /// <summary>
        /// NotPlaying covers loading, scrolling between waves and the time after a loss; Canon
        /// waits for the player's shot; the two projectile phases last while the player's or the
        /// enemies' shots are in flight.
        /// </summary>
        public enum Phase {
            NotPlaying,
            Canon,
            PlayerProjectiles,
            EnemyProjectiles
        }

        /// <summary>
        /// Per wave NewWave fires once, then each turn fires NewTurn, CharacterPhaseStart,
        /// CharacterPhaseEnd, EnemyPhaseStart and EnemyPhaseEnd in that order.
        /// </summary>
        public UnityEvent NewTurn = new UnityEvent();
        public UnityEvent NewWave = new UnityEvent();
        public UnityEvent WaveWon = new UnityEvent();
        public UnityEvent LevelWon = new UnityEvent();
        public UnityEvent LevelLost = new UnityEvent();
        public UnityEvent EnemyPhaseStart = new UnityEvent();
        public UnityEvent CharacterPhaseStart = new UnityEvent();
        public UnityEvent EnemyPhaseEnd = new UnityEvent();
        public UnityEvent CharacterPhaseEnd = new UnityEvent();
        /// <summary>
        /// Stays -1000 until a level is started; it then holds the level id, or
        /// Level.IdForMultiplayerLevel for pvp.
        /// </summary>
        public static int LastLevelId = -1000;

        public bool HasFinishedLoading {
            get;
            private set;
        }

        /// <summary>
        /// Backed by a static field so the value survives the scene load; null makes Initialize
        /// fetch the custom level.
        /// </summary>
        public static Level LevelToPlay {
            get {
                return _levelToPlay;
            }
        }

        /// <summary>
        /// Also false while Time.timeScale is 0, so UpdateStatus and the shot's stop listener do
        /// nothing while the game is paused.
        /// </summary>
        public bool IsPlaying {
            get {
                return CurrentPhase != Phase.NotPlaying && Time.timeScale > 0;
            }
        }

        public Phase CurrentPhase {
            get;
            private set;
        }

        public Level Level {
            get;
            private set;
        }

        /// <summary>
        /// Null when no level is set or the index is out of range, for example after LoadNextWave
        /// clears Level at the end of a level.
        /// </summary>
        public Wave Wave {
            get {
                return Level != null && Level.Waves != null && _waveIndex >= 0 && _waveIndex < Level.Waves.Count ? Level.Waves[_waveIndex] : null;
            }
        }

        public static Game Instance {
            get;
            private set;
        }

        public static Player Player {
            get {
                var game = Instance ?? EditorFindInstance();
                return game == null ?    null : game._player;
            }
        }

        /// <summary>
        /// Returns null rather than an empty array when the deck is unavailable; dead and null
        /// characters are filtered out.
        /// </summary>
        public static Character[] LivingCharacters {
            get {
                if (Player != null && Player.Deck != null && Player.Deck.Characters != null)
                    return Player.Deck.Characters.Where(c => c != null && !c.IsDead).ToArray();
                return null;
            }
        }

        public static PlayAreaFactory PlayAreaFactory {
            get {
                var game = Instance ?? EditorFindInstance();
                return game == null ? null : game._playAreaFactory;
            }
        }

        public int WaveTurnsCounter {
            get;
            private set;
        }

        public int LevelTurnsCounter {
            get;
            private set;
        }

        public int LevelEarnedGold {
            get;
            private set;
        }

        /// <summary>
        /// The newest area is the last one added; during a wave transition the list holds both
        /// areas until MoveAndStartPlaying destroys the older ones.
        /// </summary>
        public PlayArea CurrentPlayArea {
            get {
                return (_playAreaList != null && _playAreaList.Count > 0) ? _playAreaList.Last() : null;
            }
        }

        /// <summary>
        /// Only direct children of ProjectilesRoot count; callers here treat null and empty alike.
        /// </summary>
        public Projectile[] ActiveProjectiles {
            get {
                if (CurrentPlayArea != null && CurrentPlayArea.ProjectilesRoot != null)
                    return CurrentPlayArea.ProjectilesRoot.GetComponentsInImmediateChildren<Projectile>().Where(p => p != null && !p.IsDead).ToArray();
                return null;
            }
        }

        public Enemy[] LivingEnemies {
            get {
                if (CurrentPlayArea != null && CurrentPlayArea.EnemiesRoot != null)
                    return CurrentPlayArea.EnemiesRoot.GetComponentsInImmediateChildren<Enemy>().Where(e => e != null && !e.IsDead).ToArray();
                return null;
            }
        }

        public ReadOnlyCollection<Enemy> EnemiesThisTurn {
            get;
            private set;
        }

        /// <summary>
        /// Each layer is looked up by name on every access; LayerMask.NameToLayer gives -1 for an
        /// undefined name.
        /// </summary>
        public static int ProjectileLayer {
            get {
                return LayerMask.NameToLayer("Projectile");
            }
        }

        public static int EnemyLayer {
            get {
                return LayerMask.NameToLayer("Enemy");
            }
        }

        public static int DeadEnemyLayer {
            get {
                return LayerMask.NameToLayer("Dead Enemy");
            }
        }

        public static int BonusLayer {
            get {
                return LayerMask.NameToLayer("Bonus");
            }
        }

        public static int ObstacleLayer {
            get {
                return LayerMask.NameToLayer("Obstacle");
            }
        }

        public static int BushLayer {
            get {
                return LayerMask.NameToLayer("Bush");
            }
        }

        public static int HoleLayer {
            get {
                return LayerMask.NameToLayer("Hole");
            }
        }

        public static int SpellLayer {
            get {
                return LayerMask.NameToLayer("Spell");
            }
        }

        public static int NoSpellSpawnLayer {
            get {
                return LayerMask.NameToLayer("No Spell Spawn");
            }
        }

        /// <summary>
        /// True also when there is no current play area, since both lists are then null; each check
        /// rescans the play area's children.
        /// </summary>
        public bool IsEndOfWave {
            get {
                return (LivingEnemies == null || LivingEnemies.Length == 0) && (ActiveProjectiles == null || ActiveProjectiles.Length == 0);
            }
        }

        /// <summary>
        /// Zero-based; the wave numbers sent to the server and analytics are _waveIndex + 1.
        /// </summary>
        int _waveIndex = 0;

        /// <summary>
        /// Pre-incremented, so the first id handed out is 1; neither counter is reset between
        /// waves.
        /// </summary>
        int _LastProjectileId = 0;
        int _LastEnemyId = 0;

        /// <summary>
        /// _enemyDamagesThisWave is reset by CreatePlayArea, while _killCount runs for the whole
        /// level and is sent with the final result.
        /// </summary>
        int _enemyDamagesThisWave = 0;
        int _killCount = 0;

        /// <summary>
        /// Set when a cleared wave is detected and reset at the end of LoadNextWave, so the
        /// per-frame UpdateStatus starts only one LoadNextWave per wave.
        /// </summary>
        bool _loadingNextWave = false;

        List<PlayArea> _playAreaList;

        public int GenerateProjectileId() {
            return ++_LastProjectileId;
        }

        public int GenerateEnemyId() {
            return ++_LastEnemyId;
        }

        /// <summary>
        /// Subscribed to the cannon in Start. A shot is accepted only in the Canon phase, and
        /// switching to PlayerProjectiles rejects any second shot in the same turn.
        /// </summary>
        private void OnCanonShot(Projectile playerProj, float angle) {
            if (CurrentPhase != Phase.Canon) {
                Debug.LogError("This shouldn't happen, CurrentPhase = " + CurrentPhase);
                return;
            }

            CurrentPhase = Phase.PlayerProjectiles;
            var temp = CharacterPhaseStart;
            if (temp != null) temp.Invoke();

            // When the shot projectile stops, control passes to the enemies' attack. The IsPlaying
            // check comes first because UpdateStatus may already have ended play while the
            // projectile was moving.
            UnityEventHelpers.SafeCreate(ref playerProj.StoppedMoving).AddListener(() => {
                if (!IsPlaying) { //might get here if everyone died.
                    Debug.Log("Everyone dead, moving on.");
                    return;
                }
                if (CurrentPhase != Phase.PlayerProjectiles) {
                    Debug.LogError("This shouldn't happen, CurrentPhase = " + CurrentPhase);
                    return;
                }

                var temp2 = CharacterPhaseEnd;
                if (temp2 != null) temp2.Invoke();

                StartEnemiesAttack();
            });
        }

        public Projectile CreateProjectile() {
            return Instantiate(_projectilePrefab);
        }


        /// <summary>
        /// Parents the effect under the current play area of Instance, so a play area must exist.
        /// </summary>
        public Transform InstantiateBufferEffect(Vector2 position) {
            var effect = Instantiate(_bufferEffectPrefab).transform;
            effect.parent = Instance.CurrentPlayArea.SpellsFxRoot;
            effect.position = position;
            return effect;
        }

        private static Level _levelToPlay;

        private Phase _phase;

        private int _LevelToken = 0;

        /// <summary>
        /// With waves already loaded the level is stored directly; otherwise it is fetched, a
        /// Loading.Waiter stays open until the reply arrives, and a null reply sends the player
        /// back to "Main". The "Play" scene load is requested at once in both branches.
        /// </summary>
        public static void PlayLevel(Level level, int opponentId = -1) {
            LastLevelWasWon = false;
            _selectedOpponent = opponentId;
            LastLevelId = level.Id;
            if (level == null) {
                throw new ArgumentNullException("level", "Trying to play a null level");
            }
            if (level.WavesLoaded) {
                _levelToPlay = level;
            } else {
                var waiter = new Loading.Waiter("Waves loading");
                ServerConnection.GetLevel(level.Id, (loadedLevel) => {
                    _levelToPlay = loadedLevel;
                    waiter.Complete();
                    if (loadedLevel == null) {
                        Loading.LoadScene("Main");
                    }
                });
            }
            CampaignPanel.LastPlayedLevelId = level.Id;
            Loading.LoadScene("Play");
        }

        /// <summary>
        /// -1 outside pvp; it is passed to TryStartLevel and to SendGameFinished.
        /// </summary>
        static int _selectedOpponent = -1;

        /// <summary>
        /// The fetched level's id is overwritten with Level.IdForMultiplayerLevel, so every later
        /// report uses that shared id; a null reply completes the waiter and goes back to "Main".
        /// </summary>
        public static void PlayPvp(int opponentId) {
            var waiter = new Loading.Waiter("Pvp loading");
            ServerConnection.GetPvpLevel(opponentId, (level) => {
                if (level != null) {
                    LastLevelWasWon = false;
                    LastLevelId = Level.IdForMultiplayerLevel;
                    _selectedOpponent = opponentId;
                    CampaignPanel.LastPlayedLevelId = Level.IdForMultiplayerLevel;
                    level.Id = Level.IdForMultiplayerLevel;
                    _levelToPlay = level;
                    waiter.Complete();
                } else {
                    waiter.Complete();
                    Loading.LoadScene("Main");
                }
            });
            Loading.LoadScene("Play");
        }

        /// <summary>
        /// Clearing _levelToPlay makes Initialize take the custom-level path, which skips server
        /// permission and leaves the level token at 0, so no wave or level results are sent.
        /// </summary>
        public static void PlayCustomLevel() {
            _levelToPlay = null;
            Loading.LoadScene("Play");
        }

        public void ExplodeAllBalls() {
            var projectiles = ActiveProjectiles;
            if (projectiles != null) {
                foreach (var projectile in projectiles) {
                    projectile.ExplodeAndDestroy(false);
                }
            }
        }

        /// <summary>
        /// Gold is added to _finalLevelEarnedGold in full at once, while LevelEarnedGold rises by
        /// one each time the emitter calls onCoinLanded. LoadNextWave waits until the two match.
        /// Emitting 5 gold raises the final total by 5 immediately, and the shown counter catches
        /// up coin by coin. A zero or negative amount emits nothing, crystals are not counted here,
        /// and any other loot type throws.
        /// </summary>
        public void EmitLoot(Vector2 position, LootType lootType, int amount) {
            if (amount > 0) {
                var emitter = Instantiate(_lootEmitterPrefab);
                emitter.transform.parent = CurrentPlayArea.LootRoot;
                emitter.transform.position = position;
                Action onCoinLanded = null;
                switch (lootType) {
                case LootType.Gold:
                    _finalLevelEarnedGold += amount;
                    onCoinLanded = () => {
                        LevelEarnedGold++;
                    };
                    break;
                case LootType.Crystals:
                    break;
                default:
                    throw new NotImplementedException();
                }
                emitter.Emit(lootType, amount, true, onCoinLanded);
            }
        }

        public GameObject InstantiateEffect(GameObject prefab, Vector2 position) {
            var effect = GameObjectUtilities.InstantiateEffect(prefab, position);
            // The effect is re-parented only if GameObjectUtilities returned one.
            if (effect != null) effect.transform.parent = CurrentPlayArea.EffectsRoot;
            return effect;
        }

        /// <summary>
        /// Returns null when sound is off or the helper made no object; otherwise the sound object
        /// is kept under the play area's SfxRoot.
        /// </summary>
        public GameObject PlayClipAtPosition(AudioClip clip, Transform transform, bool followTransform = false, bool copyExistingAudioSource = false) {
            GameObject go = null;
            if (SoundControl.SoundOn) {
                go = SoundHelper.PlayClipAtPosition(clip, transform, followTransform, copyExistingAudioSource);
                if (go != null) {
                    go.transform.parent = CurrentPlayArea.SfxRoot;
                }
            }
            return go;
        }

        public Enemy[] FindEnemies(Vector2 location, float radius) {
            // Colliders are matched on the Enemy layer only; colliders without an Enemy component,
            // and dead enemies, are dropped.
            return Physics2D.OverlapCircleAll(location, radius, 1 << EnemyLayer).Select(c => c.GetComponent<Enemy>()).WhereNonNull().Where(e => !e.IsDead).ToArray();
        }


        /// <summary>
        /// The best shot is the largest total damage dealt to the enemies captured at the start of
        /// a turn. If those enemies took 4, 0 and 7 this turn, the sum is 11, and a previous best
        /// of 9 becomes 11. It is called when the next turn starts, on loss and when a wave ends.
        /// </summary>
        private void UpdateBestShot() {
            if (EnemiesThisTurn != null) {
                _bestShot = Mathf.Max(_bestShot,
                            EnemiesThisTurn.Sum(e => e.DamagesThisTurn)
                           );
            }
        }

        public void PauseGame() {
            Time.timeScale = 0;
            FindObjectOfType<Game>().InputDisabled = true;
        }

        /// <summary>
        /// Input comes back at once, but the time scale is restored one frame later and only if no
        /// tutorial is holding the pause; the this != null check uses Unity's destroyed-object
        /// comparison.
        /// </summary>
        public void UnpauseGame() {
            var tutorialPlayer = FindObjectOfType<TutorialPlayer>();

            if (this != null && (null == tutorialPlayer || !tutorialPlayer.IsPausingGame)) {
                //wait 1 more frame for other callbacks that use the pause state.
                this.ExecuteAfterFrames(1, () => {
                    Time.timeScale = 1;
                });
            }

            FindObjectOfType<Game>().InputDisabled = false;
        }

        /// <summary>
        /// Reports a lost, retreated level; the phase and the scene are left as they are.
        /// </summary>
        public void Retreat() {
            var gameFinishedWaiter = new Loading.Waiter("Game finished reponse (lost)");
            SendLevelCompleted(false, true, (success) => {
                gameFinishedWaiter.Complete();
            });
        }

        /// <summary>
        /// Does nothing once the player is dead or this component is destroyed. The enemy snapshot
        /// taken here is what UpdateBestShot sums at the next turn.
        /// </summary>
        private void StartNextTurn() {
            if (this != null && Player != null && !Player.IsDead) {
                WaveTurnsCounter++;
                LevelTurnsCounter++;
                UpdateBestShot();
                EnemiesThisTurn = Array.AsReadOnly(LivingEnemies);
                CurrentPhase = Phase.Canon;
                var temp = NewTurn;
                if (temp != null) temp.Invoke();
            }
        }

        /// <summary>
        /// Polled from LateUpdate. Both branches set the phase to NotPlaying, so IsPlaying turns
        /// false and neither branch runs again until a new turn starts.
        /// </summary>
        private void UpdateStatus() {
            if (!IsPlaying) {
                return;
            }
            if (_player == null || _player.IsDead) {
                UpdateBestShot();
                // On loss the result is sent, an ad is requested, live projectiles are destroyed,
                // and the game-over panel appears after 2 seconds.
                var gameFinishedWaiter = new Loading.Waiter("Game finished reponse (lost)");
                SendLevelCompleted(false, false, (success) => {
                    gameFinishedWaiter.Complete();
                });
                RequestAdAndAddWaiter();
                CurrentPhase = Phase.NotPlaying;
                ExplodeAllBalls();

                this.ExecuteAfterDelay(() => {
                    _resultPanel.ShowGameOver();
                }, 2);

                var temp = LevelLost;
                if (temp != null) temp.Invoke();
                GameEvents.TriggerLevelLost();
                if (Wave != null) {
                    // One-based wave number for analytics.
                    int wNum = _waveIndex + 1;
                    WelritraAnalytics.LevelLost(Level, wNum, WaveTurnsCounter);
                }
            } else if (IsEndOfWave && !_loadingNextWave) {
                // Wave cleared: the flag and the NotPlaying phase keep this branch from running
                // again while LoadNextWave is in progress.
                _loadingNextWave = true;
                UpdateBestShot();
                CurrentPhase = Phase.NotPlaying;
                ExplodeAllBalls();
                var temp = WaveWon;
                if (temp != null) temp.Invoke();
                GameEvents.TriggerWaveWon();
                StartCoroutine(LoadNextWave());
            }
        }

        int _bestShot = 0;
        int _finalLevelEarnedGold = 0;
        private float _waitForLoadStartTime;

        /// <summary>
        /// The waiter is completed by the ad callback or, after 5 seconds, by
        /// FyberAddWaiterTimeout, whichever comes first.
        /// </summary>
        private void RequestAdAndAddWaiter() {
            Loading.Waiter adWaiter = new Loading.Waiter("fyber ad");
            StartCoroutine(FyberAddWaiterTimeout(adWaiter));
            FyberService.Instance.RequestAd(() => {
                if (adWaiter != null) {
                    adWaiter.Complete();
                }
            });
        }

        private System.Collections.IEnumerator FyberAddWaiterTimeout(Loading.Waiter adWaiter) {
            yield return new WaitForSeconds(5f);
            // Checks Completed so that an ad callback that already arrived is not completed a
            // second time.
            if (adWaiter != null && !adWaiter.Completed) {
                UnityEngine.Debug.LogWarning("Fyber add request timeout (5), skipping.");
                adWaiter.Complete();
            }
        }

        /// <summary>
        /// The wave's gold reward goes straight to both counters, with no coins. With 3 waves,
        /// finishing index 1 gives waveNum 2, which is less than 3, so wave index 2 is built after
        /// 2 seconds; finishing index 2 gives 3, which is not less than 3, so the level is
        /// complete.
        /// </summary>
        private System.Collections.IEnumerator LoadNextWave() {
            if (Wave.GoldReward > 0) {
                LevelEarnedGold += Wave.GoldReward;
                _finalLevelEarnedGold += Wave.GoldReward;
            }

            SendWaveCompleted();

            int waveNum = _waveIndex + 1;
            WelritraAnalytics.WaveWon(Level, waveNum, WaveTurnsCounter);

            bool isLevelCompleted = waveNum >= Level.Waves.Count;
            if (!isLevelCompleted) {
                yield return new WaitForSeconds(2);
                CreatePlayArea(Level, _waveIndex + 1);
            } else {
                // Level gold is emitted from the play area's position. waitForSync is true from
                // the send until the server reply, and the loops below wait for both the coin
                // animation and that reply before victory is shown.
                bool waitForSync = false;
                EmitLoot(CurrentPlayArea.transform.position, LootType.Gold, Level.GoldReward);
                WelritraAnalytics.LevelWon(Level, LevelTurnsCounter, _finalLevelEarnedGold);

                yield return new WaitForSeconds(1);
                if (ServerConnection.IsLoggedIn) {
                    ServerConnection.PlayerInfo.EarnGold(_finalLevelEarnedGold);
                }
                waitForSync = true;
                var gameFinishedWaiter = new Loading.Waiter("Game finished reponse (lost)");
                SendLevelCompleted(true, false, (success) => {
                    waitForSync = false;
                    gameFinishedWaiter.Complete();
                });

                // Waits until every emitted coin has landed, then 1 second more, then rechecks
                // both conditions.
                while (LevelEarnedGold != _finalLevelEarnedGold) {
                    yield return null;
                }
                yield return new WaitForSeconds(1);
                while (LevelEarnedGold != _finalLevelEarnedGold || waitForSync) {
                    yield return null;
                }

                {
                    var temp = LevelWon;
                    if (temp != null) temp.Invoke();
                }
                GameEvents.TriggerLevelWon();

                RequestAdAndAddWaiter();
                _resultPanel.ShowVictory();
                // Clearing Level makes Wave return null from here on.
                Level = null;
            }

            // For a non-final wave this runs right after CreatePlayArea starts the scroll; the
            // phase stays NotPlaying until StartNextTurn, so UpdateStatus remains idle meanwhile.
            _loadingNextWave = false;
        }

        /// <summary>
        /// Skipped when logged out or without a level token. Up to three attempts are made, each
        /// retry only after a non-null error message; the third result is ignored.
        /// </summary>
        private void SendWaveCompleted() {
            if (ServerConnection.IsLoggedIn && _LevelToken != 0) {
                int waveNum = _waveIndex + 1;
                //to make sure somebody responds
                ServerConnection.SendWaveCompleted(_LevelToken, waveNum, WaveTurnsCounter, (errorMsg) => {
                    if (errorMsg != null) {
                        ServerConnection.SendWaveCompleted(_LevelToken, waveNum, WaveTurnsCounter, (errorMsg2) => {
                            if (errorMsg2 != null) {
                                ServerConnection.SendWaveCompleted(_LevelToken, waveNum, WaveTurnsCounter, (errorMsg3) => {});
                            }
                        });
                    }
                });
            }
        }

        /// <summary>
        /// The callback gets false only when the server returns an error. Without login or token it
        /// gets true at once and LastLevelWasWon stays false, even on victory.
        /// </summary>
        private void SendLevelCompleted(bool victory, bool retreat, Action<bool> callBack) {
            LastLevelWasWon = false;
            if (ServerConnection.IsLoggedIn && _LevelToken != 0) {
                int waveNum = _waveIndex + 1;
                ServerConnection.SendGameFinished(_LevelToken, victory, retreat, waveNum, LevelTurnsCounter, _killCount,
                                                    _bestShot, _finalLevelEarnedGold, (errorMsg) => {
                                                        if (errorMsg == null) {
                                                            LastLevelWasWon = victory && !retreat;
                                                            callBack(true);
                                                        } else {
                                                            UnityEngine.Debug.LogWarning(errorMsg);
                                                            callBack(false);
                                                        }
                                                    }, _selectedOpponent);
            } else {
                callBack(true);
            }
        }


        /// <summary>
        /// Each living enemy may fire a projectile. When the last one is destroyed while enemies
        /// remain, EnemyPhaseEnd fires and the next turn starts 1.5 seconds later. With no
        /// projectiles the wait is 1 second. If the wave is over, nothing is scheduled and
        /// UpdateStatus takes over.
        /// </summary>
        private void StartEnemiesAttack() {
            CurrentPhase = Phase.EnemyProjectiles;
            {
                var temp = EnemyPhaseStart;
                if (temp != null) temp.Invoke();
            }
            var projectiles = new List<Projectile>();
            foreach (var enemy in LivingEnemies) {
                Projectile proj = enemy.OnEnemyAttack();
                if (proj != null) {
                    projectiles.Add(proj);
                    UnityEventHelpers.SafeCreate(ref proj.BeforeDestroyed).AddListener(() => {
                        // All the listeners share this one list, so only the removal that empties
                        // it schedules the next turn.
                        projectiles.Remove(proj);
                        if (projectiles.Count == 0 && !IsEndOfWave) {
                            {
                                var temp = EnemyPhaseEnd;
                                if (temp != null) temp.Invoke();
                            }
                            this.ExecuteAfterDelay(() => {
                                // Rechecked after the delay, since the wave may have ended while
                                // waiting.
                                if (!IsEndOfWave) {
                                    StartNextTurn();
                                }
                            }, 1.5f);
                        }
                    });
                }
            }
            if (projectiles.Count == 0 && !IsEndOfWave) {
                {
                    var temp = EnemyPhaseEnd;
                    if (temp != null) temp.Invoke();
                }
                this.ExecuteAfterDelay(() => {
                    if (!IsEndOfWave) {
                        StartNextTurn();
                    }
                }, 1f);
            }
        }

        /// <summary>
        /// A stored level with no waves goes back to "Main". The custom-level path always skips
        /// server permission.
        /// </summary>
        private void Initialize(bool skipServerPermission = false) {
            _resultPanel.gameObject.SetActive(false);

            CurrentPhase = Phase.NotPlaying;
            _playAreaList = new List<PlayArea>();

            if (_levelToPlay != null) {
                if (_levelToPlay.Waves == null || _levelToPlay.Waves.Count == 0) {
                    Debug.LogError("Trying to play level with no wave");
                    Loading.LoadScene("Main");
                    return;
                }
                LoadLevel(_levelToPlay, skipServerPermission);
            } else {
                ServerConnection.GetCustomLevel(customLevel => {
                    if (customLevel == null || !customLevel.IsValid) {
                        Debug.LogError("Couldn't load custom level");
                        Loading.LoadScene("Main");
                        return;
                    }
                    LoadLevel(customLevel, true);
                });
            }
        }

        /// <summary>
        /// Every enemy card in every wave must be known to the server, or the level is abandoned.
        /// With permission, a token of 0 is treated as refusal; otherwise stamina is spent when
        /// logged in and the level costs any, and wave 0 is built.
        /// </summary>
        private void LoadLevel(Level level, bool skipServerPermission = false) {
            foreach (var enemyInstance in level.Waves.SelectMany(w => w.Enemies)) {
                if (ServerConnection.FindCard(enemyInstance) == null) {
                    Debug.LogError("Got some unknown enemies in level: " + enemyInstance.RefUnid);
                    Loading.LoadScene("Main");
                    return;
                }
            }

            if (!skipServerPermission) {
                int levelId = level.Id;
                int pvpId = _selectedOpponent;
                ServerConnection.TryStartLevel(levelId, (token, errorMsg) => {
                    _LevelToken = token;
                    if (token == 0) {
                        Debug.LogError("Got an invalid level token");
                        Loading.LoadScene("Main");
                        return;
                    }

                    if (ServerConnection.IsLoggedIn) {
                        if (level.Stamina > 0)
                            ServerConnection.PlayerInfo.TrySpendStamina(level.Stamina);
                    }
                    CreatePlayArea(level, 0);
                }, pvpId);
            } else {
                _LevelToken = 0;
                CreatePlayArea(level, 0);
            }
        }

        /// <summary>
        /// Resetting the time scale keeps a pause from a previous scene from carrying over.
        /// </summary>
        void OnEnable() {
            Instance = this;
            Time.timeScale = 1;
        }

        private void OnDisable() {
            if (Instance == this) {
                Instance = null;
            }
            Time.timeScale = 1;
        }

        /// <summary>
        /// Level and _waveIndex are set before Wave is read for the factory. The factory's second
        /// argument is Mathf.Min(1, count): 0 for the level's first area and 1 for every later one.
        /// HasFinishedLoading stays false until the factory's callback runs.
        /// </summary>
        void CreatePlayArea(Level level, int waveIndex) {
            WaveTurnsCounter = 0;
            _enemyDamagesThisWave = 0;
            HasFinishedLoading = false;
            Level = level;
            _waveIndex = waveIndex;
            Debug.Log("Instantiating play area for " + level + ", wave #" + (waveIndex + 1) + " of " + level.Waves.Count);
            if (_playAreaFactory == null) {
                Debug.LogError("Play Area Factory is null! returning");
                return;
            }
            var playArea = _playAreaFactory.CreatePlayArea(Wave, Mathf.Min(1, _playAreaList.Count), () => {
                HasFinishedLoading = true;
            });

            _playAreaList.Add(playArea);

            // Damage and kill listeners are attached only to the enemies alive when the area is
            // created.
            LivingEnemies.ForEach(e => {
                e.OnDamaged.AddListener(damages => { _enemyDamagesThisWave += damages; });
                e.OnKilled.AddListener(() => { _killCount++; });
            });

            // Every area, old and new, is shifted by the same offset so the new area ends up at
            // this component's position.
            Vector3 translation = transform.position - playArea.transform.position;

            Action action = () => OnScrollFinished();

            _borders.gameObject.SetActive(false);
            foreach (var otherPlayArea in _playAreaList) {
                if (otherPlayArea == null) continue;
                TranslationTween.StartNew(this, otherPlayArea.transform,
                                          otherPlayArea.transform.position + translation,
                                          playArea.ScreenHeight * 1.18f, true, action);
                // Only the first tween started gets OnScrollFinished; if every entry is null, the
                // callback is invoked directly below.
                action = null;

                // On the first wave the list holds only the new area, so the level-start events
                // fire once.
                if (waveIndex == 0) {
                    WelritraAnalytics.LevelStart(Level);
                    GameEvents.TriggerLevelStarted(Level.Id);
                }
            }

            if (action != null) action();
        }

        private bool _guiIsReady = false;

        public void OnGuiIsReady() {
            _guiIsReady = true;
        }

        private void OnScrollFinished() {
            _borders.gameObject.SetActive(true);
            StartCoroutine(MoveAndStartPlaying());
        }

        /// <summary>
        /// Waits up to 5 seconds of unscaled time for the factory, so a paused time scale cannot
        /// stall the wait. It then destroys every area but the newest and nulls its slot, a slot
        /// CreatePlayArea's loop skips. After that it waits with no time limit for the GUI and all
        /// enemies to be ready before the wave and its first turn begin.
        /// </summary>
        System.Collections.IEnumerator MoveAndStartPlaying() {
            _waitForLoadStartTime = Time.unscaledTime;
            while (!HasFinishedLoading && (Time.unscaledTime - _waitForLoadStartTime) <= 5.0f) {
                yield return null;
            }

            if ((Time.unscaledTime - _waitForLoadStartTime) > 5.0f) {
                UnityEngine.Debug.LogError("Loading not finished after 5 sec, allowing game start to avoid freeze.");
            }

            // imax is Count - 1, so the newest area, the last entry, is kept.
            for (int i = 0, imax = _playAreaList.Count - 1; i < imax; i++) {
                if (_playAreaList[i] != null) {
                    Destroy(_playAreaList[i].gameObject);
                }
                _playAreaList[i] = null;
            }

            Enemy[] livingEnemies = LivingEnemies;

            while (!_guiIsReady || (livingEnemies != null && livingEnemies.Any(e => !e.IsReady))) {
                yield return null;
            }
            var temp = NewWave;
            if (temp != null) temp.Invoke();
            GameEvents.TriggerWaveStarted(_waveIndex);

            StartNextTurn();
        }

        /// <summary>
        /// Runs as a coroutine so it can wait frame by frame for the server map before wiring the
        /// cannon; a logged-out player is sent to the "Start" scene.
        /// </summary>
        System.Collections.IEnumerator Start() {
            Time.timeScale = 1;

            if (ServerConnection.Map == null) {
                ServerConnection.RefreshMap(null);
            }

            //wait for map to be refreshed
            while (ServerConnection.Map == null) {
                yield return null;
            }

            var cannon = GetComponentInChildren<Cannon>();
            UnityEventHelpers.SafeCreate(ref cannon.ProjectileShot).AddListener(OnCanonShot);

            if (!ServerConnection.IsLoggedIn) {
                Loading.LoadScene("Start");
            } else {
                Initialize();
            }
        }

        public static Game EditorFindInstance() {
            return null;
        }

        /// <summary>
        /// Mirrors whether the scene's TouchListener is disabled; with no TouchListener it reports
        /// disabled, and setting it does nothing.
        /// </summary>
        public bool InputDisabled {
            get {
                var touchListener = FindObjectOfType<TouchListener>();
                if (touchListener != null) {
                    return touchListener.enabled == false;
                } else {
                    return true;
                }
            }
            set {
                var touchListener = FindObjectOfType<TouchListener>();
                if (touchListener != null) {
                    touchListener.enabled = !value;
                }
            }
        }

        /// <summary>
        /// True only when logged in with no non-null team cards; when logged out it is false.
        /// </summary>
        public static bool NotEnoughCardsInTeam {
            get {
                var notEnoughCards = false;
                if (ServerConnection.IsLoggedIn) {
                    notEnoughCards = ServerConnection.PlayerCollection.TeamCards.Count(c => c != null) == 0;
                }
                return notEnoughCards;
            }
        }

        /// <summary>
        /// LateUpdate runs after every Update of the frame, so status checks see that frame's
        /// deaths and destroyed projectiles.
        /// </summary>
        void LateUpdate() {
            UpdateStatus();
        }
    }
}
