/*
 * Runs the step-by-step tutorial from a single persistent object that survives scene loads. It
 * loads progress from the server's player info, then listens to game events while the tutorial is
 * unfinished. Each event handler picks a TutorialSequence from the progress flags, the
 * completed-level count, the card count and the gold. CheckAndTryPlaySequence then hands the child
 * transform named after that sequence to TutorialPlayer. When a sequence ends, OnSequenceFinished
 * sets the flag of the arc it closes and writes the progress to the server. The static properties
 * let other UI read the tutorial state to gate features, and every exit path ends in
 * TutorialErrorSafeExit.
 */
using System.Collections;
using System.Linq;
using WelriTra.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace WelriTra.Tutorial {
    public class TutorialManager : MonoBehaviour {
        /// <summary>
        /// Shared progress flags that every static gate reads. They are null while player info is
        /// awaited, and the gates treat null as "no tutorial running".
        /// </summary>
        public static TutorialProgressData CurrentProgression { get; private set; }
        public static bool IsTutorialActive => CurrentProgression != null && !CurrentProgression.FullyComplete;
        /// <summary>
        /// True when there is no progression, or once the cast-spell arc or the whole tutorial is
        /// done.
        /// </summary>
        public static bool IsMainArcComplete => CurrentProgression == null || CurrentProgression.CastSpellComplete ||
                                                CurrentProgression.FullyComplete;
        /// <summary>
        /// Offers the tutorial only while it is running and the buy-card arc is unfinished, or
        /// while MapOpenShop is the current sequence.
        /// </summary>
        public static bool ShouldEnableTutorialOffer => CurrentProgression != null && !CurrentProgression.FullyComplete && (!CurrentProgression.BuyCardComplete ||
                                                               CurrentSequence == TutorialSequence.MapOpenShop);
        /// <summary>
        /// Card view is blocked during the tutorial until the view-card arc is done, except during
        /// Camp1Lvl2W1Card, which needs it.
        /// </summary>
        public static bool AllowInGameCardView => CurrentProgression == null ||  CurrentProgression.FullyComplete ||
                                                  CurrentProgression.ViewCardComplete || CurrentSequence == TutorialSequence.Camp1Lvl2W1Card;
        /// <summary>
        /// The achievement display also opens during the two sequences that walk the player to and
        /// through the achievement panel.
        /// </summary>
        public static bool AllowAchievementDisplay => CurrentProgression == null || CurrentProgression.FullyComplete || CurrentProgression.AchievementPanelComplete ||
                                                      CurrentSequence == TutorialSequence.MapGoToAchiev || CurrentSequence == TutorialSequence.PlayerAchievPanel;
        public static bool AllowCampaignPanelAutoOpen => CurrentProgression == null || CurrentProgression.FullyComplete || CurrentProgression.QuestPanelComplete;
        /// <summary>
        /// True only while one of the three sequences that hand out rewards is current, and the
        /// tutorial is not fully complete.
        /// </summary>
        public static bool IsRewardForTutorial => CurrentProgression != null && !CurrentProgression.FullyComplete && (CurrentSequence == TutorialSequence.MapFirstQuest ||
                                                  CurrentSequence == TutorialSequence.MapOpenShop || CurrentSequence == TutorialSequence.PlayerAchievPopup);
        /// <summary>
        /// Set by the first Awake. Any later copy destroys its own GameObject.
        /// </summary>
        public static TutorialManager Instance { get; private set; }
        /// <summary>
        /// The last sequence passed to TutorialPlayer. It is not cleared when a sequence ends, so
        /// handlers compare it to learn which step came before the current event.
        /// </summary>
        public static TutorialSequence CurrentSequence { get; private set; }
        /// <summary>
        /// Searches the loaded scene for TutorialSceneReferences on every access, and returns null
        /// when the scene has none.
        /// </summary>
        public TutorialPlayer TutorialPlayer {
            get {
                if (FindObjectOfType<TutorialSceneReferences>() != null)
                    return FindObjectOfType<TutorialSceneReferences>().TutorialPlayer;
                else
                    return null; 
            }
        }
        /// <summary>
        /// Prevents a second PlayerInfoUpdated subscription while a first one is still pending.
        /// </summary>
        bool waitingForPlayerInfo;
        /// <summary>
        /// Cleared once CampFirstSpellSuccess has played, so later spell casts and activations on
        /// this instance no longer start spell sequences.
        /// </summary>
        bool canPlayTutorialCastSpell = true;
        [Header("Scaling hack")]
        [SerializeField] Vector2 _referenceResolution;

        /// <summary>
        /// Coroutine that decides whether the tutorial takes over the start scene. It does so only
        /// for a logged-in player with loaded info, with the tutorial enabled in the game
        /// constants, and with zero completed levels. The callback gets the decision at once,
        /// before any waiting. The coroutine then waits and launches the first campaign's first
        /// level.
        /// </summary>
        public static IEnumerator CalledFromStartScene(System.Action<bool> callback) {
            var takeControl = ServerConnection.PlayerInfo != null &&
                              GameSettings.GameConstants.EnableTutorial &&
                              ServerConnection.IsLoggedIn &&
                              ServerConnection.PlayerInfo.CompletedLevels.Length == 0;

            callback(takeControl);

            if (takeControl) {
                // Yields one frame at a time. The loop ends when Map is loaded, or when
                // CardsNotInTeam is non-empty and TeamCards holds exactly 2 cards.
                while (ServerConnection.Map == null &&
                       (ServerConnection.PlayerCollection.CardsNotInTeam.Count == 0 || ServerConnection.PlayerCollection.TeamCards.Count != 2)) {
                    yield return null;
                }

                // Plays level 0 of star 0 of campaign 0 from the loaded map.
                Game.PlayLevel(ServerConnection.Map.Campaigns[0].Stars[0].Levels.SafeGetItem(0));
            }

            yield return null;
        }

        /// <summary>
        /// Ends the tutorial for good. It is used for errors and also for normal completion. It
        /// clears the player UI, re-enables the eight buttons OnMapPageOpened can grey out, stops
        /// listening to events, sets FullyComplete and sends the progress to the server.
        /// fromOldPlayer skips the UI reset. CurrentProgression must be non-null here.
        /// </summary>
        public void TutorialErrorSafeExit(string errorMessage = "", bool fromOldPlayer = false) {
            Debug.LogWarning(errorMessage + " Safely exiting tutorial.");
            // Only the TutorialPlayer clear and the button reset depend on the scene references.
            // The rest runs even when no TutorialPlayer exists.
            if (TutorialPlayer != null && !fromOldPlayer) {
                TutorialPlayer.Clear(true);
                UnGreyOutButton(ButtonName.MapPage);
                UnGreyOutButton(ButtonName.TeamPage);
                UnGreyOutButton(ButtonName.ShopPage);
                UnGreyOutButton(ButtonName.PlayerPage);
                UnGreyOutButton(ButtonName.CrystaliseButton);
                UnGreyOutButton(ButtonName.TopGold);
                UnGreyOutButton(ButtonName.TopCrystals);
                UnGreyOutButton(ButtonName.TopGems);
            }
            if (Game.Instance != null)
                Game.Instance.UnpauseGame();
            UnSuscribeToEvents();
            UnSuscribeToEvents();
            // After this, IsTutorialActive is false and every static gate opens.
            CurrentProgression.FullyComplete = true;
            ServerConnection.UpdateTutorialProgression(CurrentProgression);
        }

        /// <summary>
        /// Completes an arc only when the current sequence is the last step of one. Other sequences
        /// change nothing.
        /// </summary>
        public void OnSequenceFinished() {
            CheckAndUpdateArc(CurrentSequence);
        }

        /// <summary>
        /// Resets progress to null so the gates open, detaches the tutorial handlers and waits for
        /// PlayerInfoUpdated. Repeated calls while waiting return early.
        /// </summary>
        public void ClearCurrentProgressionAndWaitForPlayerInfo() {
            if (waitingForPlayerInfo) {
                return;
            }
            waitingForPlayerInfo = true;
            CurrentProgression = null;
            ServerConnection.PlayerInfoUpdated += OnPlayerInfoReceived;
            UnSuscribeToEvents();
        }

        /// <summary>
        /// Rebuilds progress synchronously from the PlayerInfo already loaded, which must be
        /// non-null. Unsubscribing first stops SuscribeToEvents from adding every handler twice.
        /// </summary>
        public void RestartTutorialManagerForCurrentPlayerInfo() {
            CurrentProgression = null;
            UnSuscribeToEvents();
            OnPlayerInfoReceived();
        }

        /// <summary>
        /// The order matters. The singleton check and persistence come first, then scaling for the
        /// scene that is already open, then the scene hook, and last the progress load.
        /// </summary>
        void Awake() {
            if (Instance == null)
                Instance = this;
            else {
                Destroy(gameObject);
                return;
            }

            DontDestroyOnLoad(gameObject);
            // sceneLoaded does not fire for the scene that is already loaded, so the scale is
            // applied once here.
            ScalingHack(Loading.CurrentScene);
            SceneManager.sceneLoaded += OnSceneLoaded;

            if (ServerConnection.PlayerInfo == null) {
                ClearCurrentProgressionAndWaitForPlayerInfo();
            } else {
                OnPlayerInfoReceived();
            }
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
            ScalingHack(scene.name);
        }

        /// <summary>
        /// In Main, the object shrinks when the screen is taller than the reference. For example,
        /// with a reference of (1080, 1920) the wanted ratio is 1.778. A 1080x2400 screen gives
        /// 2.222, so the zoom is 1.778 / 2.222 = 0.8. Scenes other than Main and Play keep the
        /// current scale.
        /// </summary>
        void ScalingHack(string forScene) {
            if (forScene == "Main") {
                var actualAspectRatio = (float) Screen.height / Screen.width;
                var wantedAspectRatio = _referenceResolution.y / _referenceResolution.x;
                // Clamping at 1 means wider screens never enlarge the object. A 1536x2048 screen
                // gives 1.333 / 1.333 ≈ 1.333, which is clamped to 1.
                var wantedZoom = Mathf.Min(1, wantedAspectRatio / actualAspectRatio);
                transform.localScale = Vector3.one * wantedZoom;
            }

            if (forScene == "Play") {
                // Vector2.one converts implicitly to a Vector3 with z of 0, so the local scale
                // becomes (1, 1, 0).
                transform.localScale = Vector2.one;
            }
        }

        /// <summary>
        /// Chooses between three sources of progress. A player with no completed levels and
        /// unfinished stored progress gets fresh flags, with only Initilized set, which are written
        /// back. A player whose stored progress is missing or uninitialised gets flags derived from
        /// the completed-level count. Any other player keeps the stored progress as it is.
        /// </summary>
        private void OnPlayerInfoReceived() {
            waitingForPlayerInfo = false;
            // Removing a handler that was never added does nothing, so Awake and Restart can call
            // this method directly.
            ServerConnection.PlayerInfoUpdated -= OnPlayerInfoReceived;

            if (ServerConnection.PlayerInfo.CompletedLevels.Count() == 0 && ServerConnection.PlayerInfo.TutorialProgression != null && !ServerConnection.PlayerInfo.TutorialProgression.FullyComplete) {
                CurrentProgression = new TutorialProgressData();
                CurrentProgression.Initilized = true;
                ServerConnection.UpdateTutorialProgression(CurrentProgression);
            } else if (ServerConnection.PlayerInfo.TutorialProgression == null || !ServerConnection.PlayerInfo.TutorialProgression.Initilized) {
                InitializedForOldPlayer();
                ServerConnection.UpdateTutorialProgression(CurrentProgression);
            } else {
                CurrentProgression = ServerConnection.PlayerInfo.TutorialProgression;
            }

            // InitializedForOldPlayer may already have set FullyComplete through
            // TutorialErrorSafeExit. In that case no handlers are attached.
            if (CurrentProgression != null && !CurrentProgression.FullyComplete) {
                SuscribeToEvents();
            }
        }

        /// <summary>
        /// Marks arcs done cumulatively by the number of completed levels. With 3 levels, for
        /// example, Intro, ViewCard, ReceiveQuest, BuyCard and CastSpell are set, but QuestPanel is
        /// not. With 0 levels every flag stays false and the tutorial starts from the beginning.
        /// </summary>
        void InitializedForOldPlayer() {
            CurrentProgression = new TutorialProgressData();
            CurrentProgression.Initilized = true;

            if (ServerConnection.PlayerInfo.CompletedLevels.Count() >= 1) {
                CurrentProgression.IntroComplete = true;
            }
            if (ServerConnection.PlayerInfo.CompletedLevels.Count() >= 2) {
                CurrentProgression.ViewCardComplete = true;
            }
            if (ServerConnection.PlayerInfo.CompletedLevels.Count() >= 3) {
                CurrentProgression.ReceiveQuestComplete = true;
                CurrentProgression.BuyCardComplete = true;
                CurrentProgression.CastSpellComplete = true;
            }
            if (ServerConnection.PlayerInfo.CompletedLevels.Count() >= 4) {
                CurrentProgression.QuestPanelComplete = true;
            }
            // With five or more completed levels the tutorial is finished outright. The caller
            // then writes the progress to the server a second time.
            if (ServerConnection.PlayerInfo.CompletedLevels.Count() > 4) {
                TutorialErrorSafeExit("old player", fromOldPlayer: true);
            }
        }

        /// <summary>
        /// Each += adds another handler, so every path that calls this must unsubscribe first.
        /// Clear and Restart do so, and the path from Awake is the first subscription.
        /// </summary>
        private void SuscribeToEvents() {
            Debug.LogWarning("Suscribing to tuorial events.");
            GameEvents.MapPageOpened						+= OnMapPageOpened;
            GameEvents.ShopCardPageOpened					+= OnShopPageOpened;
            GameEvents.PlayerPageOpened						+= OnPlayerPageOpened;
            GameEvents.TeamPageOpened						+= OnTeamPageOpened;
            GameEvents.EvolutionPageOpened                  += OnEvolutionPageOpened;

            GameEvents.LevelStarted							+= OnLevelStarted;
            GameEvents.NewWave								+= OnNewWave;
            GameEvents.LevelWon								+= OnLevelWon;
            GameEvents.SpellCast							+= OnSpellCast;
            GameEvents.SpellActivated                       += OnSpellActivated;

            GameEvents.CampaignPopupOpened					+= OnCampaignPopupOpened;
            GameEvents.QuestPopupOpened						+= OnQuestPopupOpened;
            GameEvents.AchievPopupOpened					+= OnAchievementPopupOpened;
            GameEvents.RewardPopupClosed					+= OnRewardPopupClosed;
            GameEvents.SummonPopupClosed					+= OnSummonPopupClosed;

            GameEvents.CardSelectedForCrystalise			+= OnCardSelectedForCrystalise;
            GameEvents.CardSelected							+= OnCardSelected;
            GameEvents.CardSwapped							+= OnCardSwapped;
            GameEvents.CardLeveledUp						+= OnCardLeveledUp;

            GameEvents.RoadblockPopupClosed					+= OnRoadBlockPopupClosed;
        }

        /// <summary>
        /// Mirrors SuscribeToEvents handler for handler, so nothing keeps reacting after the
        /// tutorial ends or resets.
        /// </summary>
        private void UnSuscribeToEvents() {
            Debug.LogWarning("Unsuscribing to tuorial events.");
            GameEvents.MapPageOpened						-= OnMapPageOpened;
            GameEvents.ShopCardPageOpened					-= OnShopPageOpened;
            GameEvents.PlayerPageOpened						-= OnPlayerPageOpened;
            GameEvents.TeamPageOpened						-= OnTeamPageOpened;
            GameEvents.EvolutionPageOpened                  -= OnEvolutionPageOpened;

            GameEvents.NewWave								-= OnNewWave;
            GameEvents.LevelStarted							-= OnLevelStarted;
            GameEvents.LevelWon								-= OnLevelWon;
            GameEvents.SpellCast							-= OnSpellCast;
            GameEvents.SpellActivated                       -= OnSpellActivated;

            GameEvents.CampaignPopupOpened					-= OnCampaignPopupOpened;
            GameEvents.QuestPopupOpened						-= OnQuestPopupOpened;
            GameEvents.AchievPopupOpened					-= OnAchievementPopupOpened;
            GameEvents.RewardPopupClosed					-= OnRewardPopupClosed;
            GameEvents.SummonPopupClosed					-= OnSummonPopupClosed;

            GameEvents.CardSelectedForCrystalise			-= OnCardSelectedForCrystalise;
            GameEvents.CardSelected							-= OnCardSelected;
            GameEvents.CardSwapped							-= OnCardSwapped;
            GameEvents.CardLeveledUp						-= OnCardLeveledUp;

            GameEvents.RoadblockPopupClosed					-= OnRoadBlockPopupClosed;
        }

        /// <summary>
        /// Maps a sequence to the flag of the arc it belongs to. Several sequences share one arc
        /// flag. Sequences not listed, such as MapToBattleDefault, always count as not complete and
        /// can replay. CurrentProgression must be non-null.
        /// </summary>
        private bool IsParentArcComplete(TutorialSequence sequence) {
            switch (sequence) {
                case TutorialSequence.Camp1Lvl1W1Intro:
                case TutorialSequence.Camp1Lvl1W2Both:
                case TutorialSequence.Camp1Lvl1W3Timer:
                    return CurrentProgression.IntroComplete;
                case TutorialSequence.MapGoToCamp1Lvl2:
                case TutorialSequence.Camp1Lvl2W1Card:
                    return CurrentProgression.ViewCardComplete;
                case TutorialSequence.MapFirstQuest:
                    return CurrentProgression.ReceiveQuestComplete;
                case TutorialSequence.MapOpenShop:
                case TutorialSequence.ShopBuyCard:
                case TutorialSequence.ShopOpenMap:
                    return CurrentProgression.BuyCardComplete;
                case TutorialSequence.MapGoToCamp1Lvl3:
                case TutorialSequence.CampFirstSpellUse:
                case TutorialSequence.CampFirstSpellSuccess:
                case TutorialSequence.Camp1Lvl3W3FindUs:
                    return CurrentProgression.CastSpellComplete;
                case TutorialSequence.MapSecondQuest:
                    return CurrentProgression.ClaimQuestComplete;
                case TutorialSequence.MapGoToQuestPanel:
                case TutorialSequence.PlayerQuestPanel:
                    return CurrentProgression.QuestPanelComplete;
                case TutorialSequence.MapFirstAchiev:
                    return CurrentProgression.ClaimAchievementComplete;
                case TutorialSequence.MapGoToAchiev:
                case TutorialSequence.PlayerAchievPanel:
                case TutorialSequence.PlayerAchievPopup:
                    return CurrentProgression.AchievementPanelComplete;
                case TutorialSequence.ShopOpenTeam:
                case TutorialSequence.TeamExplain:
                case TutorialSequence.TeamCardSelection:
                case TutorialSequence.TeamCardSwap:
                case TutorialSequence.EvolutionExplain:
                    return CurrentProgression.TeamEvolutionComplete;
                case TutorialSequence.Camp2Lvl1W1Size:
                    return CurrentProgression.Camp2Lvl1Complete;
                case TutorialSequence.Camp2Lvl2W1Attacks:
                    return CurrentProgression.Camp2Lvl2Complete;
                case TutorialSequence.Camp2Lvl3W1Spells:
                    return CurrentProgression.Camp2Lvl3Complete;
                case TutorialSequence.Camp3Lvl2W1Strat:
                    return CurrentProgression.Camp3Lvl2Complete;
                case TutorialSequence.StartCrystaliseCards:
                case TutorialSequence.CrystaliseCards:
                    return CurrentProgression.CrystaliseComplete;
                case TutorialSequence.MapElementRules:
                    return CurrentProgression.ElementalComplete;
                case TutorialSequence.TeamFullLvlCard:
                    return CurrentProgression.FusionComplete;
                case TutorialSequence.MapBuyMoreCards:
                    return CurrentProgression.BuyCardReminder;
                case TutorialSequence.MapMultipleStars:
                    return CurrentProgression.MultipleStarComplete;
                case TutorialSequence.TeamRareCard:
                    return CurrentProgression.RarityComplete;
                case TutorialSequence.MapFirstBoss:
                    return CurrentProgression.RoadblocksComplete;
                case TutorialSequence.CampFirstSpike:
                    return CurrentProgression.SpikesComplete;
                case TutorialSequence.CampFirstHole:
                    return CurrentProgression.HoleComplete;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Only the final sequence of each arc sets a flag. For example, finishing Camp1Lvl1W2Both
        /// hits the default case and sends nothing, while finishing Camp1Lvl1W3Timer sets
        /// IntroComplete and writes the progress.
        /// </summary>
        private void CheckAndUpdateArc(TutorialSequence sequence) {
            bool writeProgression = true;
            bool fullyComplete = false;
            switch(sequence) {
                case TutorialSequence.Camp1Lvl1W3Timer:
                    CurrentProgression.IntroComplete = true;
                    break;
                case TutorialSequence.Camp1Lvl2W1Card:
                    CurrentProgression.ViewCardComplete = true;
                    break;
                case TutorialSequence.MapFirstQuest:
                    CurrentProgression.ReceiveQuestComplete = true;
                    break;
                case TutorialSequence.ShopOpenMap:
                    CurrentProgression.BuyCardComplete = true;
                    break;
                case TutorialSequence.Camp1Lvl3W3FindUs:
                    CurrentProgression.CastSpellComplete = true;
                    break;
                case TutorialSequence.MapSecondQuest:
                    CurrentProgression.ClaimQuestComplete = true;
                    break;
                case TutorialSequence.PlayerQuestPanel:
                    CurrentProgression.QuestPanelComplete = true;
                    break;
                case TutorialSequence.MapFirstAchiev:
                    CurrentProgression.ClaimAchievementComplete = true;
                    break;
                case TutorialSequence.PlayerAchievPopup:
                    CurrentProgression.AchievementPanelComplete = true;
                    break;
                case TutorialSequence.EvolutionExplain:
                    CurrentProgression.TeamEvolutionComplete = true;
                    break;
                case TutorialSequence.Camp2Lvl1W1Size:
                    CurrentProgression.Camp2Lvl1Complete = true;
                    break;
                case TutorialSequence.Camp2Lvl2W1Attacks:
                    CurrentProgression.Camp2Lvl2Complete = true;
                    break;
                case TutorialSequence.Camp2Lvl3W1Spells:
                    CurrentProgression.Camp2Lvl3Complete = true;
                    break;
                case TutorialSequence.Camp3Lvl2W1Strat:
                    CurrentProgression.Camp3Lvl2Complete = true;
                    break;
                case TutorialSequence.CrystaliseCards:
                    CurrentProgression.CrystaliseComplete = true;
                    break;
                case TutorialSequence.MapElementRules:
                    CurrentProgression.ElementalComplete = true;
                    break;
                case TutorialSequence.TeamFullLvlCard:
                    CurrentProgression.FusionComplete = true;
                    break;
                case TutorialSequence.MapBuyMoreCards:
                    CurrentProgression.BuyCardReminder = true;
                    break;
                case TutorialSequence.MapMultipleStars:
                    CurrentProgression.MultipleStarComplete = true;
                    break;
                case TutorialSequence.TeamRareCard:
                    CurrentProgression.RarityComplete = true;
                    break;
                case TutorialSequence.MapFirstBoss:
                    CurrentProgression.RoadblocksComplete = true;
                    break;
                // Full completion is checked only after CampFirstSpike and CampFirstHole. The
                // tutorial therefore ends when one of these finishes while all other required
                // flags are already set.
                case TutorialSequence.CampFirstSpike:
                    CurrentProgression.SpikesComplete = true;
                    fullyComplete = IsEverythingComplete();
                    break;
                case TutorialSequence.CampFirstHole:
                    CurrentProgression.HoleComplete = true;
                    fullyComplete = IsEverythingComplete();
                    break;
                default:
                    writeProgression = false;
                    break;
            }

            // The exit path sends the progress itself, which is why the separate write sits in the
            // else branch.
            if (fullyComplete) {
                TutorialErrorSafeExit("Tutorial fully complete.", false);
            } else if (writeProgression) {
                ServerConnection.UpdateTutorialProgression(CurrentProgression);
            }
        }

        /// <summary>
        /// Requires all 21 listed flags. ClaimQuestComplete and ClaimAchievementComplete are not
        /// part of the check.
        /// </summary>
        private bool IsEverythingComplete() {
            return CurrentProgression.AchievementPanelComplete && CurrentProgression.BuyCardComplete &&
                   CurrentProgression.Camp2Lvl1Complete && CurrentProgression.Camp2Lvl2Complete &&
                   CurrentProgression.Camp2Lvl3Complete && CurrentProgression.Camp3Lvl2Complete &&
                   CurrentProgression.CastSpellComplete && CurrentProgression.CrystaliseComplete &&
                   CurrentProgression.IntroComplete && CurrentProgression.QuestPanelComplete &&
                   CurrentProgression.ReceiveQuestComplete && CurrentProgression.TeamEvolutionComplete &&
                   CurrentProgression.ViewCardComplete && CurrentProgression.ElementalComplete &&
                   CurrentProgression.FusionComplete && CurrentProgression.RarityComplete &&
                   CurrentProgression.MultipleStarComplete && CurrentProgression.RoadblocksComplete &&
                   CurrentProgression.BuyCardReminder && CurrentProgression.HoleComplete && CurrentProgression.SpikesComplete;
        }

        /// <summary>
        /// Looks up a child of this object whose name equals the enum member's name. A missing or
        /// inactive child ends the whole tutorial, so disabling a child turns the tutorial off when
        /// that step is reached. CurrentSequence changes only when a sequence actually plays.
        /// </summary>
        private void CheckAndTryPlaySequence(TutorialSequence tutoSequence) {
            Transform t = transform.Find(tutoSequence.ToString());
            if (t == null) {
                TutorialErrorSafeExit("Tutorial sequence " + tutoSequence.ToString() + " not found!");
                return;
            }
            if (!t.gameObject.activeSelf) {
                TutorialErrorSafeExit("Tutorial sequence " + tutoSequence.ToString() + " disabled.");
                return;
            }
            CurrentSequence = tutoSequence;
            TutorialPlayer.PlaySequence(t);
        }

        /// <summary>
        /// Counts only cards that are not blockchain-owned. The team size is all such cards minus
        /// those outside the team. For example, 3 cards with 1 outside the team gives 2, so the
        /// spare card goes to slot 1. With 4 cards and 1 outside, the size is 3 and the card goes
        /// to slot 4. Other sizes leave the team unchanged, but the deck is still written.
        /// </summary>
        private void PutTutorialCardInTeam() {
            var freeCards = ServerConnection.PlayerCollection.CardsNotInTeam.Where(card => !card.IsBlockchainOwned).ToArray();
            if (freeCards.Length == 0) {
                Debug.LogWarning("No cards to put in player deck, not necessarilly a problem.");
                return;
            }
            var teamSize = ServerConnection.PlayerCollection.Cards.Where(card => !card.IsBlockchainOwned).Count() - freeCards.Length;
            if (teamSize == 2) {
                ServerConnection.PlayerCollection.SetCardInTeam(freeCards[0], 1);
            } else if (teamSize == 3) {
                ServerConnection.PlayerCollection.SetCardInTeam(freeCards[0], 4);
            }
            ServerConnection.WritePlayerDeck(ServerConnection.PlayerCollection.TeamCards.ToArray());
        }

        /// <summary>
        /// First re-applies the greyed state of the map buttons from the arc flags, then starts at
        /// most one sequence. The first matching branch wins, so the order of the branches sets the
        /// priority between tutorial steps.
        /// </summary>
        private void OnMapPageOpened() {
            var nbOfCardsInCollection = ServerConnection.PlayerCollection.Cards.Where(card => card != null && !card.IsBlockchainOwned).Count();
            var completedLevels = ServerConnection.PlayerInfo.CompletedLevels.Count();
            if (!CurrentProgression.FullyComplete) {
                if (CurrentProgression.BuyCardComplete) {
                    UnGreyOutButton(ButtonName.ShopPage);
                } else {
                    GreyOutButton(ButtonName.ShopPage);
                }
                if (CurrentProgression.TeamEvolutionComplete) {
                    UnGreyOutButton(ButtonName.TeamPage);
                } else {
                    GreyOutButton(ButtonName.TeamPage);
                }
                if (CurrentProgression.CrystaliseComplete) {
                    UnGreyOutButton(ButtonName.CrystaliseButton);
                } else {
                    GreyOutButton(ButtonName.CrystaliseButton);
                }
                if (CurrentProgression.QuestPanelComplete) {
                    UnGreyOutButton(ButtonName.PlayerPage);
                } else {
                    GreyOutButton(ButtonName.PlayerPage);
                }
                // TopGold and TopGems unlock with the quest-panel arc, and TopCrystals with the
                // crystallise arc.
                if (CurrentProgression.QuestPanelComplete) {
                    UnGreyOutButton(ButtonName.TopGold);
                } else {
                    GreyOutButton(ButtonName.TopGold);
                }
                if (CurrentProgression.CrystaliseComplete) {
                    UnGreyOutButton(ButtonName.TopCrystals);
                } else {
                    GreyOutButton(ButtonName.TopCrystals);
                }
                if (CurrentProgression.QuestPanelComplete) {
                    UnGreyOutButton(ButtonName.TopGems);
                } else {
                    GreyOutButton(ButtonName.TopGems);
                }
            }

            // After the first level, the map points to level 2 until the view-card arc is done.
            if (!IsParentArcComplete(TutorialSequence.MapGoToCamp1Lvl2) && completedLevels == 1) {
                CheckAndTryPlaySequence(TutorialSequence.MapGoToCamp1Lvl2);
            } else if (!IsParentArcComplete(TutorialSequence.MapOpenShop) && completedLevels == 2 && ServerConnection.PlayerInfo.PendingClaimables == 0) {
                // More than 2 cards at two completed levels is read as a card already bought. The
                // buy-card arc is marked complete and the handler runs again. On that second pass
                // this branch is skipped, because the flag is now set, and the MapGoToCamp1Lvl3
                // branch can match.
                if (nbOfCardsInCollection > 2) {
                    Debug.LogWarning("Player probably quit in the middle of buying the card, trying ot recover tutorial.");
                    CheckAndUpdateArc(TutorialSequence.ShopOpenMap);
                    OnMapPageOpened();
                    return;
                }
                UnGreyOutButton(ButtonName.ShopPage);
                CheckAndTryPlaySequence(TutorialSequence.MapOpenShop);
            } else if (!IsParentArcComplete(TutorialSequence.MapGoToCamp1Lvl3) && completedLevels == 2 && nbOfCardsInCollection > 2) {
                PutTutorialCardInTeam();
                CheckAndTryPlaySequence(TutorialSequence.MapGoToCamp1Lvl3);
            } else if (!IsParentArcComplete(TutorialSequence.ShopOpenTeam) && nbOfCardsInCollection > 4) {
                UnGreyOutButton(ButtonName.TeamPage);
                CheckAndTryPlaySequence(TutorialSequence.ShopOpenTeam);
            } else if (!IsParentArcComplete(TutorialSequence.MapBuyMoreCards) && ServerConnection.PlayerInfo.Gold > 200 && nbOfCardsInCollection == 3) {
                CheckAndTryPlaySequence(TutorialSequence.MapBuyMoreCards);
            } else if (completedLevels == 0 && !CurrentProgression.FullyComplete) {
                CheckAndTryPlaySequence(TutorialSequence.MapToBattleDefault);
            } else if (!IsParentArcComplete(TutorialSequence.MapGoToQuestPanel) && IsParentArcComplete(TutorialSequence.MapSecondQuest)) {
                UnGreyOutButton(ButtonName.PlayerPage);
                CheckAndTryPlaySequence(TutorialSequence.MapGoToQuestPanel);
            } else if (!IsParentArcComplete(TutorialSequence.MapGoToAchiev) && IsParentArcComplete(TutorialSequence.MapFirstAchiev)) {
                UnGreyOutButton(ButtonName.PlayerPage);
                CheckAndTryPlaySequence(TutorialSequence.MapGoToAchiev);
            }
        }

        /// <summary>
        /// The buy-card step needs at least 100 gold. With less, the tutorial ends instead of
        /// stalling.
        /// </summary>
        private void OnShopPageOpened() {
            if (!IsParentArcComplete(TutorialSequence.ShopBuyCard)) {
                if (ServerConnection.PlayerInfo.Gold < 100) {
                    TutorialErrorSafeExit("Not enough gold to play buycard sequence.");
                    return;
                }
                CheckAndTryPlaySequence(TutorialSequence.ShopBuyCard);
            }
        }

        /// <summary>
        /// A player-page sequence plays only when the matching map step was the last one played.
        /// </summary>
        private void OnPlayerPageOpened() {
            if (!IsParentArcComplete(TutorialSequence.PlayerQuestPanel) && CurrentSequence == TutorialSequence.MapGoToQuestPanel) {
                CheckAndTryPlaySequence(TutorialSequence.PlayerQuestPanel);
            } else if (!IsParentArcComplete(TutorialSequence.PlayerAchievPanel) && CurrentSequence == TutorialSequence.MapGoToAchiev) {
                CheckAndTryPlaySequence(TutorialSequence.PlayerAchievPanel);
            }

        }

        /// <summary>
        /// The first team visit needs at least 5 non-blockchain cards, otherwise the tutorial ends.
        /// Later visits offer crystallising above 7 cards, and the rare-card step above 5 cards
        /// when more than one card has a rarity value above 0.
        /// </summary>
        private void OnTeamPageOpened() {
            var nbOfCardsInCollection = ServerConnection.PlayerCollection.Cards.Where(card => card != null && !card.IsBlockchainOwned).Count();
            if (!IsParentArcComplete(TutorialSequence.TeamExplain)) {
                if (nbOfCardsInCollection < 5) {
                    TutorialErrorSafeExit("Not enough card in team to swap.");
                    return;
                }
                CheckAndTryPlaySequence(TutorialSequence.TeamExplain);
            } else if (!IsParentArcComplete(TutorialSequence.StartCrystaliseCards) && nbOfCardsInCollection > 7) {
                UnGreyOutButton(ButtonName.CrystaliseButton);
                CheckAndTryPlaySequence(TutorialSequence.StartCrystaliseCards);
            } else if (!IsParentArcComplete(TutorialSequence.TeamRareCard) && nbOfCardsInCollection > 5) {
                var nbOfRareCardsInPlayerCollection = ServerConnection.PlayerCollection.Cards.Where(card => card != null && !card.IsBlockchainOwned && (int)card.CardLevel.Rarity > 0).Count();
                if (nbOfRareCardsInPlayerCollection > 1) {
                    CheckAndTryPlaySequence(TutorialSequence.TeamRareCard);
                }
            }
        }

        private void OnEvolutionPageOpened() {
            if (!IsParentArcComplete(TutorialSequence.EvolutionExplain)) {
                CheckAndTryPlaySequence(TutorialSequence.EvolutionExplain);
            }
        }

        /// <summary>
        /// Matches the started level against fixed map positions, with zero-based indices. Campaign
        /// 1, star 0, levels 0, 1 and 2 play Camp2Lvl1W1Size, Camp2Lvl2W1Attacks and
        /// Camp2Lvl3W1Spells. Campaign 2, star 0, level 1 plays Camp3Lvl2W1Strat.
        /// </summary>
        private void OnLevelStarted(int levelId) {
            if (levelId == ServerConnection.Map.Campaigns.GetItemOrNull(1).Stars.GetItemOrNull(0).Levels.GetItemOrNull(0).Id &&
                !IsParentArcComplete(TutorialSequence.Camp2Lvl1W1Size)) {
                CheckAndTryPlaySequence(TutorialSequence.Camp2Lvl1W1Size);
            } else if (levelId == ServerConnection.Map.Campaigns.GetItemOrNull(1).Stars.GetItemOrNull(0).Levels.GetItemOrNull(1).Id &&
                       !IsParentArcComplete(TutorialSequence.Camp2Lvl2W1Attacks)) {
                CheckAndTryPlaySequence(TutorialSequence.Camp2Lvl2W1Attacks);
            } else if (levelId == ServerConnection.Map.Campaigns.GetItemOrNull(1).Stars.GetItemOrNull(0).Levels.GetItemOrNull(2).Id
                       && !IsParentArcComplete(TutorialSequence.Camp2Lvl3W1Spells)) {
                CheckAndTryPlaySequence(TutorialSequence.Camp2Lvl3W1Spells);
            } else if (levelId == ServerConnection.Map.Campaigns.GetItemOrNull(2).Stars.GetItemOrNull(0).Levels.GetItemOrNull(1).Id
                       && !IsParentArcComplete(TutorialSequence.Camp3Lvl2W1Strat)) {
                CheckAndTryPlaySequence(TutorialSequence.Camp3Lvl2W1Strat);
            }
            // These checks run independently of the level chain above. The level must have at
            // least one wave, and only the first wave's widgets are inspected. Spikes match any
            // prefab name containing "Damage", while holes need the exact name "Hole".
            if (Game.Instance.Level.Waves.FirstOrDefault().Widgets.Count(w => w.PrefabName.Contains("Damage")) > 0 
                && !IsParentArcComplete(TutorialSequence.CampFirstSpike)) {
                CheckAndTryPlaySequence(TutorialSequence.CampFirstSpike);
            }
            if (Game.Instance.Level.Waves.FirstOrDefault().Widgets.Count(w => w.PrefabName == "Hole") > 0 
                && !IsParentArcComplete(TutorialSequence.CampFirstHole)) {
                CheckAndTryPlaySequence(TutorialSequence.CampFirstHole);
            }
        }

        /// <summary>
        /// Wave numbers are zero-based. Combined with the completed-level count, they identify the
        /// level. For example, wave 2 with 0 completed levels plays Camp1Lvl1W3Timer, and wave 2
        /// with 2 completed levels plays Camp1Lvl3W3FindUs.
        /// </summary>
        private void OnNewWave(int waveNb) {
            var completedLevels = ServerConnection.PlayerInfo.CompletedLevels.Count();
            switch (waveNb) {
                case 0:
                    if (!IsParentArcComplete(TutorialSequence.Camp1Lvl1W1Intro) && completedLevels == 0) {
                        CheckAndTryPlaySequence(TutorialSequence.Camp1Lvl1W1Intro);
                    } else if (!IsParentArcComplete(TutorialSequence.Camp1Lvl2W1Card) && completedLevels == 1) {
                        CheckAndTryPlaySequence(TutorialSequence.Camp1Lvl2W1Card);
                    }
                    break;
                case 1:
                    if (!IsParentArcComplete(TutorialSequence.Camp1Lvl1W2Both) && completedLevels == 0) {
                        CheckAndTryPlaySequence(TutorialSequence.Camp1Lvl1W2Both);
                    }
                    break;
                case 2:
                    if (!IsParentArcComplete(TutorialSequence.Camp1Lvl1W3Timer) && completedLevels == 0) {
                        CheckAndTryPlaySequence(TutorialSequence.Camp1Lvl1W3Timer);
                    } else if (!IsParentArcComplete(TutorialSequence.Camp1Lvl3W3FindUs) && completedLevels == 2) {
                        CheckAndTryPlaySequence(TutorialSequence.Camp1Lvl3W3FindUs);
                    }
                    break;
            }
        }

        private void OnLevelWon() {
            
        }

        /// <summary>
        /// The first-spell step belongs to the third level, so it needs exactly 2 completed levels.
        /// Any other count ends the tutorial.
        /// </summary>
        private void OnSpellCast() {
            if (!IsParentArcComplete(TutorialSequence.CampFirstSpellUse) && canPlayTutorialCastSpell) {
                if (ServerConnection.PlayerInfo.CompletedLevels.Count() != 2) {
                    TutorialErrorSafeExit("Trying to play cast spell sequence at the wrong level");
                    return;
                }
                CheckAndTryPlaySequence(TutorialSequence.CampFirstSpellUse);
            }
        }

        /// <summary>
        /// Clearing canPlayTutorialCastSpell stops later activations from replaying this step. The
        /// arc flag is set only when Camp1Lvl3W3FindUs finishes.
        /// </summary>
        private void OnSpellActivated() {
            if (!IsParentArcComplete(TutorialSequence.CampFirstSpellSuccess) && canPlayTutorialCastSpell) {
                if (ServerConnection.PlayerInfo.CompletedLevels.Count() != 2) {
                    TutorialErrorSafeExit("Trying to play spell activated sequence at the wrong level");
                    return;
                }
                CheckAndTryPlaySequence(TutorialSequence.CampFirstSpellSuccess);
                canPlayTutorialCastSpell = false;
            }
        }

        /// <summary>
        /// Re-checks the tutorial card's team placement every time a campaign popup opens. Element
        /// rules take priority over the multiple-stars step, which needs a level in a star with an
        /// index above 0.
        /// </summary>
        private void OnCampaignPopupOpened(CampaignPanel campainPanel) {
            PutTutorialCardInTeam();
            if (!IsParentArcComplete(TutorialSequence.MapElementRules) && campainPanel.HasRule) {
                CheckAndTryPlaySequence(TutorialSequence.MapElementRules);
            } else if (!IsParentArcComplete(TutorialSequence.MapMultipleStars) && MapUtility.GetStarIndex(MapUtility.GetStar(campainPanel.Level)) > 0) {
                CheckAndTryPlaySequence(TutorialSequence.MapMultipleStars);
            }
        }

        /// <summary>
        /// Outside the achievement-panel walkthrough this plays the first-achievement step. Inside
        /// it, the popup step plays instead.
        /// </summary>
        private void OnAchievementPopupOpened() {
            if (!IsParentArcComplete(TutorialSequence.MapFirstAchiev) && CurrentSequence != TutorialSequence.PlayerAchievPanel) {
                CheckAndTryPlaySequence(TutorialSequence.MapFirstAchiev);
            } else if (!IsParentArcComplete(TutorialSequence.PlayerAchievPopup) && CurrentSequence == TutorialSequence.PlayerAchievPanel) {
                CheckAndTryPlaySequence(TutorialSequence.PlayerAchievPopup);
            }
        }

        /// <summary>
        /// The first quest step plays at 2 completed levels and the second at 4. Other counts do
        /// nothing.
        /// </summary>
        private void OnQuestPopupOpened() {
            var completedLevels = ServerConnection.PlayerInfo.CompletedLevels.Count();

            if (!IsParentArcComplete(TutorialSequence.MapFirstQuest) && completedLevels == 2) {
                CheckAndTryPlaySequence(TutorialSequence.MapFirstQuest);
            } else if (!IsParentArcComplete(TutorialSequence.MapSecondQuest) && completedLevels == 4) {
                UnGreyOutButton(ButtonName.PlayerPage);
                CheckAndTryPlaySequence(TutorialSequence.MapSecondQuest);
            }
        }

        /// <summary>
        /// After the first quest's reward, 100 gold is required before the player is sent to the
        /// shop. The other branches repeat the quest-panel and achievement follow-ups of
        /// OnMapPageOpened.
        /// </summary>
        private void OnRewardPopupClosed() {
            if (!IsParentArcComplete(TutorialSequence.MapOpenShop) && CurrentSequence == TutorialSequence.MapFirstQuest) {
                if (ServerConnection.PlayerInfo.Gold < 100) {
                    TutorialErrorSafeExit("Not enough gold to buy tuto card.");
                    return;
                }
                UnGreyOutButton(ButtonName.ShopPage);
                CheckAndTryPlaySequence(TutorialSequence.MapOpenShop);
            } else if (!IsParentArcComplete(TutorialSequence.MapGoToQuestPanel) && IsParentArcComplete(TutorialSequence.MapSecondQuest)) {
                UnGreyOutButton(ButtonName.PlayerPage);
                CheckAndTryPlaySequence(TutorialSequence.MapGoToQuestPanel);
            } else if (!IsParentArcComplete(TutorialSequence.MapGoToAchiev) && IsParentArcComplete(TutorialSequence.MapFirstAchiev)) {
                UnGreyOutButton(ButtonName.PlayerPage);
                CheckAndTryPlaySequence(TutorialSequence.MapGoToAchiev);
            }
        }

        /// <summary>
        /// While the buy-card arc is open, a closed summon greys the shop and plays ShopOpenMap,
        /// whose completion closes that arc. Afterwards the same popup can lead to the team,
        /// quest-panel or achievement steps.
        /// </summary>
        private void OnSummonPopupClosed() {
            if (!IsParentArcComplete(TutorialSequence.ShopOpenMap)) {
                GreyOutButton(ButtonName.ShopPage);
                CheckAndTryPlaySequence(TutorialSequence.ShopOpenMap);
            } else {
                if (!IsParentArcComplete(TutorialSequence.ShopOpenTeam) && ServerConnection.PlayerCollection.Cards.Where(card => !card.IsBlockchainOwned).Count() > 4) {
                    UnGreyOutButton(ButtonName.TeamPage);
                    CheckAndTryPlaySequence(TutorialSequence.ShopOpenTeam);
                } else if (!IsParentArcComplete(TutorialSequence.MapGoToQuestPanel) && IsParentArcComplete(TutorialSequence.MapSecondQuest)) {
                    UnGreyOutButton(ButtonName.PlayerPage);
                    CheckAndTryPlaySequence(TutorialSequence.MapGoToQuestPanel);
                } else if (!IsParentArcComplete(TutorialSequence.MapGoToAchiev) && IsParentArcComplete(TutorialSequence.MapFirstAchiev)) {
                    UnGreyOutButton(ButtonName.PlayerPage);
                    CheckAndTryPlaySequence(TutorialSequence.MapGoToAchiev);
                }
            }
        }

        /// <summary>
        /// Fires only once at least one card is selected.
        /// </summary>
        private void OnCardSelectedForCrystalise(int selectedNb) {
            if (!IsParentArcComplete(TutorialSequence.CrystaliseCards) && selectedNb > 0) {
                CheckAndTryPlaySequence(TutorialSequence.CrystaliseCards);
            }
        }

        private void OnCardSelected() {
            if (!IsParentArcComplete(TutorialSequence.TeamCardSelection)) {
                CheckAndTryPlaySequence(TutorialSequence.TeamCardSelection);
            }
        }

        private void OnCardSwapped() {
            if (!IsParentArcComplete(TutorialSequence.TeamCardSwap)) {
                CheckAndTryPlaySequence(TutorialSequence.TeamCardSwap);
            }
        }

        /// <summary>
        /// Plays once any card in the collection has LevelNumber equal to its card's level count.
        /// Blockchain-owned cards count here too.
        /// </summary>
        private void OnCardLeveledUp() {
            if (!IsParentArcComplete(TutorialSequence.TeamFullLvlCard)) {
                if (ServerConnection.PlayerCollection.Cards.Where(card => card.CardLevel.LevelNumber == card.CardLevel.Card.Levels.Count).Count() > 0) {
                    CheckAndTryPlaySequence(TutorialSequence.TeamFullLvlCard);
                }
            }
        }

        private void OnRoadBlockPopupClosed() {
            if (!IsParentArcComplete(TutorialSequence.MapFirstBoss)) {
                CheckAndTryPlaySequence(TutorialSequence.MapFirstBoss);
            }
        }

        /// <summary>
        /// Disables the button. Every button except PlayerPage is also tinted, with the image and
        /// its first child Text set to grey at 0.664 per RGB channel and alpha 1. GetButton
        /// returning null only logs a warning.
        /// </summary>
        private void GreyOutButton(ButtonName name) {
            var button = TutorialSceneReferences.GetButton(name);
            if (button == null) {
                Debug.LogWarning("No button found to ungrey.");
                return;
            }
            button.interactable = false;
            if (name == ButtonName.PlayerPage) {
                return;
            }
            button.image.color = Color.Lerp(Color.black, Color.white, 0.664f);
            var text = button.GetComponentInChildren<UnityEngine.UI.Text>();
            text.color = Color.Lerp(Color.black, Color.white, 0.664f);
        }

        /// <summary>
        /// Reverses GreyOutButton. It uses the lighter grey of 0.863 per channel, and again leaves
        /// PlayerPage's colours untouched.
        /// </summary>
        private void UnGreyOutButton(ButtonName name) {
            var button = TutorialSceneReferences.GetButton(name);
            if (button == null) {
                Debug.LogWarning("No button found to ungrey.");
                return;
            }
            button.interactable = true;
            if (name == ButtonName.PlayerPage) {
                return;
            }
            button.image.color = Color.Lerp(Color.black, Color.white, 0.863f);
            var text = button.GetComponentInChildren<UnityEngine.UI.Text>();
            text.color = Color.Lerp(Color.black, Color.white, 0.863f);
        }
    }
}
