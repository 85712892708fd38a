/*
 * Screen for choosing one of two multiplayer opponents. Show turns on a loading panel and sends
 * two server requests: achievement status and the opponent list. The panel hides only after both
 * answers arrive. While the screen is shown, Update keeps the opponent panels, the scout counter
 * and the countdown to the next scout current. Show subscribes to player-info updates and Hide
 * unsubscribes. Play checks the preconditions, which spends a scout. It then generates a
 * multiplayer level that must use the chosen opponent's deck.
 */
namespace WelriTra
{
    using System;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    public class MultiplayerScreen : MonoBehaviour, IShowEvent, IHideEvent
    {
        [SerializeField] private Text _scoutCounter;
        [SerializeField] private Text _countdownTimer;
        [SerializeField] private ScoreProgress _pvpProgress;

        [SerializeField] private RectTransform _loadingPanel;

        [SerializeField] private Text _gold1Amount;
        [SerializeField] private Text _opponent1Name;
        [SerializeField] private Text _gold2Amount;
        [SerializeField] private Text _opponent2Name;
        /// <summary>
        /// Filled by the opponents callback in Show and null until it reports at least two
        /// opponents. CheckIfNoIssue refuses to start a game while either deck is null.
        /// </summary>
        private Data.PlayerCardLevel[] _opponent1Deck;
        private Data.PlayerCardLevel[] _opponent2Deck;
        /// <summary>
        /// Makes an expired countdown request RefreshPlayerInfo once, not on every frame. It resets
        /// when a positive countdown is shown again.
        /// </summary>
        private bool _outOfDateRefreshDone;
        /// <summary>
        /// Last scout values written into _scoutCounter, so the text is rebuilt only when they
        /// change.
        /// </summary>
        private int _scoutsDisplay;
        private int _maxScoutsDisplay;

        private bool _shouldUpdate;
        /// <summary>
        /// Set by the first of the two server answers. The second answer then hides the loading
        /// panel.
        /// </summary>
        private bool _canHideLoadingPanel;

        /// <summary>
        /// True only when logged in and every team slot is null. When logged out it is false, and
        /// CheckIfNoIssue handles that case.
        /// </summary>
        public bool NotEnoughCardsInTeam
        {
            get
            {
                bool notEnoughCards = false;
                if (ServerConnection.IsLoggedIn)
                {
                    notEnoughCards = ServerConnection.PlayerCollection.TeamCards.Count(c => c != null) == 0;
                }
                return notEnoughCards;
            }
        }

        /// <summary>
        /// Scout 1 picks the first opponent's deck and scout 2 the second. CheckIfNoIssue rejects
        /// any other id before a deck is chosen. The level parameters ask for one mandatory card
        /// per wave from that deck. If generation returns null, no level is played.
        /// </summary>
        public void Play(int scoutId)
        {
            if (NotEnoughCardsInTeam)
            {
                PopupMessageManager.ShowPopupMessage(Localisation.GetFormattedText("popup_needMoreCardsInDeck"));
            }
            else if (CheckIfNoIssue(scoutId))
            {
                var p = LevelGeneratorParameters.CreateDefault();
                p.NumMandatoryCardsPerWave = 1;
                if (scoutId == 1)
                {
                    p.MandatoryCards = _opponent1Deck;
                }
                else
                {
                    p.MandatoryCards = _opponent2Deck;
                }
                var lg = new LevelGenerator(ServerConnection.GameCards);

                Data.Level level = lg.GenerateLevel(Data.Level.IdForMultiplayerLevel, p);
                if (level != null)
                {
                    Game.PlayLevel(level);
                }
            }
        }
        
        /// <summary>
        /// Collects every failing condition for logging instead of stopping at the first, the scout
        /// last and only when the rest pass. Being logged out is only logged and does not block
        /// the game.
        /// </summary>
        private bool CheckIfNoIssue(int scoutId)
        {
            var gameCanGo = true;
            if (scoutId < 1 || scoutId > 2)
            {
                Debug.LogError("Invalid scout ID: " + scoutId);
                gameCanGo = false;
            }
            if (!ServerConnection.IsLoggedIn)
            {
                Debug.LogError("Not logged in");
            }
            if (!ServerConnection.HasGameCards)
            {
                Debug.LogError("No cards received");
                gameCanGo = false;
            }
            if (_opponent1Deck == null || _opponent2Deck == null)
            {
                Debug.LogError("No player's set");
                gameCanGo = false;
            }
            // Runs only when every earlier check passed, so no scout is spent on a game that
            // never starts.
            if (gameCanGo && !ServerConnection.PlayerInfo.TryUseScout())
            {
                Debug.LogError("No available scout");
                gameCanGo = false;
            }
            return gameCanGo;
        }

        private void OnPlayerInfoUpdated()
        {
            // Unity equality treats a destroyed object as null, so a late player-info event on a
            // destroyed screen does nothing.
            if (this != null && gameObject.activeInHierarchy && isActiveAndEnabled && ServerConnection.IsLoggedIn)
            {
                // Both opponents offer the same gold reward, so one value fills both labels.
                _gold2Amount.text = _gold1Amount.text = Localisation.Number(ServerConnection.PlayerInfo.MpVictoryGoldReward);
            }
        }

        void IShowEvent.Show()
        {
            // Stays visible until both RefreshMultiStatus and the opponents callback have called
            // tryHideLoadingPanel.
            _loadingPanel.gameObject.SetActive(true);
            _shouldUpdate = true;
            ServerConnection.GetAchievementsAndQuestsStatuses(RefreshMultiStatus);
            _gold2Amount.text = _gold1Amount.text = ServerConnection.PlayerInfo==null ? "--" : Localisation.Number(ServerConnection.PlayerInfo.MpVictoryGoldReward);
            _opponent2Name.text = _opponent1Name.text = "--";
            // With fewer than two opponents, the names stay "--", the decks keep their earlier
            // values and tryHideLoadingPanel is not called, so the loading panel stays up.
            ServerConnection.GetMultiplayerOpponents((opponents, errMsg) =>
            {
                if(opponents.Length >= 2)
                {
                    string genericAdvName = Localisation.GetFormattedText("gamevoc_adventurer");
                    // The server's "(unregistered)" name is replaced by a localized generic
                    // adventurer name.
                    _opponent1Name.text = (opponents[0].Key == "(unregistered)" ? genericAdvName : opponents[0].Key);
                    _opponent1Deck = opponents[0].Value;
                    _opponent2Name.text = (opponents[1].Key == "(unregistered)" ? genericAdvName : opponents[1].Key);
                    _opponent2Deck = opponents[1].Value;
                    tryHideLoadingPanel();
                }
            });
            // Paired with the removal in Hide so the handler is attached only while the screen is
            // shown.
            ServerConnection.PlayerInfoUpdated += OnPlayerInfoUpdated;
        }

        void IHideEvent.Hide()
        {
            _shouldUpdate = false;
            ServerConnection.PlayerInfoUpdated -= OnPlayerInfoUpdated;
        }

        private void Update()
        {
            if(_shouldUpdate && ServerConnection.IsLoggedIn)
            {
                // Zero until the second deck has arrived, then the current scout count. For
                // example, 1 scout shows only the first opponent panel and 2 or more show both.
                var numOpps = _opponent2Deck==null ? 0 : ServerConnection.PlayerInfo.Scouts;
                _opponent1Name.transform.parent.gameObject.SetActive(numOpps >= 1);
                _opponent2Name.transform.parent.gameObject.SetActive(numOpps >= 2);

                // The plural suffix picks the text key from the scout count. The key then gets the
                // current and maximum counts.
                if(ServerConnection.PlayerInfo.Scouts != _scoutsDisplay || ServerConnection.PlayerInfo.MaxScouts != _maxScoutsDisplay)
                {
                    _scoutsDisplay = ServerConnection.PlayerInfo.Scouts;
                    _maxScoutsDisplay = ServerConnection.PlayerInfo.MaxScouts;
                    _scoutCounter.text = Localisation.GetFormattedText("multiplayer_scoutsAvailable"+Localisation.GetPluralSuffix(_scoutsDisplay),
                        _scoutsDisplay, _maxScoutsDisplay);
                }
                // Treated as seconds remaining when the player info was created. Subtracting the
                // seconds elapsed since CreationTime gives the live value. For example, 300 with
                // 120 elapsed gives 180.
                int timeToRestore = ServerConnection.PlayerInfo.ScoutsNextGain;
                if(timeToRestore > 0)
                {
                    timeToRestore -= (int)((DateTime.UtcNow - ServerConnection.PlayerInfo.CreationTime).TotalSeconds);
                    // Once the countdown is at least one second past zero, a single refresh is
                    // requested to get a new ScoutsNextGain.
                    if(timeToRestore <= -1 && !_outOfDateRefreshDone)
                    {
                        _outOfDateRefreshDone = true;
                        ServerConnection.RefreshPlayerInfo();
                    }
                }
                // Covers both an expired countdown and a ScoutsNextGain of zero or less, meaning
                // no gain is pending.
                if(timeToRestore<=0)
                {
                    _countdownTimer.text = "--:--";
                }
                else
                {
                    // Minutes and seconds are each padded to two digits. For example, 65 becomes
                    // "01:05" and 180 becomes "03:00".
                    _countdownTimer.text = Localisation.Number((timeToRestore / 60).ToString("D2")) + ":" +
                                           Localisation.Number((timeToRestore % 60).ToString("D2"));
                    _outOfDateRefreshDone = false;
                }
            }
        }
        /// <summary>
        /// A null status clears the PvP bar. A status without a PvP achievement leaves the bar as
        /// it was. Every answer counts as one arrival for the loading panel.
        /// </summary>
        private void RefreshMultiStatus(Data.AchievementsStatus achievStatus, Data.QuestStatus[] questsStatuses, string errorMsg = null)
        {
            if (achievStatus == null)
            {
                _pvpProgress.Refresh(null);
            }
            else if (achievStatus.PvpExperienceAchievement != null)
            {
                _pvpProgress.Refresh(achievStatus.PvpExperienceAchievement);
            }
            tryHideLoadingPanel();
        }
        /// <summary>
        /// Two-call latch: the first call only arms the flag and the second hides the panel and
        /// disarms it. This way the panel hides after both server answers, in either order.
        /// </summary>
        private void tryHideLoadingPanel()
        {
            if(_canHideLoadingPanel)
            {
                _loadingPanel.gameObject.SetActive(false);
                _canHideLoadingPanel = false;
            }
            else
            {
                _canHideLoadingPanel = true;
            }
        } 
    }
}
