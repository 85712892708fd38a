/*
 * Talks to the game's HTTP API through static methods. A single lazily created MonoBehaviour that
 * survives scene loads hosts their coroutines and a periodic player-info refresh. Each public call
 * fills a RequestArguments with a method name and parameters and passes it to SendRequest or
 * SendRequestEnumerator, which registers it, waits for stored credentials unless the call opts
 * out, posts the signed form built by CreateRequest and parses the JSON reply. A successful reply
 * goes through ProcessResponse, which refreshes the shared PlayerInfo, queues auto-claimed rewards
 * and runs the data processors, before the caller's success callback and ActionManager see it.
 * Card tables, the player collection, the map and game constants are static state that the refresh
 * methods replace and announce through static events, and that Logout clears. Credentials live in
 * PlayerPrefs, and LoginAndGetPlayerInfo replaces missing ones with a server-created lazy account.
 */
#pragma warning disable 0414, 0169

namespace WelriTra
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Text;
    using UnityEngine;
    using Tools;
    using Data;
    using Debug = UnityEngine.Debug;

    /// <summary>
    /// The component holds no request state of its own beyond the inspector debug fields. It exists
    /// so static code has something to call StartCoroutine on, and its Start wires up the periodic
    /// player-info refresh and the scout refill watcher.
    /// </summary>
    public class ServerConnection : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Signature of every static event below; handlers receive no arguments and read the
        /// updated static property themselves.
        /// </summary>
        public delegate void SimpleHandler();

        /// <summary>
        /// Outcome passed to ShopPurchase's failure callback: NotEnoughResource only when the
        /// server's reason string is exactly "NotEnoughResourceException", UnexeptedResponse when a
        /// non-failure reply lacks a rewards array, and Error for any other reason or for a
        /// transport error.
        /// </summary>
        public enum ShopPurchaseFailureReason
        {
            NotEnoughResource,
            UnexeptedResponse,
            Error
        }

        /// <summary>
        /// Selects both the API method and the parameter key in ClaimReward; for example, Quest
        /// sends claim_quest_rewards with a "quest" field.
        /// </summary>
        public enum RewardSource
        {
            Achievement,
            Quest
        }

        /// <summary>
        /// ViewedAd sends the member as a parameter value, and CreateRequest turns it into text
        /// with ToString, so the server receives the member name (for example "Viewed"); renaming a
        /// member changes the value sent.
        /// </summary>
        public enum AdUserAction
        {
            Refused,
            Viewed,
            ViewedHack,
            Canceled,
            NoAdFound,
            Failure
        }

        /// <summary>
        /// Inspector mirror of ServerUrl, copied once when Instance creates the component; later
        /// ApiPath assignments do not refresh it.
        /// </summary>
        [SerializeField]
        [ReadOnly]
        private string _debug_apiPath;
        [SerializeField]
        private List<RequestLog> _debug_logs;

        /// <summary>
        /// Seconds a credentialed request waits in WaitForLogin, measured with
        /// Time.timeSinceLevelLoad. Past this limit the request goes ahead and CreateRequest fails
        /// it as not logged in.
        /// </summary>
        private const float _waitForLoginTimeout = 30.0f;
        /// <summary>
        /// Error text handed to callbacks when a reply parsed as JSON but lacked the fields the
        /// caller needs, as opposed to transport or server-reported errors, which are passed on as
        /// received.
        /// </summary>
        private const string _unexpectedResponseMessage = "Unexpected response data";

        /// <summary>
        /// Base URL; unless _oldStyleApi is set, CreateRequest appends the API method name to it,
        /// so each call posts to its own path.
        /// </summary>
        private static string _apiPath = "https://api.cardgame.example/";
        /// <summary>
        /// When true, every request posts to the bare base URL and methods are told apart only by
        /// the form fields.
        /// </summary>
        private static bool _oldStyleApi = false;

        private static ServerConnection _instance;
        /// <summary>
        /// Counts components created by Instance so that a second creation, after Unity has
        /// destroyed the first, is reported as an error.
        /// </summary>
        private static int _instanceCreationCount = 0;
        /// <summary>
        /// Card definitions keyed by Card.Unid, rebuilt by UpdateGameCards; null before the first
        /// successful read and after Logout.
        /// </summary>
        public static Dictionary<int, Card> _allCards = null;
        /// <summary>
        /// Every level of every card keyed by CardLevel.Unid, so a player card resolves to its
        /// level, and through it to its card, with one lookup.
        /// </summary>
        private static Dictionary<int, CardLevel> _allCardLevels = null;
        /// <summary>
        /// Caches the stored username so the getter reads PlayerPrefs once; the setter updates
        /// cache and storage together.
        /// </summary>
        private static string _userNameCache = null;

        /// <summary>
        /// FIFO queue filled by ProcessResponse from any reply and drained one reward per call by
        /// TryGetAutoClaimedReward; Logout empties it.
        /// </summary>
        private static Queue<ClaimableReward> _autoClaimedRewards = new Queue<ClaimableReward>();

        /// <summary>
        /// Static events outlive scenes, so subscribers must unsubscribe themselves. MapUpdated,
        /// GameCardsUpdated, PlayerInfoUpdated and PlayerCollectionUpdated are raised after the
        /// matching static property has been replaced, so a handler can read it directly.
        /// </summary>
        public static event SimpleHandler MapUpdated;
        public static event SimpleHandler GameCardsUpdated;
        public static event SimpleHandler PlayerInfoUpdated;
        public static event SimpleHandler PlayerCollectionUpdated;
        public static event SimpleHandler LoginSuccessful;
        /// <summary>
        /// Raised once per reply that enqueued at least one reward, not once per reward, so
        /// handlers should drain the queue in a loop.
        /// </summary>
        public static event SimpleHandler NewAutoClaimedReward;
        public static event SimpleHandler ApiPathUpdated;
        public static event SimpleHandler ServerStatusUpdated;

        /// <summary>
        /// Written only through the ServerStatus property so that ServerStatusUpdated fires.
        /// </summary>
        private static ServerStatus _serverStatus = null;

        #endregion

        #region SoGAPI server URL/

        /// <summary>
        /// The setter raises ApiPathUpdated even when the value is unchanged. CreateRequest reads
        /// the URL only when a request is actually posted, so requests still waiting for login pick
        /// up a new path.
        /// </summary>
        public static string ApiPath
        {
            get
            {
                return _apiPath;
            }
            set
            {
                _apiPath = value;
                if (ApiPathUpdated != null)
                {
                    ApiPathUpdated();
                }
            }
        }

        /// <summary>
        /// The setter notifies ServerStatusUpdated listeners on every assignment, including null.
        /// </summary>
        public static ServerStatus ServerStatus
        {
            get
            {
                return _serverStatus;
            }
            set
            {
                _serverStatus = value;
                if (ServerStatusUpdated != null)
                {
                    ServerStatusUpdated();
                }
            }
        }

        #endregion

        #region Lazy loading/


        /// <summary>
        /// Lazily creates the host component on a new GameObject marked DontDestroyOnLoad, so
        /// running coroutines survive scene loads. Unity's overloaded null check reports a
        /// destroyed component as null. After destruction, the next access therefore builds a fresh
        /// component and logs an error via _instanceCreationCount.
        /// </summary>
        public static ServerConnection Instance
        {
            get
            {
                if (_instance == null)
                {
                    if (_instanceCreationCount > 0)
                    {
                        Debug.LogError("ServerConnection is being recreated");
                    }

                    var go = new GameObject("Server Connection");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<ServerConnection>();

                    _instance._debug_apiPath = ServerUrl;
                    _instance._debug_logs = new List<RequestLog>();

                    _instanceCreationCount++;
                }
                return _instance;
            }
        }

        #endregion

        #region Convenience properties/

        public static string ServerUrl { get { return _apiPath; } }
        /// <summary>
        /// Constant false, so CreateRequest never adds the dev_assets field.
        /// </summary>
        public static bool DevAssets { get { return false; } }

        /// <summary>
        /// Assigning null empties the cache, so the next read goes back to PlayerPrefs.
        /// </summary>
        public static string EmailOrUsername
        {
            get
            {
                if (_userNameCache == null)
                {
                    _userNameCache = PlayerPrefs.GetString("EmailOrUsername");
                }

                return _userNameCache;
            }
            set
            {
                _userNameCache = value;
                PlayerPrefs.SetString("EmailOrUsername", _userNameCache);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Read from PlayerPrefs on every access, with no cache. The value is stored as given;
        /// HashPassword is applied only when a request is built.
        /// </summary>
        public static string Password
        {
            get
            {
                return PlayerPrefs.GetString("Password");
            }
            set
            {
                PlayerPrefs.SetString("Password", value);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// The getter depends only on whether the stored username starts with "lazy". The setter
        /// writes the separate IsLazyRegister key, which the getter never reads, so assigning it
        /// does not change what the getter returns. RegisterAccount's guard therefore follows the
        /// username.
        /// </summary>
        public static bool IsLazyAccount
        {
            get
            {
                return EmailOrUsername.StartsWith("lazy");
            }
            private set
            {
                PlayerPrefs.SetInt("IsLazyRegister", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Exposes the private setter; it only writes the IsLazyRegister key.
        /// </summary>
        public static void SetLazyHack(bool hack)
        {
            IsLazyAccount = hack;
        }

        /// <summary>
        /// True when both stored strings are non-empty; it does not mean the server has accepted
        /// them.
        /// </summary>
        public static bool IsLoggedIn { get { return !string.IsNullOrEmpty(EmailOrUsername) && !string.IsNullOrEmpty(Password); } }

        /// <summary>
        /// False until a reply carrying player info has been processed.
        /// </summary>
        public static bool IsDebugUser { get { return (PlayerInfo != null) && PlayerInfo.IsDebug; } }

        public static Map Map { get; private set; }

        /// <summary>
        /// Replaces the map without raising MapUpdated, unlike RefreshMap.
        /// </summary>
        public static void SetMap(Map map)
        {
            Map = map;
        }

        /// <summary>
        /// Set by ProcessResponse from the first reply carrying player info. Later replies copy
        /// into this same object, so references held elsewhere stay current. Logout sets it to
        /// null.
        /// </summary>
        public static PlayerInfo PlayerInfo { get; private set; }
        /// <summary>
        /// Created in Start; null until the host component has started.
        /// </summary>
        public static AutoRefillResourceWatcher ScoutWatcher { get; private set; }

        public static PlayerCollection PlayerCollection { get; private set; }
        public static AchievementsStatus AchievmentsStatus { get; private set; }
        public static WelritraConstantsData GameConstantsData { get; private set; }

        public static bool HasGameCards { get { return _allCards != null && _allCards.Count > 0; } }
        /// <summary>
        /// Live view over the card dictionary's values. It reflects the current table only until
        /// UpdateGameCards replaces the dictionary, and it is null before cards load.
        /// </summary>
        public static IEnumerable<Card> GameCards { get { return _allCards == null ? null : _allCards.Values; } }
        /// <summary>
        /// Version number from the get_all_cards reply; 0 before the first load and after Logout.
        /// </summary>
        public static int GameCardsVersion { get; private set; }

        /// <summary>
        /// Lazily created list of requests in flight, plus those whose error was turned into a
        /// connection popup and which ResendRequests may retry.
        /// </summary>
        public static List<ServerRequest> ServerRequests
        {
            get
            {
                if(_serverRequests == null)
                {
                    _serverRequests = new List<ServerRequest>();
                }

                return _serverRequests;
            }
            private set
            {
                _serverRequests = value;
            }
        }

        private static List<ServerRequest> _serverRequests = null;
        #endregion

        #region public methods/

        /// <summary>
        /// Finds the card of a player card through its card level.
        /// </summary>
        /// <param name="playerCard">player card</param>
        /// <returns>its card</returns>
        public static Card FindCard(PlayerCardLevel playerCard)
        {
            Card card = null;

            if (_allCardLevels != null && playerCard != null)
            {
                CardLevel cardLevel = null;
                // Resolves through the level table by the player card's LevelUnid. Returns null
                // when cards are not loaded, the argument is null or the level is unknown.
                if (_allCardLevels.TryGetValue(playerCard.LevelUnid, out cardLevel))
                {
                    // found it
                    card = cardLevel.Card;
                }
            }

            return card;
        }

        public static CardLevel FindCardLevel(PlayerCardLevel playerCard)
        {
            CardLevel cardLevel = null;

            if (_allCardLevels != null && playerCard != null)
            {
                // Same lookup as FindCard, but returns the level itself; TryGetValue leaves
                // cardLevel null on a miss.
                _allCardLevels.TryGetValue(playerCard.LevelUnid, out cardLevel);
            }

            return cardLevel;
        }

        public static Card FindCard(CardInstance cardInst)
        {
            Card card = null;

            if (_allCards != null && cardInst != null)
            {
                // Looks up by RefUnid in the card table, which is keyed by card id rather than
                // level id, unlike the PlayerCardLevel overload.
                _allCards.TryGetValue(cardInst.RefUnid, out card);
            }

            return card;
        }

        /// <summary>
        /// Despite returning a CardLevel, matches on the parent card's Unid and returns that card's
        /// level numbered 1, scanning every level linearly. Non-positive ids and unloaded tables
        /// give null.
        /// </summary>
        public static CardLevel FindCardByUnid(int unid)
        {
            CardLevel cardLevel = null;

            if (_allCardLevels != null && unid > 0)
            {
                // When nothing matches, FirstOrDefault yields the default KeyValuePair, whose
                // Value is null, so the method returns null instead of throwing.
                cardLevel = _allCardLevels.Where(c => c.Value.Card.Unid == unid && c.Value.LevelNumber == 1).FirstOrDefault().Value;
            }

            return cardLevel;
        }

        public static ClaimableReward TryGetAutoClaimedReward()
        {
            ClaimableReward reward = null;
            if (_autoClaimedRewards != null && _autoClaimedRewards.Count > 0)
            {
                // Returns rewards in the order ProcessResponse enqueued them; null once the queue
                // is empty.
                reward = _autoClaimedRewards.Dequeue();
            }

            return reward;
        }

        /// <summary>
        /// Drops the in-memory session: player data, card tables, the reward queue, game constants,
        /// the last-played markers on Game and CampaignPanel, tutorial progress and queued popups.
        /// Stored credentials stay, so IsLoggedIn remains true and the next credentialed request
        /// runs with them.
        /// </summary>
        public static void Logout()
        {
            PlayerInfo = null;
            PlayerCollection = null;

            _allCards = null;
            _allCardLevels = null;
            GameCardsVersion = 0;
            _autoClaimedRewards.Clear();

            Game.LastLevelId = -1000;
            Game.LastLevelWasWon = false;
            CampaignPanel.LastOpenedCampaignId = -100;
            CampaignPanel.LastPlayedLevelId = -100;

            GameConstantsData = null;

            // The tutorial manager is reset only when one exists in a loaded scene.
            if (FindObjectOfType<Tutorial.TutorialManager>() != null)
            {
                FindObjectOfType<Tutorial.TutorialManager>().ClearCurrentProgressionAndWaitForPlayerInfo();
            }

            if(PopupDisplayer.Instance != null)
            {
                PopupDisplayer.Instance.ClearPopupQueues();
            }

            //Leave lazy credentials for easy login
        }

        /// <summary>
        /// Clearing the credentials after Logout makes IsLoggedIn false, so the next
        /// LoginAndGetPlayerInfo call with empty credentials registers a fresh lazy account.
        /// </summary>
        public static void LogoutAndStartNewLazy()
        {
            Logout();
            ResetInGameCredentials();
        }

        /// <summary>
        /// Only the stored credentials are touched here; clearing cached session data is Logout's
        /// job.
        /// </summary>
        private static void ResetInGameCredentials()
        {
            EmailOrUsername = null;
            Password = null;
            IsLazyAccount = false;

            Debug.Log("In-game credentials reset done");
        }

        public static void SimpleLogin(string name, string password)
        {

        }

        /// <summary>
        /// With both strings non-empty, fetches player info using them and stores them once the
        /// reply parses. Otherwise, asks the server for a lazy account, stores the returned
        /// credentials and calls itself once with them, which then takes the first branch. callback
        /// receives null on success or an error text, and must be non-null.
        /// </summary>
        public static void LoginAndGetPlayerInfo(string emailOrUsername, string password, Action<string> callback, bool userLogin=false)
        {
            if(callback == null) throw new ArgumentNullException("callback");

            bool credsAreValid = !string.IsNullOrEmpty(emailOrUsername) && !string.IsNullOrEmpty(password);
            if(credsAreValid)
            {
                // userLogin only writes the IsLazyRegister key; IsLazyAccount itself still follows
                // the username prefix.
                if (userLogin)
                {
                    IsLazyAccount = false;
                }
                GetPlayerInfoForCredentials(emailOrUsername, password, callback);
            }
            else
            {
                Debug.LogWarning("CREATING NEW LAZY");

                // create a lazy user here
                StartCoroutineAlsoInEditor(SendRequestEnumerator(
                    new RequestArguments()
                    {
                        MethodName = "register_lazy",
                        NoCredentials = true
                    },
                    (Dictionary<string, object> jsonDict) =>
                    {
                        string credentialsUsername = null, credentialsPassword = null;
                        // Lazy registration is accepted only when the reply holds a credentials
                        // object with a non-empty username and a non-empty password; anything else
                        // reports the unexpected-response message.
                        Dictionary<string, object> credentials = jsonDict.GetDictionnaryValue("credentials");
                        if (credentials != null)
                        {
                            credentialsUsername = credentials.GetTypedValue<string>("username");
                            credentialsPassword = credentials.GetTypedValue<string>("password");
                        }
                        if (!string.IsNullOrEmpty(credentialsUsername) && !string.IsNullOrEmpty(credentialsPassword))
                        {
                            Debug.Log("=> Lazy register was successful!");
                            IsLazyAccount = true;
                            EmailOrUsername = credentialsUsername;
                            Password = credentialsPassword;

                            // Both strings are non-empty here, so the recursion goes straight to
                            // GetPlayerInfoForCredentials and cannot register a second lazy
                            // account.
                            LoginAndGetPlayerInfo(credentialsUsername, credentialsPassword, callback);
                        }
                        else
                        {
                            callback(_unexpectedResponseMessage);
                        }
                    },
                    (string errorMsg) =>
                    {
                        callback(errorMsg);
                    }
                ));
            }
        }

        /// <summary>
        /// Same lazy registration as the fallback in LoginAndGetPlayerInfo, but it stops after
        /// storing the new credentials and reports null without fetching player info. callback must
        /// be non-null, since every path calls it.
        /// </summary>
        public static void CreateLazy(Action<string> callback)
        {
            Debug.LogWarning("CREATING NEW LAZY");

            // create a lazy user here
            StartCoroutineAlsoInEditor(SendRequestEnumerator(
                new RequestArguments()
                {
                    MethodName = "register_lazy",
                    NoCredentials = true
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    string credentialsUsername = null, credentialsPassword = null;
                    Dictionary<string, object> credentials = jsonDict.GetDictionnaryValue("credentials");
                    if (credentials != null)
                    {
                        credentialsUsername = credentials.GetTypedValue<string>("username");
                        credentialsPassword = credentials.GetTypedValue<string>("password");
                    }
                    if (!string.IsNullOrEmpty(credentialsUsername) && !string.IsNullOrEmpty(credentialsPassword))
                    {
                        Debug.Log("=> Lazy register was successful!");
                        IsLazyAccount = true;
                        EmailOrUsername = credentialsUsername;
                        Password = credentialsPassword;
                        
                        callback(null);
                    }
                    else
                    {
                        Debug.LogError("CREATE LAZY ERROR");
                        callback(_unexpectedResponseMessage);
                    }
                },
                (string errorMsg) =>
                {
                    callback(errorMsg);
                }
            ));
        }

        /// <summary>
        /// Turns the current lazy account into a named one, and throws unless IsLazyAccount, which
        /// reads the username prefix. The request is authenticated with the stored lazy
        /// credentials, because the new ones travel under different keys. Stored credentials change
        /// only when the server answers with message "success".
        /// </summary>
        public static void RegisterAccount(string username, string email, string password, Action<string> callback)
        {
            if(string.IsNullOrEmpty(username)) throw new ArgumentException("username");
            if(string.IsNullOrEmpty(email)) throw new ArgumentException("email");
            if(string.IsNullOrEmpty(password)) throw new ArgumentException("password");
            if(callback == null) throw new ArgumentNullException("callback");
            if(!IsLazyAccount) throw new InvalidOperationException("Account is already registered");

            var dict = new Dictionary<string, object>()
            {
                {"new_username", username},
                {"new_email", email},
                {"new_password", password}
            };
            RequestArguments request = new RequestArguments()
            {
                MethodName = "register_account",
                Parameters = dict
            };

            SendRequest(
                request,
                (Dictionary<string, object> jsonDict) =>
                {
                    var msg = jsonDict.GetTypedValue<string>("message");
                    // Any other message is reported as an unexpected response, even though the
                    // reply parsed.
                    if (msg == "success")
                    {
                        Debug.Log("=> Account successfully registered!");
                        IsLazyAccount = false;
                        EmailOrUsername = username;
                        Password = password;
                        callback(null);
                    }
                    else
                    {
                        callback(_unexpectedResponseMessage);
                    }
                },
                (string errorMsg) =>
                {
                    callback(errorMsg);
                }
            );
        }

        public static void RefreshPlayerInfo(Action<string> optionalCallback = null)
        {
            if(IsLoggedIn)
            {
                // With no explicit credentials, DoGetPlayerInfo sends an ordinary credentialed
                // request, and PlayerInfo is refreshed through ProcessResponse.
                StartCoroutineAlsoInEditor(DoGetPlayerInfo(optionalCallback: optionalCallback));
            }
            else
            {
                // Without stored credentials, reports "Not logged in" at once instead of queuing a
                // request that would wait for login.
                if(optionalCallback != null)
                {
                    optionalCallback("Not logged in");
                }
            }
        }

        /// <summary>
        /// Sends the given name and password instead of the stored ones, and stores them only if
        /// the reply yields player info.
        /// </summary>
        public static void GetPlayerInfoForCredentials(string name, string pass, Action<string> optionalCallback = null)
        {
            StartCoroutineAlsoInEditor(DoGetPlayerInfo(name, pass, optionalCallback));
        }

        public static void RefreshPlayerCollection(Action<string> optionalCallback = null)
        {
            if (IsLoggedIn)
            {
                StartCoroutineAlsoInEditor(DoReadAndStorePlayerCollectionAndDeck(optionalCallback: optionalCallback));
            }
            else
            {
                // Like RefreshPlayerInfo, fails at once when not logged in rather than waiting.
                if(optionalCallback != null)
                {
                    optionalCallback("Not logged in");
                }
            }
        }

        public static void RefreshMap(Action<string> optionalCallback = null)
        {
            // The map name is fixed and the minified variant is requested. Map is replaced and
            // MapUpdated raised only when parsing succeeded; the optional callback always gets the
            // error text, which is null on success.
            StartCoroutineAlsoInEditor(DoGetMap("askian", (Map map, string errMsg) => {
                if(map != null)
                {
                    Map = map;
                    if (MapUpdated != null)
                    {
                        MapUpdated();
                    }
                }
                if(optionalCallback != null)
                {
                    optionalCallback(errMsg);
                }
            }, true));
        }

        /// <summary>
        /// Fetches a level without waiting for login. successCallback receives null on any
        /// transport or server error, so callers must handle null.
        /// </summary>
        public static void GetLevel(int levelId, Action<Level> successCallback)
        {
            var dict = new Dictionary<string, object>() { { "level_id", levelId } };
            RequestArguments request = new RequestArguments()
            {
                MethodName = "new_get_level",
                NoCredentials = true,
                Parameters = dict
            };
            StartCoroutineAlsoInEditor(SendRequestEnumerator(request,
                (Dictionary<string, object> jsonDict) =>
                {
                    var levelJsonDict = (Dictionary<string, object>)jsonDict["level"];
                    Level level = Level.CreateFromJsonDict(levelJsonDict);
                    // The parsed level's Id is overwritten with the requested id, so it matches
                    // what the caller asked for regardless of the payload.
                    level.Id = levelId;
                    successCallback(level);
                },
                (string errorMsg) =>
                {
                    successCallback(null);
                }
            )); 
        }

        /// <summary>
        /// Needs login, unlike GetLevel, and keeps whatever id the payload gives; callback gets
        /// null on error.
        /// </summary>
        public static void GetPvpLevel(int opponentId, Action<Level> callback)
        {
            var dict = new Dictionary<string, object>() { { "opponent_id", opponentId } };
            RequestArguments request = new RequestArguments()
            {
                MethodName = "get_pvp_level",
                Parameters = dict
            };
            StartCoroutineAlsoInEditor(SendRequestEnumerator(request,
                (Dictionary<string, object> jsonDict) =>
                {
                    var levelJsonDict = (Dictionary<string, object>)jsonDict["level"];
                    Level level = Level.CreateFromJsonDict(levelJsonDict);
                    callback(level);
                },
                (string errorMsg) =>
                {
                    callback(null);
                }
            ));
        }

        /// <summary>
        /// callback defaults to null but is required and checked. withGems adds currency=gems;
        /// otherwise no parameter is sent.
        /// </summary>
        public static void SummonCard(Action<PlayerCardLevel, string> callback = null, bool withGems = false)
        {
            if(callback == null) throw new ArgumentNullException("callback");

            SendRequest(
                new RequestArguments()
                {
                    MethodName = "summon_card",
                    Parameters = withGems ? new Dictionary<string, object>() { { "currency", "gems" } } : null
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    PlayerCardLevel newPlayerCardLevel = null;
                    // The reply must carry an ownedCard object that parses; a missing or
                    // unparsable card reports the unexpected-response message with a null card.
                    Dictionary<string, object> newPlayerCard = jsonDict.GetDictionnaryValue("ownedCard");
                    if (newPlayerCard != null)
                    {
                        newPlayerCardLevel = PlayerCardLevel.CreateFromJsonDict(newPlayerCard);
                        if (newPlayerCardLevel == null)
                        {
                            Debug.LogError("Invalid summoned player card: " + Tools.JsonSerialization.SerializeToJson(newPlayerCard));
                        }
                    }

                    if (newPlayerCardLevel != null)
                    {
                        callback(newPlayerCardLevel, null);
                    }
                    else
                    {
                        callback(null, _unexpectedResponseMessage);
                    }
                },
                (string errorMsg) =>
                {
                    callback(null, errorMsg);
                }
            );
        }

        public static void LevelUpCard(PlayerCardLevel playerCard, Action<PlayerCardLevel, string> callback)
        {
            if(playerCard == null)
            {
                throw new ArgumentNullException("playerCard");
            }
            if(callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            // The card is identified by its instance id. The reply's ownedCard, parsed as in
            // SummonCard, is the card after levelling.
            var dict = new Dictionary<string, object>() { { "owned_card_id", SafeGetInstanceId(playerCard) } };

            SendRequest(
                new RequestArguments()
                {
                    MethodName = "level_up_card",
                    Parameters = dict
                }
                , (Dictionary<string, object> jsonDict) =>
                {
                    PlayerCardLevel newPlayerCardLevel = null;
                    Dictionary<string, object> newPlayerCard = jsonDict.GetDictionnaryValue("ownedCard");
                    if (newPlayerCard != null)
                    {
                        newPlayerCardLevel = PlayerCardLevel.CreateFromJsonDict(newPlayerCard);
                        if (newPlayerCardLevel == null)
                        {
                            Debug.LogError("Invalid level up player card: " + Tools.JsonSerialization.SerializeToJson(newPlayerCard));
                        }
                    }

                    if (newPlayerCardLevel != null)
                    {
                        callback(newPlayerCardLevel, null);
                    }
                    else
                    {
                        callback(null, _unexpectedResponseMessage);
                    }
                }
                , (string errorMsg) =>
                {
                    callback(null, errorMsg);
                });
        }

        /// <summary>
        /// The reply must hold the resulting ownedCard and a burntCards array. The callback gets
        /// the new card and up to two consumed cards, in array order.
        /// </summary>
        public static void FuseCard(PlayerCardLevel playerCard, Action<PlayerCardLevel, PlayerCardLevel, PlayerCardLevel, string> callback)
        {
            if(playerCard == null)
            {
                throw new ArgumentNullException("playerCard");
            }
            if(callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            var dict = new Dictionary<string, object>() { { "owned_card_id", SafeGetInstanceId(playerCard) } };

            SendRequest(new RequestArguments()
            {
                MethodName = "fuse_card",
                Parameters = dict
            }
            , (Dictionary<string, object> jsonDict) =>
            {
                PlayerCardLevel playerCardBurnt1 = null, playerCardBurnt2 = null, newPlayerCard = null;
                Dictionary<string, object> resultOwnedCard = jsonDict.GetDictionnaryValue("ownedCard");
                // burntCards must be a JSON array; without it, or without ownedCard, the whole
                // result is reported as unexpected.
                var burntCardList = jsonDict.GetTypedValue<List<object>>("burntCards");
                if (resultOwnedCard != null && burntCardList != null)
                {
                    newPlayerCard = PlayerCardLevel.CreateFromJsonDict(resultOwnedCard);
                    if (newPlayerCard == null)
                    {
                        Debug.LogError("Invalid fused player card: " + Tools.JsonSerialization.SerializeToJson(resultOwnedCard));
                    }

                    //note: one or both burnt cards could be null, in case the card had been fused multiple times
                    for (int i = 0; i < Mathf.Min(2, burntCardList.Count); i++)
                    {
                        resultOwnedCard = burntCardList[i] as Dictionary<string, object>;
                        if (resultOwnedCard != null)
                        {
                            var burntPlayerCardLevel = PlayerCardLevel.CreateFromJsonDict(resultOwnedCard);
                            if (burntPlayerCardLevel == null)
                            {
                                Debug.LogError("Invalid burnt player card: " + Tools.JsonSerialization.SerializeToJson(resultOwnedCard));
                                // One unparsable burnt entry voids the whole result: newPlayerCard
                                // is cleared, so the callback reports the unexpected-response
                                // message with all cards null.
                                playerCardBurnt1 = null;
                                newPlayerCard = null;
                            }
                            else
                            {
                                if (i == 0)
                                {
                                    playerCardBurnt1 = burntPlayerCardLevel;
                                }
                                else if (i == 1)
                                {
                                    playerCardBurnt2 = burntPlayerCardLevel;
                                }
                            }
                        }
                    }
                }

                if (newPlayerCard != null)
                {
                    callback(newPlayerCard, playerCardBurnt1, playerCardBurnt2, null);
                }
                else
                {
                    callback(null, null, null, _unexpectedResponseMessage);
                }
            }
            , (string errorMsg) =>
            {
                callback(null, null, null, errorMsg);
            });
        }

        public static void CrystallizeCard(PlayerCardLevel playerCard, Action<int, string> optionalCallback = null)
        {
            if (playerCard == null)
            {
                throw new ArgumentNullException("playerCard");
            }

            // Wraps the single card in a one-element array and delegates.
            CrystallizeCards(new PlayerCardLevel[] { playerCard }, optionalCallback);
        }

        public static void CrystallizeCards(IList<PlayerCardLevel> playerCards, Action<int, string> optionalCallback = null)
        {
            if (playerCards == null)
            {
                throw new ArgumentNullException("playerCard");
            }

            // An empty list never reaches Aggregate, which throws on an empty sequence without a
            // seed. The callback reports zero crystals and no error, and the server is not
            // contacted.
            if (playerCards.Count == 0)
            {
                // nothing to do!
                if (optionalCallback != null)
                {
                    optionalCallback(0, null);
                }
            }
            else
            {
                // Ids are sent as one bracketed, comma-separated string; for example, instance ids
                // 12 and 40 become "[12,40]", and a null card contributes 0.
                string cardList = "[" + playerCards.Select(pcl => SafeGetInstanceId(pcl).ToString())
                                                   .Aggregate((aggr, s) => aggr += "," + s)
                                    + "]";

                var dict = new Dictionary<string, object>() { { "owned_card_ids", cardList } };

                SendRequest(
                    new RequestArguments()
                    {
                        MethodName = "crystallize_cards",
                        Parameters = dict
                    }
                    , (Dictionary<string, object> jsonDict) =>
                    {
                        if (optionalCallback != null)
                        {
                            // A reply without an integer crystalsEarned field reports 0 with the
                            // unexpected-response message.
                            var crystGained = jsonDict.GetIntValue("crystalsEarned");
                            if (crystGained != null)
                            {
                                optionalCallback(crystGained.Value, null);
                            }
                            else
                            {
                                optionalCallback(0, _unexpectedResponseMessage);
                            }
                        }
                    }
                    , (string errorMsg) =>
                    {
                        if (optionalCallback != null)
                        {
                            optionalCallback(0, errorMsg);
                        }
                    });
            }
        }

        /// <summary>
        /// Sends the deck as the same "[id,id,...]" string used for crystallizing, in slot order,
        /// with null slots as 0. deck must have at least one slot, since Aggregate without a seed
        /// throws on an empty sequence.
        /// </summary>
        public static void WritePlayerDeck(PlayerCardLevel[] deck, Action<string> optionalCallback = null)
        {
            if (deck == null)
            {
                throw new ArgumentNullException("deck");
            }

            // generate argument string for the POST. pretty naive :s
            string cardList = "[" + deck.Select(pcl => SafeGetInstanceId(pcl).ToString())
                                       .Aggregate((aggr, s) => aggr += "," + s)
                                       + "]";

            var dict = new Dictionary<string, object>() { { "owned_card_ids", cardList } };
            
            SendRequest(
                new RequestArguments()
                {
                    MethodName = "set_deck",
                    Parameters = dict
                }
                , (Dictionary<string, object> jsonDict) =>
                {
                    if (optionalCallback != null)
                    {
                        optionalCallback(null);
                    }
                }
                , (string errorMsg) =>
                {
                    if (optionalCallback != null)
                    {
                        optionalCallback(errorMsg);
                    }
                });
        }

        public static void UpdateTutorialProgression(TutorialProgressData tutoProgression, Action<string> optionalCallback = null)
        {
            if(tutoProgression == null)
            {
                throw new ArgumentNullException("tutorial progression");
            }

            // Only the properties flagged for serialization are sent, as one JSON string in the
            // tutorial_progression field.
            var tutoProgSerial = tutoProgression.SerializeFlaggedProperties().SerializeToJson();

            var dict = new Dictionary<string, object>() { { "tutorial_progression", tutoProgSerial } };

            SendRequest(
                new RequestArguments()
                {
                    MethodName = "set_tutorial_progression",
                    Parameters = dict
                }
                , (Dictionary<string, object> jsonDict) =>
                {
                    if (optionalCallback != null)
                    {
                        optionalCallback(null);
                    }
                }
                , (string errorMsg) =>
                {
                    if (optionalCallback != null)
                    {
                        optionalCallback(errorMsg);
                    }
                }
            );
        }

        /// <summary>
        /// levelId 0 is rejected, and an opponentId of -1 means none and omits the field. On
        /// success the callback gets the non-zero level token that SendWaveCompleted and
        /// SendGameFinished require.
        /// </summary>
        public static void TryStartLevel(int levelId, Action<int, string> callback, int opponentId=-1)
        {
            if(levelId == 0) throw new System.ArgumentException("levelId");
            if(callback == null)
            {
                throw new System.ArgumentNullException("callback");
            }
            var dict = new Dictionary<string, object>() { { "level_id", levelId } };
            if (opponentId != -1) dict.Add("opponent_id", opponentId);

            SendRequest(
                new RequestArguments()
                {
                    MethodName = "start_battle",
                    Parameters = dict
                }
                , (Dictionary<string, object> jsonDict) =>
                {
                    var levelToken = jsonDict.GetIntValue("levelToken");
                    // A missing token or a token of 0 counts as an unexpected response, so callers
                    // can treat 0 as failure.
                    if (levelToken != null && levelToken.Value != 0)
                    {
                        callback(levelToken.Value, null);
                    }
                    else
                    {
                        callback(0, _unexpectedResponseMessage);
                    }
                }
                , (string errorMsg) =>
                {
                    callback(0, errorMsg);
                });
        }
        
        /// <summary>
        /// levelToken must be the non-zero token from TryStartLevel, and numTurns must be
        /// non-negative. Play statistics are encoded with the token before sending, while
        /// earnedGold travels unencoded in its own field. opponentId -1 omits the opponent field.
        /// </summary>
        public static void SendGameFinished(int levelToken, bool victory, bool retreat, int waveNum, int numTurns, int killCount, int bestShot, int earnedGold, Action<string> optionalCallback = null, int opponentId=-1)
        {
            if(levelToken == 0) throw new System.ArgumentException("levelToken");
            if(numTurns < 0) throw new System.ArgumentException("numTurns");

            // The JSON is assembled by hand, with defeat as the inverse of victory in 0/1 form and
            // retreat as lowercase text. For example, a win with wave 3, 12 turns, 5 kills, best
            // shot 40 and no retreat gives
            // {"defeat":0,"wave":3,"turns":12,"kills":5,"best_shot":40,"retreat":false}.
            string playDataStr = string.Concat("{",
                "\"defeat\":", victory ? 0 : 1, ",",
				"\"wave\":", waveNum, ",",
                "\"turns\":", numTurns, ",",
                "\"kills\":", killCount, ",",
                "\"best_shot\":", bestShot, ",",
                "\"retreat\":", retreat.ToString().ToLowerInvariant(),
                "}");

            // The encoding depends on levelToken, which is also sent alongside as level_token.
            playDataStr = EncodePlayData(playDataStr, levelToken);

            var dict = new Dictionary<string, object>() { { "level_token", levelToken },  { "play_data", playDataStr }, 
                { "earned_gold_analytics", earnedGold } };
            if (opponentId != -1) dict.Add("opponent_id", opponentId);

            SendRequest(
                new RequestArguments()
                {
                    MethodName = "end_battle",
                    Parameters = dict
                }
                , (Dictionary<string, object> jsonDict) =>
                {
                    if(optionalCallback != null)
                    {
                        optionalCallback(null);
                    }
                }
                , (string errorMsg) =>
                {
                    if(optionalCallback != null)
                    {
                        optionalCallback(errorMsg);
                    }
                });
        }

        /// <summary>
        /// Uses the same token scheme as SendGameFinished; waveNum starts at 1 and numTurns at 0.
        /// For wave 2 after 7 turns, the text encoded is {"wave":2,"turns":7}.
        /// </summary>
        public static void SendWaveCompleted(int levelToken, int waveNum, int numTurns, Action<string> optionalCallback=null)
        {
            if (levelToken == 0) throw new System.ArgumentException("levelToken");
            if(waveNum <= 0) throw new System.ArgumentException("waveNum");
            if (numTurns < 0) throw new System.ArgumentException("numTurns");

            string playDataStr = "{\"wave\":" + waveNum + ",\"turns\":" + numTurns + "}";
            playDataStr = EncodePlayData(playDataStr, levelToken);

            var dict = new Dictionary<string, object>() { { "level_token", levelToken }, { "play_data", playDataStr } };

            SendRequest(
                new RequestArguments()
                {
                    MethodName = "complete_wave",
                    Parameters = dict
                }
                , (Dictionary<string, object> jsonDict) =>
                {
                    if (optionalCallback != null)
                    {
                        optionalCallback(null);
                    }
                }
                , (string errorMsg) =>
                {
                    if (optionalCallback != null)
                    {
                        optionalCallback(errorMsg);
                    }
                });
        }

        /// <summary>
        /// Needs login. The callback receives whatever LevelGeneratorParameters.CreateFromJsonDict
        /// returns for the levelGenParams object, and null on error.
        /// </summary>
        public static void GetInfinitySettings(Action<LevelGeneratorParameters> callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            SendRequest(
                new RequestArguments
                {
                    MethodName = "get_infinity_settings",
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    var genParams = jsonDict.GetDictionnaryValue("levelGenParams");
                    LevelGeneratorParameters levelParameters = LevelGeneratorParameters.CreateFromJsonDict(genParams);
                    callback(levelParameters);
                },
                (string errorMsg) =>
                {
                    callback(null);
                }
            );
        }

        public static void GetCustomLevel(Action<Level> callback)
        {
            if(callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            SendRequest(
                new RequestArguments()
                {
                    MethodName = "get_custom_level"
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    Level newLevel = null;
                    // The level arrives as a JSON string inside the JSON reply, so it is parsed a
                    // second time here.
                    var levelData = jsonDict.GetTypedValue<string>("level");
                    if(!string.IsNullOrEmpty(levelData))
                    {
                        var levelDict = Tools.JsonSerialization.DeserializeJson(levelData) as Dictionary<string, object>;
                        // Overwriting the id before parsing gives every custom level the same
                        // reserved id, Level.IdForCustomLevel.
                        levelDict["id"] = Level.IdForCustomLevel; // give an unique ID to the generated test level

                        newLevel = Level.CreateFromJsonDict(levelDict);
                        if(newLevel == null)
                        {
                            Debug.LogError("Discarding invalid level");
                        }
                    }
                    // null reaches the callback both when the reply had no level text and when
                    // parsing failed; only the error log tells the two cases apart.
                    callback(newLevel);
                },
                (string errorMsg) =>
                {
                    callback(null);
                }
            );
        }


        /// <summary>
        /// achievementsStatus and the questsStatus array must both be present; otherwise the
        /// callback gets nulls and the unexpected-response message. Quest entries that are not
        /// objects or fail to parse are dropped, so the array can be shorter than the reply's list.
        /// </summary>
        public static void GetAchievementsAndQuestsStatuses(Action<AchievementsStatus, QuestStatus[], string> callback)
        {
            if(callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            SendRequest(
                new RequestArguments()
                {
                    MethodName = "get_achievements_status"
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    var achievementsData = jsonDict.GetDictionnaryValue("achievementsStatus");
                    var questsData = jsonDict.GetArrayValue("questsStatus");
                    if(achievementsData != null && questsData != null)
                    {
                        var achievementsStatus = AchievementsStatus.CreateFromJsonDict(achievementsData);
                        // Select is lazy, so the per-quest parsing and its error logs run only
                        // when ToArray below enumerates it.
                        var questList = questsData.Select(obj => {
                            var jsonObj = obj as Dictionary<string, object>;
                            if(jsonObj == null)
                            {
                                Debug.LogError("A quest status is not a JSON object");
                                return null; // -> discard null elements later
                            }
                            var qs = QuestStatus.CreateFromJsonDict(jsonObj);
                            if(qs == null)
                            {
                                Debug.LogError("A quest status is not a JSON object");
                            }
                            return qs;
                        })
                        .Where(s => s != null);
                        
                        callback(achievementsStatus, questList.ToArray(), null);
                    }
                    else
                    {
                        callback(null, null, _unexpectedResponseMessage);
                    }
                },
                (string errorMsg) =>
                {
                    callback(null, null, errorMsg);
                }
            );
        }

        /// <summary>
        /// Opponents are read through flagged-property deserialization of the opponents array; on
        /// error the callback receives null and the error text.
        /// </summary>
        public static void GetPvpOpponents(Action<PvpOpponentData[], string> callback)
        {
            if (callback == null)
            {
                throw new System.ArgumentNullException("callback");
            }

            SendRequest(
                new RequestArguments
                {
                    MethodName = "get_pvp_opponents"
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    var opponentsData = jsonDict.GetArrayValue("opponents");
                    var opponentsArray = opponentsData.DeserializeFlaggedPropertiesToArray<PvpOpponentData>(true, true);
                    callback(opponentsArray, null);
                },
                (string errorMsg) =>
                {
                    callback(null, errorMsg);
                }
            );
        }

        public static void ClaimUnlockedReward(ClaimableReward claimableReward, Action<Reward[], string> callback)
        {
            if (claimableReward == null)
            {
                throw new System.ArgumentNullException("callback");
            }
            // Always claims through the achievement route, using the reward's Achievement name.
            ClaimReward(RewardSource.Achievement, claimableReward.Achievement, callback);
        }

        /// <summary>
        /// achievementName is the achievement or quest name, depending on source. Received rewards
        /// go through RewardHandling before the callback runs, so the callback runs after they have
        /// been handled.
        /// </summary>
        public static void ClaimReward(RewardSource source, string achievementName, Action<Reward[], string> callback)
        {
            if(callback == null)
            {
                throw new System.ArgumentNullException("callback");
            }

            // The parameter key follows the source; for example, Achievement sends
            // achievement=<name>.
            var dict = new Dictionary<string, object>() { { (source == RewardSource.Achievement ? "achievement" : "quest"), achievementName } };

            var methodName = source == RewardSource.Achievement ? "claim_achievement_rewards" : "claim_quest_rewards";

            SendRequest(
                new RequestArguments()
                {
                    MethodName = methodName,
                    Parameters = dict
                }
                , (Dictionary<string, object> jsonDict) =>
                {
                    var rewardsData = jsonDict.GetArrayValue("receivedRewards");
                    if (rewardsData != null)
                    {
                        var rewards = rewardsData.DeserializeFlaggedPropertiesToArray<Reward>(true, true);
                        RewardHandling.HandleRewards(rewards);
                        callback(rewards, null);
                    }
                    else
                    {
                        callback(null, _unexpectedResponseMessage);
                    }
                }
                , (string errorMsg) =>
                {
                    callback(null, errorMsg);
                });
        }

        /// <summary>
        /// Validates a store receipt. Only a positive purchasedGems count counts as success, and
        /// the gems are then also added to the local PlayerInfo when one exists.
        /// </summary>
        public static void ValidateGemsPurchase(string receipt, Action<int, string> callback)
        {
            if(callback == null)
            {
                throw new System.ArgumentNullException("callback");
            }

            var dict = new Dictionary<string, object>() { { "receipt", receipt } };

            SendRequest(
                new RequestArguments()
                {
                    MethodName = "validate_gems_purchase",
                    Parameters = dict
                }
                , (Dictionary<string, object> jsonDict) =>
                {
                    var purchasedGems = jsonDict.GetIntValue("purchasedGems");
                    if (purchasedGems != null && purchasedGems > 0)
                    {
                        if(PlayerInfo != null)
                        {
                            PlayerInfo.EarnGems(purchasedGems.Value);
                        }
                        callback(purchasedGems.Value, null);
                    }
                    else
                    {
                        callback(0, _unexpectedResponseMessage);
                    }
                }
                , (string errorMsg) =>
                {
                    callback(0, errorMsg);
                });
        }

        /// <summary>
        /// Returns a pair of username and deck for each usable opponent. The reply must list at
        /// least two opponents; fewer is treated as an unexpected response.
        /// </summary>
        public static void GetMultiplayerOpponents(Action<KeyValuePair<string, PlayerCardLevel[]>[], string> callback)
        {
            if(callback == null)
            {
                throw new System.ArgumentNullException("callback");
            }
            SendRequest(
                new RequestArguments()
                {
                    MethodName = "get_multiplayer_opponents"
                }
                , (Dictionary<string, object> jsonDict) =>
                {
                    var opponentsData = jsonDict.GetArrayValue("multiplayerOpponents");
                    if (opponentsData != null && opponentsData.Count >= 2)
                    {
                        var opponentsArray = opponentsData.Select(o =>
                        {
                            // opponents only have two properties: "username", "deck" (array of 5 card instances)
                            var mpOpponent = o as Dictionary<string, object>;
                            string userName = mpOpponent.GetTypedValue<string>("username");
                            var deckData = mpOpponent.GetArrayValue("deck");

                            PlayerCardLevel[] deck = null;
                            if (userName != null && deckData != null)
                            {
                                // The deck keeps the length of the reply's deck array; a single
                                // bad card discards the whole deck, and the opponent is then
                                // filtered out below.
                                deck = new PlayerCardLevel[deckData.Count];
                                for (int i = 0; i < deckData.Count; i++)
                                {
                                    var deckCard = deckData[i] as Dictionary<string, object>;
                                    if (deckCard == null)
                                    {
                                        Debug.LogError("Invalid MP deck card data");
                                        deck = null;
                                        break;
                                    }

                                    var playerCard = PlayerCardLevel.CreateFromJsonDict(deckCard);
                                    if (playerCard == null)
                                    {
                                        Debug.LogError("Invalid MP player card: " + Tools.JsonSerialization.SerializeToJson(deckCard));
                                        deck = null;
                                        break;
                                    }
                                    deck[i] = playerCard;
                                }
                            }
                            else
                            {
                                Debug.LogError("Invalid MP data");
                            }
                            return new KeyValuePair<string, PlayerCardLevel[]>(userName, deck);
                        })
                        .Where(o => o.Value != null);
                        // Opponents whose deck was discarded or whose data was incomplete have a
                        // null Value and are removed before the callback, so the result can hold
                        // fewer than two entries.
                        callback(opponentsArray.ToArray(), null);
                    }
                    else
                    {
                        callback(null, _unexpectedResponseMessage);
                    }
                },
                (string errorMsg) =>
                {
                    callback(null, errorMsg);
                }
            );
        }

        #endregion

        #region private static methods/

        /// <summary>
        /// Reads all card definitions without waiting for login. The callback gets the valid cards
        /// and the version, or null cards and 0 on a transport error; malformed data gives null
        /// cards together with whatever version was present.
        /// </summary>
        private static IEnumerator DoReadGameCards(Action<Card[], int> callback, Dictionary<string, object> @params = null)
        {
            return SendRequestEnumerator(
                new RequestArguments
                {
                    MethodName = "get_all_cards",
                    NoCredentials = true,
                    Parameters = @params
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    Card[] cardList = null;
                    var rows = jsonDict.GetTypedValue<List<object>>("cards");
                    var version = jsonDict.GetIntValue("version");
                    // A cards array and an integer version are both required to build the list.
                    if (rows == null || !version.HasValue)
                    {
                        Debug.LogError("Invalid game cards data!");
                    }
                    else
                    {
                        var dbCards = new List<Card>();
                        foreach (var row in rows)
                        {
                            var cardJsonDict = row as Dictionary<string, object>;
                            if(cardJsonDict != null)
                            {
                                dbCards.Add(Card.CreateFromJsonDict(cardJsonDict));
                            }
                        }
                        // save only valid cards
                        cardList = dbCards.Where(c => c.IsValid).ToArray();
                        // Cards failing IsValid are dropped and their ids logged, as in "There
                        // were some invalid cards! -> 14,22".
                        if (cardList.Length != dbCards.Count)
                        {
                            Debug.LogError("There were some invalid cards! -> " + dbCards.Except(cardList).Select(c => c.Unid.ToString())
                                                                                  .Aggregate((aggr, s) => aggr += "," + s));
                        }
                    }

                    callback(cardList, version.HasValue ? version.Value : 0);
                },
                (string errorMsg) =>
                {
                    callback(null, 0);
                }
            );
        }

        /// <summary>
        /// minified picks between the two map endpoints, and no login is needed. The callback gets
        /// either a map or an error text, never both.
        /// </summary>
        private static IEnumerator DoGetMap(string mapName, Action<Map, string> callback, bool minified=true)
        {
            return SendRequestEnumerator(
                new RequestArguments
                {
                    MethodName = minified ? "new_get_map_min" : "new_get_map",
                    Parameters = new Dictionary<string, object>() { { "map_name", mapName } },
                    NoCredentials = true
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    Map map = Map.CreateFromJsonDict(jsonDict);
                    if (map != null)
                    {
                        callback(map, null);
                    }
                    else
                    {
                        callback(null, _unexpectedResponseMessage);
                    }
                },
                (string errorMsg) =>
                {
                    callback(null, errorMsg);
                }
            );
        }

        /// <summary>
        /// With explicit credentials, sends them in the parameters with the password hashed and
        /// marks the request credential-free, so it neither waits for login nor gets stored
        /// credentials from CreateRequest. Without them it is an ordinary credentialed request.
        /// PlayerInfo itself is updated by ProcessResponse; this method only checks the payload and
        /// stores the credentials.
        /// </summary>
        private static IEnumerator DoGetPlayerInfo(string emailOrUsername = null, string password = null, Action<string> optionalCallback = null)
        {
            Dictionary<string, object> dict = null;
            if (!string.IsNullOrEmpty(emailOrUsername) && !string.IsNullOrEmpty(password))
            {
                // Device details are sent only on this explicit login; platform and language then
                // take precedence over the defaults CreateRequest would add. is_login is sent as
                // "True", the text bool.ToString produces.
                dict = new Dictionary<string, object>()
                {
                    { "username", emailOrUsername },
                    { "password", HashPassword(password) },
                    { "platform", Application.platform },
                    { "device_model", SystemInfo.deviceModel },
                    { "operating_system", SystemInfo.operatingSystem },
                    { "language", Application.systemLanguage },
                    { "is_login", true.ToString() }
                };
            }

            return SendRequestEnumerator(
                new RequestArguments
                {
                    MethodName = "get_user_info",
                    Parameters = dict,
                    // this prevents the client from entering a seemingly infinite loop where SendRequestEnumerator
                    // would wait for login to complete, but the data used to log in would be fetched by said enumerator
                    NoCredentials = dict != null
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    var playerInfoData = jsonDict.GetDictionnaryValue("playerInfo");
                    if(playerInfoData == null)
                    {
                        playerInfoData = jsonDict.GetDictionnaryValue("info");
                    }
                    PlayerInfo info = null;

                    //Should never receive empty data
                    if (playerInfoData != null && playerInfoData.Count > 0)
                    {
                        info = PlayerInfo.CreateFromJsonDict(playerInfoData);
                    }

                    // Credentials are stored only after a successful parse, so a rejected login
                    // leaves the previously stored ones in place.
                    if(info != null && emailOrUsername != null && password != null)
                    {
                        EmailOrUsername = emailOrUsername;
                        Password = password;
                    }

                    if(optionalCallback != null)
                    {
                        optionalCallback(info == null ? _unexpectedResponseMessage : null);
                    }
                },
                (string errorMsg) =>
                {
                    if(optionalCallback != null)
                    {
                        optionalCallback(errorMsg);
                    }
                }
            );
        }

        /// <summary>
        /// The callback receives the key-to-text table for language, or null on a transport error.
        /// </summary>
        public static void GetAllLocalisedText(string language, Action<Dictionary<string, string>> callback)
        {
            StartCoroutineAlsoInEditor(DoGetAllLocalisedText(language, callback));
        }

        private static IEnumerator DoGetAllLocalisedText(string language, Action<Dictionary<string, string>> responseCallBack = null)
        {
            return SendRequestEnumerator(
                new RequestArguments
                {
                    MethodName = "get_all_localised_text",
                    Parameters = new Dictionary<string, object>() { { "language", language } },
                    NoCredentials = true
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    // When the reply lacks allLocalisedText, the method returns without invoking
                    // the callback.
                    if(jsonDict == null || jsonDict.GetDictionnaryValue("allLocalisedText") == null)
                    {
                        Debug.LogWarning("No language received!");
                        return;
                    }
                    //This is a dictionnary of the localised text (english/francais) with the key they're associated with as keys
                    //Why get this as a dictionnary and not build the entire thing on the server directly?
                    //Because this way we can add languages without updating the server.
                    var textDict = jsonDict.GetDictionnaryValue("allLocalisedText")
                                                .ToDictionary(k => k.Key, k => k.Value == null? string.Empty : k.Value.ToString());

                    // Null values became empty strings above, so every key in the table maps to
                    // text.
                    if(responseCallBack != null)
                    {
                        responseCallBack(textDict);
                    }
                },
                (string errorMsg) =>
                {
                    if(responseCallBack != null)
                    {
                        responseCallBack(null);
                    }
                    Debug.LogError("Could not load language from server.");
                }
            );
        }

        /// <summary>
        /// Builds the collection and deck from the reply and replaces PlayerCollection only when it
        /// differs from the current one. Explicit credentials behave as in DoGetPlayerInfo.
        /// </summary>
        private static IEnumerator DoReadAndStorePlayerCollectionAndDeck(string emailOrUsername = null, string password = null, Action<string> optionalCallback = null)
        {
            Dictionary<string, object> dict = null;
            if (!string.IsNullOrEmpty(emailOrUsername) && !string.IsNullOrEmpty(password))
            {
                dict = new Dictionary<string, object>()
                {
                    { "username", emailOrUsername },
                    { "password", HashPassword(password) }
                };
            }

            return SendRequestEnumerator(
                new RequestArguments
                {
                    MethodName = "get_collection_and_deck",
                    Parameters = dict,
                    // this prevents the client from entering a seemingly infinite loop where SendRequestEnumerator would wait for login
                    // to complete, but the data used to log in would be fetched by said enumerator
                    NoCredentials = dict != null
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    PlayerCollection collection = null;
                    List<object> cardList = jsonDict.GetTypedValue<List<object>>("collection");
                    List<object> deckCardList = jsonDict.GetTypedValue<List<object>>("deck");
                    if (cardList == null || deckCardList == null)
                    {
                        Debug.LogError("Invalid collection data!");
                    }
                    else
                    {
                        var playerCards = new List<PlayerCardLevel>();
                        foreach (var cardObject in cardList)
                        {
                            var cardDict = cardObject as Dictionary<string, object>;
                            if (cardDict == null)
                            {
                                Debug.LogError("Invalid player card data");
                                continue;
                            }
                            var playerCard = PlayerCardLevel.CreateFromJsonDict(cardDict);
                            if (playerCard == null)
                            {
                                var cardDataStr = Tools.JsonSerialization.SerializeToJson(cardDict);
                                Debug.LogError("Invalid player card: " + cardDataStr);
                                continue;
                            }
                            playerCards.Add(playerCard);
                        }

                        // Deck slots keep their positions: a bad entry leaves its slot null
                        // instead of shifting later cards, unlike the collection list, which
                        // simply skips bad entries.
                        var deckCards = new PlayerCardLevel[deckCardList.Count];
                        for (int i = 0; i < deckCardList.Count; i++)
                        {
                            var deckCardDict = deckCardList[i] as Dictionary<string, object>;
                            if (deckCardDict == null)
                            {
                                Debug.LogError("Invalid player deck card data");
                                continue;
                            }

                            var playerCard = PlayerCardLevel.CreateFromJsonDict(deckCardDict);
                            if (playerCard == null)
                            {
                                continue;
                            }
                            deckCards[i] = playerCard;
                        }

                        collection = new PlayerCollection(playerCards, deckCards);
                    }

                    if (collection != null)
                    {
                        // Comparing with IsSameAs keeps PlayerCollectionUpdated from firing on
                        // refreshes that return the same cards and deck.
                        bool somethingChanged = !collection.IsSameAs(PlayerCollection);
                        ReadOnlyCollection<PlayerCardLevel> cards = collection.Cards;
                        if (somethingChanged)
                        {
                            Debug.Log("=> Player collection udpdated: " + cards.Count + " valid cards -> " + (cards.Count > 0 ? cards.Select(c => c.LevelUnid.ToString()).Aggregate((aggr, s) => aggr += "," + s) : "(empty)") + " ; deck -> " + collection.TeamCards.Select(c => c == null ? "-" : c.ToString()).Aggregate((aggr, s) => aggr += "," + s));
                            PlayerCollection = collection;

                            if (PlayerCollectionUpdated != null)
                            {
                                PlayerCollectionUpdated();
                            }
                        }
                    }

                    if(optionalCallback != null)
                    {
                        // The callback reports success whenever a collection was built, even if it
                        // matched the current one.
                        optionalCallback(collection == null ? _unexpectedResponseMessage : null);
                    }
                },
                (string errorMsg) =>
                {
                    if(optionalCallback != null)
                    {
                        optionalCallback(errorMsg);
                    }
                }
            );
        }

        public static void GetShop(Action<Shop, string> callback)
        {
            // No login is needed; the callback gets a shop or an error text.
            StartCoroutineAlsoInEditor(DoGetShop(callback));
        }

        static IEnumerator DoGetShop(Action<Shop, string> callback)
        {
            return SendRequestEnumerator(
                new RequestArguments
                {
                    MethodName = "get_shop",
                    NoCredentials = true
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    Shop shop = Shop.CreateFromJsonDict(jsonDict);
                    if (shop != null)
                    {
                        callback(shop, null);
                    }
                    else
                    {
                        callback(null, _unexpectedResponseMessage);
                    }
                },
                (string errorMsg) =>
                {
                    callback(null, errorMsg);
                }
            );
        }

        /// <summary>
        /// GameConstantsData is replaced only when the read succeeded. The callback runs either way
        /// and carries no error, so callers must check GameConstantsData themselves.
        /// </summary>
        public static void RefreshGameConstants(Action optionnalCallback = null)
        {
            StartCoroutineAlsoInEditor(DoGetGameConstants((WelritraConstantsData welritraConstantsData, string error) => {
                if(error == null)
                {
                    GameConstantsData = welritraConstantsData;
                }
                if (optionnalCallback != null)
                {
                    optionnalCallback();
                }
            }));
        }

        static IEnumerator DoGetGameConstants(Action<WelritraConstantsData, string> callback)
        {
            return SendRequestEnumerator(
                new RequestArguments
                {
                    MethodName = "get_game_constants",
                    NoCredentials = true
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    WelritraConstantsData welritraConstantsData = WelritraConstantsData.CreateFromJsonDict(jsonDict);
                    if (welritraConstantsData != null)
                    {
                        callback(welritraConstantsData, null);
                    }
                    else
                    {
                        callback(null, _unexpectedResponseMessage);
                    }
                },
                (string errorMsg) =>
                {
                    callback(null, errorMsg);
                }
            );
        }

        /// <summary>
        /// Sends the offer name; offer must be non-null. App-store offers must come with a receipt,
        /// which is sent together with the transaction info. On success the received rewards are
        /// handled before succesCallback; every failure reaches failureCallback with a reason.
        /// </summary>
        public static void ShopPurchase(ShopOffer offer, Action succesCallback, Action<ShopPurchaseFailureReason> failureCallback,
            string iapReciept = null, string iapTransactionInfos = null)
        {
            var dict = new Dictionary<string, object>()
            {
                { "shop_item", offer.name }
            };

            //Additionnal info for verifying IAPs
            if (offer.offerType == ShopOfferType.AppPurchase)
            {
                if (string.IsNullOrEmpty(iapReciept))
                    throw new ArgumentNullException("Reciept needed to buy shop offer \"{0}\" of type InAppPurchase ", offer.name);

                dict.Add("receipt", iapReciept);
                dict.Add("iap_transaction_infos", iapTransactionInfos);
            }

            Debug.Log("ShopPurchase sent");

            SendRequest(
                new RequestArguments()
                {
                    MethodName = "shop_purchase",
                    Parameters = dict
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    Debug.Log("ShopPurchase success");

                    var responseString = jsonDict.GetTypedValue<string>("message");
                    // A reply with message "failure" is a refusal delivered as a successful HTTP
                    // reply, so it is decided here rather than in the error callback.
                    if (responseString == "failure")
                    {
                        var reason = jsonDict.GetTypedValue<string>("reason");
                        var failureReason = (reason == "NotEnoughResourceException"
                                            ? ShopPurchaseFailureReason.NotEnoughResource
                                            : ShopPurchaseFailureReason.Error);
                        if (failureReason == ShopPurchaseFailureReason.Error)
                        {
                            Debug.LogError("There was an error processing the purchase: " + reason);
                        }
                        failureCallback(failureReason);
                    }
                    else
                    {
                        var rewardsData = jsonDict.GetArrayValue("rewards");
                        if (rewardsData != null)
                        {
                            var rewards = rewardsData.DeserializeFlaggedPropertiesToArray<Reward>(true, true);
                            RewardHandling.HandleRewards(rewards);
                            succesCallback();
                        }
                        else
                        {
                            Debug.LogError(_unexpectedResponseMessage);
                            failureCallback(ShopPurchaseFailureReason.UnexeptedResponse);
                        }
                    }
                }
                , (string errorMsg) =>
                {
                    // Transport and server errors are also shown to the player as a popup before
                    // the failure callback runs.
                    Debug.LogError("ShopPurchase error");
                    
                    PopupMessageManager.NewInfoPopup(errorMsg, false);
                    failureCallback(ShopPurchaseFailureReason.Error);
                });
        }

        /// <summary>
        /// No callback is taken: rewards in the reply are applied, and errors are only shown as a
        /// popup. The reply is expected to contain a rewards array.
        /// </summary>
        public static void ViewedAd(AdUserAction userAction)
        {
            var dict = new Dictionary<string, object>()
            {
                { "ad_user_action", userAction },
            };
            var request = new RequestArguments()
            {
                MethodName = "viewed_ad",
                Parameters = dict,
            };
            SendRequest(
                request,
                (Dictionary<string, object> jsonDict) =>
                {
                    var rewardsData = jsonDict.GetArrayValue("rewards");
                    var rewards = rewardsData.DeserializeFlaggedPropertiesToArray<Reward>(true, true);
                    RewardHandling.HandleRewards(rewards);
                },
                (string errorMsg) =>
                {
                    PopupMessageManager.NewInfoPopup(errorMsg, false);
                });
        }

        /// <summary>
        /// failureCallback is used directly as the error callback, so it receives the raw error
        /// text; the success path ignores the reply body.
        /// </summary>
        public static void LinkWallet(string address, string signedMessage, Action successCallback, Action<string> failureCallback)
        {
            var dict = new Dictionary<string, object>()
            {
                { "wallet_address", address },
                {"signed_message", signedMessage }
            };
            SendRequest(
                new RequestArguments()
                {
                    MethodName = "link_wallet",
                    Parameters = dict,
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    successCallback();
                },
                failureCallback);
        }

        /// <summary>
        /// Passes an empty parameter set. The message to sign is read from messageToSign with a
        /// direct cast, so the reply must contain it as text.
        /// </summary>
        public static void GetWalletMessage(Action<string> successCallback, Action<string> failureCallback)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            SendRequest(
                new RequestArguments()
                {
                    MethodName = "get_wallet_message",
                    Parameters = dict,
                },
                (Dictionary<string, object> jsonDict) =>
                {
                    string message = (string)jsonDict["messageToSign"];
                    successCallback(message);
                },
                failureCallback);
        }

        #endregion

        #region private methods/
        
        /// <summary>
        /// Only requests with responseReceived set are resent, with their original callbacks. A
        /// request stays in the list after its reply mainly when SendRequestEnumerator showed a
        /// connection popup instead of calling back; requests still in flight are left alone.
        /// </summary>
        public static void ResendRequests()
        {
            ServerRequest[] requests = ServerRequests.ToArray();
            for (int i = 0; i < requests.Length; i++)
            {
                // don't resend requests failed because of bad connection
                if (requests[i].responseReceived)
                {
                    // Removing before resending matters, because SendRequestEnumerator registers a
                    // new entry for the retry.
                    ServerRequests.Remove(requests[i]);

                    SendRequest(requests[i].RequestArgs, requests[i].SuccessCallback, requests[i].ErrorCallback);
                }
            }
        }

        /// <summary>
        /// Starts the request coroutine; nothing runs outside play mode.
        /// </summary>
        private static void SendRequest(RequestArguments requestArgs, Action<Dictionary<string, object>> successCallback, Action<string> errorCallback)
        {
            StartCoroutineAlsoInEditor(SendRequestEnumerator(requestArgs, successCallback, errorCallback));
        }

        /// <summary>
        /// Request lifecycle: register in ServerRequests, wait for login unless NoCredentials is
        /// set, post the form and classify the outcome. Then either take the error path, or run
        /// ProcessResponse, the success callback and ActionManager dispatch, in that order. At most
        /// one of the two callbacks runs, and neither runs when a connection popup is shown
        /// instead.
        /// </summary>
        private static IEnumerator SendRequestEnumerator(RequestArguments requestArgs, Action<Dictionary<string, object>> successCallback, Action<string> errorCallback)
        {
            ServerRequest req = new ServerRequest(requestArgs, successCallback, errorCallback);
            ServerRequests.Add(req);

            // NoCredentials only skips this wait and the logged-in check in CreateRequest; stored
            // credentials are still attached unless the parameters already carry username or
            // password.
            if (!requestArgs.NoCredentials)
            {
                IEnumerator loginWatcher = WaitForLogin();
                // WaitForLogin is stepped by hand so this coroutine keeps control. Each step is
                // one frame, and a warning is logged on every frame spent waiting.
                while (loginWatcher.MoveNext())
                {
                    Debug.LogWarningFormat("A request to api method {0} is waiting for login", requestArgs.MethodName);
                    yield return null;
                }
            }

            // A null request means CreateRequest still found no credentials after the wait ended.
            WWW request = CreateRequest(requestArgs);
            while (request != null && !request.isDone)
            {
                yield return null;
            }

            // Set before classification, so ResendRequests can tell answered requests from those
            // still waiting.
            req.responseReceived = true;

            string errorMsg = null;
            Dictionary<string, object> jsonDict = null;
            if(request == null)
            {
                errorMsg = "Not logged in";
            }
            else if(request.error != null && request.error != string.Empty)
            {
                errorMsg = request.error;

                // When the device reports no connectivity, the raw transport error is replaced by
                // the localized connection message.
                if(!ConnectionWatcher.IsInternetReachable)
                {
                    errorMsg = Localisation.GetLocalisedConnexionErrorMsg();
                }
            }
            else
            {
                var responseText = request.text;
                Debug.Log(requestArgs.MethodName + " -> " + responseText);
                // A body that is not a JSON object is an error. An object with an "error" key is a
                // server-reported error, whose text is passed on, or a generic message when it is
                // empty or not text.
                jsonDict = Tools.JsonSerialization.DeserializeJson(responseText) as Dictionary<string, object>;
                if (jsonDict == null)
                {
                    errorMsg = "Invalid response data ->" + request.text;
                }
                else
                {
                    object serverError;
                    if (jsonDict.TryGetValue("error", out serverError))
                    {
                        errorMsg = serverError as string;
                        if (string.IsNullOrEmpty(errorMsg))
                        {
                            errorMsg = "Unknown response data error ->" + request.text;
                        }
                    }
                }
            }

            if(errorMsg != null)
            {
                // Any message containing a known connection-failure fragment collapses to
                // CONNEXION_ERROR, so callers can test for one code.
                foreach(string err in ConnectionWatcher.PossibleConnexionErrors)
                {
                    if(errorMsg.Contains(err))
                    {
                        errorMsg = "CONNEXION_ERROR";
                        break;
                    }
                }
                Debug.LogError(requestArgs.MethodName + " error: " + errorMsg);
                // When offline with a popup displayer present, the player sees the connection
                // popup and the error callback is skipped; the request stays in ServerRequests for
                // ResendRequests.
                if (!ConnectionWatcher.IsInternetReachable && FindObjectOfType<PopupDisplayer>() != null)
                {
                    FindObjectOfType<PopupDisplayer>().NewConnexionIssuePopup();
                }
                else
                {
                    errorCallback(errorMsg);
                    ServerRequests.Remove(req);
                }
            }
            else
            {
                // ProcessResponse runs first, so success callbacks already see the updated
                // PlayerInfo. An exception from successCallback ends the coroutine before dispatch
                // and removal, leaving the entry in ServerRequests with responseReceived set.
                ProcessResponse(jsonDict);
                successCallback(jsonDict);
                ActionManager.ProcessAndDispatchResponseToActions(jsonDict);
                ServerRequests.Remove(req);
            }
        }

        /// <summary>
        /// Yields one frame at a time until credentials are stored or 30 seconds of level time have
        /// passed. It finishes either way, so callers must check IsLoggedIn afterwards.
        /// </summary>
        public static IEnumerator WaitForLogin()
        {
            float startTime = Time.timeSinceLevelLoad;
            while (!IsLoggedIn && Time.timeSinceLevelLoad - startTime < _waitForLoginTimeout)
            {
                yield return null;
            }

            if (!IsLoggedIn)
            {
                Debug.LogError("Waiting for login aborted because it's taking too long");
            }
        }

        /// <summary>
        /// Runs on every successful reply before the caller's callback: merges player info, queues
        /// auto-claimed achievement rewards and hands any data object to the response processors.
        /// </summary>
        internal static void ProcessResponse(Dictionary<string, object> jsonDict)
        {
            // player info is sent with every reply. This is our way to avoid cheating in game logic.
            var playerInfoData = jsonDict.GetDictionnaryValue("playerInfo");
            if (playerInfoData == null)
            {
                playerInfoData = jsonDict.GetDictionnaryValue("info");
            }
            PlayerInfo info = null;

            //Should never receive empty data
            if (playerInfoData != null && playerInfoData.Count > 0)
            {
                info = PlayerInfo.CreateFromJsonDict(playerInfoData);
            }

            if (info != null)
            {
                // The first player info becomes the shared instance; later ones are copied member
                // by member into it, so objects holding the old reference see the update.
                if (PlayerInfo == null)
                {
                    PlayerInfo = info;
                }
                else
                {
                    info.MemberwiseCopyTo(PlayerInfo);
                }
                Debug.Log("=> player info: " + info);

                //Inform everyone
                if (PlayerInfoUpdated != null)
                {
                    PlayerInfoUpdated();
                }
            }

            // check if player has earned some achievemnts
            var autoClaimedRewards = jsonDict.GetArrayValue("autoClaimedAchievementsRewards");
            // Every reward in the array is enqueued before the single NewAutoClaimedReward
            // notification.
            if (autoClaimedRewards != null && _autoClaimedRewards != null)
            {
                ClaimableReward[] achievementRewards = autoClaimedRewards.DeserializeFlaggedPropertiesToArray<ClaimableReward>(true, true);
                if (achievementRewards != null && achievementRewards.Length > 0)
                {
                    foreach (var claimableReward in achievementRewards)
                    {
                        _autoClaimedRewards.Enqueue(claimableReward);
                    }

                    if (NewAutoClaimedReward != null)
                    {
                        NewAutoClaimedReward();
                    }
                }
            }

            var data = jsonDict.GetDictionnaryValue("data");
            if (data != null)
            {
                // Initialize processors list, and then process and dispatch data to the corresponding processors
                IResponseProcessor[] processors = new IResponseProcessor[]
                {
                    new ServerStatusProcessor(),
                    new RedirectionProcessor(),
                };

                // Processors are created fresh for each reply and run in list order, server status
                // before redirection.
                foreach (var processor in processors)
                {
                    processor.Process(data);
                }
            }
        }

        /// <summary>
        /// Builds the POST form from the parameters as text, the credentials, client and device
        /// fields, and a SHA-1 hash over most of them. Returns null when credentials are needed but
        /// missing. Parameters must not use the keys client_version, os_version, unique_identifier
        /// or hash, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        internal static WWW CreateRequest(RequestArguments requestArgs)
        {
            var metaValues = new Dictionary<string, string>();
            if (requestArgs.Parameters != null && requestArgs.Parameters.Count > 0)
            {
                foreach (var kv in requestArgs.Parameters)
                {
                    // Entries with an empty key or a null value are dropped, and the rest are sent
                    // as their ToString text.
                    if (!string.IsNullOrEmpty(kv.Key) && kv.Value != null)
                    {
                        metaValues.Add(kv.Key, kv.Value.ToString());
                    }
                }
            }
            if(DevAssets)
            {
                metaValues.Add("dev_assets", "1");
            }

            if (!requestArgs.NoCredentials && !IsLoggedIn)
            {
                Debug.LogError("Not logged in!");
                return null;
            }

            // Stored credentials are added only when the parameters carry neither username nor
            // password, so explicit login credentials win. The stored password is hashed before it
            // is sent.
            if(!metaValues.ContainsKey("username") && !metaValues.ContainsKey("password"))
            {
                metaValues.Add("username", EmailOrUsername);
                metaValues.Add("password", HashPassword(Password));
            }

            metaValues.Add("client_version", GameConstants.ClientVersion.ToString());
            // platform, publisher and language fall back to device or game defaults only when the
            // caller did not set them.
            if (!metaValues.ContainsKey("platform"))
            {
                metaValues.Add("platform", Application.platform.ToString());
            }
            metaValues.Add("os_version", SystemInfo.operatingSystem);
            if(!metaValues.ContainsKey("publisher"))
            {
                metaValues.Add("publisher", GameSettings.GameConstants.Publisher.ToString());
            }
            if (!metaValues.ContainsKey("language"))
            {
                metaValues.Add("language", Localisation.Language);
            }
            metaValues.Add("unique_identifier", SystemInfo.deviceUniqueIdentifier);

            // from here metaValues is a POST query string: param=value&[...]
            string postStringParams = string.Empty;
            if (metaValues.Count > 0)
            {
                // This query string is only used for the log line; any key containing "password"
                // is masked.
                postStringParams = metaValues.Select(kv => kv.Key + "=" + (kv.Key.Contains("password") ? "***" : kv.Value))
                                              .Aggregate((aggr, s) => aggr += "&" + s);

                // the hash operation is always done on the same parameters
                string[] ignoredParams = new string[] { "platform", "os_version", "publisher" };
                // The hash covers the method name and every field except platform, os_version and
                // publisher, in the dictionary's enumeration order and with real rather than
                // masked values. For set_deck the input starts
                // "?set_deck&owned_card_ids=[3,7]&username=..." and ends with a fixed suffix.
                string hashParams = requestArgs.MethodName + "&" + metaValues.Where(kv => !ignoredParams.Contains(kv.Key))
                                                                               .Select(kv => kv.Key + "=" + kv.Value)
                                                                               .Aggregate((aggr, s) => aggr += "&" + s);
                // The hash field is added after hashing, so it is not part of its own input, but
                // it is sent with the form.
                metaValues.Add("hash", Sha1.ComputeHash("?" + hashParams + "REQUEST_HASH_SECRET"));
            }

            // With the default new-style API, each method has its own URL, such as the base
            // followed by "set_deck".
            var serverUrl = _oldStyleApi ? ServerUrl : ServerUrl + requestArgs.MethodName;
            Debug.Log("Sending request: " + serverUrl + " -> " + requestArgs.MethodName + (postStringParams.Length > 0 ? "&" + postStringParams : string.Empty));
            WWWForm form = new WWWForm();
            // The method name is sent twice: as a field named after itself with value 1, and as
            // the action field.
            form.AddField(requestArgs.MethodName, 1);
            form.AddField("action", requestArgs.MethodName);
            foreach (var kv in metaValues)
            {
                form.AddField(kv.Key, kv.Value);
            }
            return new WWW(serverUrl, form);
        }

        /// <summary>
        /// Despite its name, starts the coroutine only while the application is playing; in edit
        /// mode the coroutine is dropped and its callbacks never run.
        /// </summary>
        public static void StartCoroutineAlsoInEditor(IEnumerator coroutine)
        {
            if (Application.isPlaying)
            {
                Instance.StartCoroutine(coroutine);
            }
        }

        /// <summary>
        /// On a non-empty result, rebuilds both lookup tables from scratch, so cards missing from
        /// the new list disappear. An empty or failed read keeps the previous tables and version.
        /// callback runs in every case.
        /// </summary>
        public static void UpdateGameCards(Action callback = null)
        {
            StartCoroutineAlsoInEditor(DoReadGameCards((Card[] cards, int version) =>{
                if (cards == null || cards.Length == 0)
                {
                    Debug.LogError("Got an empty set of cards when playing level");
                }
                else
                {
                    GameCardsVersion = version;
                    _allCards = new Dictionary<int, Card>();
                    _allCardLevels = new Dictionary<int, CardLevel>();
                    foreach (var card in cards)
                    {
                        // Indexer assignment rather than Add lets a duplicate id overwrite instead
                        // of throwing; the last card or level with a given id wins.
                        _allCards[card.Unid] = card;
                        foreach (var cardLevel in card.Levels)
                        {
                            _allCardLevels[cardLevel.Unid] = cardLevel;
                        }
                    }

                    if (GameCardsUpdated != null)
                    {
                        GameCardsUpdated();
                    }
                }
                if (callback != null)
                {
                    callback();
                }
            }));
        }

        private static int SafeGetInstanceId(PlayerCardLevel playerCardLevel)
        {
            // Null cards map to id 0.
            return playerCardLevel == null ? 0 : playerCardLevel.InstanceId;
        }

        /// <summary>
        /// Salted SHA-1 through Tools.Sha1. CreateRequest and the explicit-login methods send the
        /// password only in this form.
        /// </summary>
        public static string HashPassword(string password)
        {
            return Tools.Sha1.ComputeHash(password, "PASSWORD_SALT_PLACEHOLDER", true);
        }

        /// <summary>
        /// Each character becomes one 16-bit value stored low byte first, and the byte array is
        /// Base64-encoded, so the output length depends only on the input length. For levelToken 1
        /// and index 0, multiplier is 426 and xorArg is 20, so '{' (123) encodes to 123*20+426 =
        /// 2886, stored as bytes 70 and 11.
        /// </summary>
        private static string EncodePlayData(string playDataStr, int levelToken)
        {
            var outData = new byte[playDataStr.Length * 2];
            // Simple trans-substitution for the play data.
            for (int i = 0; i < playDataStr.Length; ++i)
            {
                ushort multiplier = (ushort)(levelToken * (137 * i + 426) & 32767);
                ushort xorArg = (ushort)(levelToken * (465 * i + 916) & 127);
                // Forcing 1 when the mask gives 0 keeps the character from being multiplied away.
                if (xorArg == 0)
                    xorArg = 1;
                // The ushort cast wraps the result modulo 65536.
                ushort encoded = (ushort)(playDataStr[i] * xorArg + multiplier);
                outData[i * 2] = (byte)(encoded % 256);
                outData[i * 2 + 1] = (byte)((encoded >> 8) % 256);
            }
            return Convert.ToBase64String(outData);
        }

        /// <summary>
        /// Runs for the component's lifetime. Every 300 seconds it refreshes player info, but only
        /// while the active scene is named Main and credentials are stored; the first refresh comes
        /// 300 seconds after Start.
        /// </summary>
        private IEnumerator AutoRefreshPlayerInfo()
        {
            while (true)
            {
                yield return new WaitForSeconds(300.0f);

                UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
                if(scene.name == "Main" && IsLoggedIn)
                {
                    RefreshPlayerInfo();
                }
            }
        }

        /// <summary>
        /// When scout resources refill, player info is fetched again. PlayerInfoUpdated is a static
        /// event, so this subscription outlives scene changes. It is raised only after
        /// ProcessResponse has set PlayerInfo, which keeps the CreationTime read from meeting null.
        /// </summary>
        private void Start()
        {
            StartCoroutine(AutoRefreshPlayerInfo());

            ScoutWatcher = new AutoRefillResourceWatcher(this);
            ScoutWatcher.onRefill += delegate {
                RefreshPlayerInfo();
            };

            PlayerInfoUpdated += delegate {
                ScoutWatcher.UpdateValues(PlayerInfo.CreationTime);
            };
        }

        #endregion

        #region Profiler
        /// <summary>
        /// Returns the X-Debug-Token-Link response header when present, else null.
        /// </summary>
        public static string GetSymfonyProfilerLink(WWW request)
        {
            if (request.responseHeaders.ContainsKey("X-Debug-Token-Link"))
                return request.responseHeaders["X-Debug-Token-Link"];

            return null;
        }

        /// <summary>
        /// Reads the status line that WWW exposes under the STATUS header. Returns 0 and logs an
        /// error when the headers or the status line are missing.
        /// </summary>
        public static int GetResponseCode(WWW request)
        {
            int code = 0;
            if (request.responseHeaders == null)
            {
                Debug.LogError("no response headers.");
            }
            else if (!request.responseHeaders.ContainsKey("STATUS"))
            {
                Debug.LogError("response headers has no STATUS.");
            }
            else
            {
                code = ParseResponseCode(request.responseHeaders["STATUS"]);
            }

            return code;
        }

        /// <summary>
        /// Takes the second space-separated token as the code and needs at least three tokens:
        /// "HTTP/1.1 200 OK" gives 200, while "HTTP/1.1 200" gives 0. A non-numeric code also
        /// yields 0, since TryParse sets code to 0 on failure.
        /// </summary>
        public static int ParseResponseCode(string statusLine)
        {
            int code = 0;

            string[] components = statusLine.Split(' ');
            if (components.Length < 3)
                Debug.LogError("invalid response status: " + statusLine);
            else if (!int.TryParse(components[1], out code))
                Debug.LogError("invalid response code: " + components[1]);

            return code;
        }
        #endregion
    }
}
