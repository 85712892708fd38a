/*
 * Runs a scene-wide popup manager: popups are cloned from prefabs, stacked so only the top one is
 * active, and shown over a fading background that blocks clicks while the game is paused. Requests
 * for achievement, quest, starter-quest and server-notification popups are kept in static queues.
 * They are filled from server status callbacks or public register calls. Update drains them one
 * per frame, and only when no blocking popup is open. Closing marks a popup closed and sends hide
 * events. Closed entries are then popped until an open one can be shown again, or the background
 * fades out and the game resumes.
 */
using TutorialManager = WelriTra.Tutorial.TutorialManager;
using TutorialPlayer = WelriTra.Tutorial.TutorialPlayer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using WelriTra;
using WelriTra.Data;

public class PopupDisplayer : MonoBehaviour
{
    /// <summary>
    /// Searches the scene on every access and yields null when no displayer exists, so callers pay
    /// a lookup each time and should not assume one is present.
    /// </summary>
    public static PopupDisplayer Instance
    {
        get
        {
            return GameObject.FindObjectOfType<PopupDisplayer>();
        }
    }

    public PopupCurrencyReward CurrencyRewardPopup
    {
        get
        {
            return _currencyRewardPopup;
        }
    }

    public DialogPopup  QuitPopup
    {
        get
        {
            return _quitPopup;
        }
    }

    public LinkWalletMenuPopup LinkWalletMenuPopup
    {
        get
        {
            return _linkWalletMenuPopup;
        }
    }

    public LinkWalletRequestPopup LinkWalletRequestPopup
    {
        get
        {
            return _linkWalletRequestPopup;
        }
    }

    public SummonPopup SummonPopup
    {
        get
        {
            return _summonPopup;
        }
    }

    public NotifPermissionPopup NotifPermisssionPopup
    {
        get
        {
            return _notifPermissionPopup;
        }
    }

    public bool IsDisplayingPopup
    {
        get { return _popupsStack.Count > 0; }
    }

    /// <summary>
    /// The top entry can still be a popup marked closed. This happens when it was closed after
    /// another popup was pushed above it, until ShowOnTop reaches and removes it.
    /// </summary>
    public Popup CurrentPopup
    {
        get
        {
            if (_popupsStack.Count > 0)
            {
                return _popupsStack.Peek();
            }
            return null;
        }
    }

    /// <summary>
    /// Static, so these records outlive any displayer instance and scene change. An achievement
    /// kind or quest objective added here is never queued again by the server check in this
    /// process.
    /// </summary>
    public static List<AchievementKind> AchievementPopupDisplayed = new List<AchievementKind>();
    public static List<QuestObjective> QuestPopupDisplayed = new List<QuestObjective>();

    /// <summary>
    /// Empties the static achievement, quest and starter-quest queues and this instance's stack.
    /// The notification queue and the two displayed lists are left as they are.
    /// </summary>
    public void ClearPopupQueues()
    {
        _achievPopupRequestQueue.Clear();
        _questPopupRequestQueue.Clear();
        _starterQuestPopupRequestQueue.Clear();
        _popupsStack.Clear();
    }

    void Start()
    {
        // Every player-info update from the server reruns the check. OnDestroy removes the handler
        // so a destroyed displayer is not called.
        ServerConnection.PlayerInfoUpdated += CheckAchievementsAndQuestsStatuses;

        // The flag is static, so the first check runs once per process. Displayers created later
        // rely on the update event instead.
        if (!_hasCheckedAchievementsAndQuests)
        {
            CheckAchievementsAndQuestsStatuses();
        }
    }

    void OnDestroy()
    {
        ServerConnection.PlayerInfoUpdated -= CheckAchievementsAndQuestsStatuses;
    }

    void Update()
    {
        // At most one popup is opened per frame. Priority goes starter quest, then quest, then
        // achievement, then notification, so a notification waits until the other three queues are
        // empty.
        if (_starterQuestPopupRequestQueue.Count > 0 || _achievPopupRequestQueue.Count > 0 || _questPopupRequestQueue.Count > 0 || _notificationRequestQueue.Count > 0)
        {
            if (CanDispalyAchievementOrQuest())
            {
                if (_starterQuestPopupRequestQueue.Count > 0)
                {
                    CallNextStarterQuestPopup();
                }
                else if (_questPopupRequestQueue.Count > 0)
                {
                    CallNextQuestPopup();
                }
                else if (_achievPopupRequestQueue.Count > 0)
                {
                    CallNextAchievementPopup();
                }
                else if (_notificationRequestQueue.Count > 0)
                {
                    CallNextNotificationPopup();
                }
            }
        }
    }

    bool CanDispalyAchievementOrQuest()
    {
        // Campaign panels and popups already marked closed do not block. Any other popup in the
        // stack does, as does being in a scene other than "Main", so queued requests simply wait.
        bool hasBlockingPopup = _popupsStack.Where(popup => !(popup is CampaignPanel) && !popup.closed).Count() > 0;
        return (!hasBlockingPopup && SceneManager.GetActiveScene().name == "Main");
    }

    void CheckAchievementsAndQuestsStatuses()
    {
        _hasCheckedAchievementsAndQuests = true;

        // The server is only asked when player info is loaded and reports at least one pending
        // claimable.
        if (ServerConnection.PlayerInfo != null && ServerConnection.PlayerInfo.PendingClaimables > 0)
        {
            ServerConnection.GetAchievementsAndQuestsStatuses(RegisterAchievementOrQuestPopup);
        }
    }

    void RegisterAchievementOrQuestPopup(AchievementsStatus achievStatus, QuestStatus[] questsStatuses, string errorMsg = null)
    {
        // An error message is shown, but any statuses passed along with it are still processed
        // below.
        if (errorMsg != null)
        {
            PopupMessageManager.ShowPopupMessage(errorMsg);
        }

        if (achievStatus != null)
        {
            // Each enum value is mapped to its field in the status. A value with no case leaves
            // progress null, so it is logged and skipped.
            foreach (AchievementKind kind in Enum.GetValues(typeof(AchievementKind)))
            {
                bool starterQuestFinished = false;
                AchievementProgressClaimable progress = null;

                switch (kind)
                {
                    case AchievementKind.Askian:
                        progress = achievStatus.AskianAchievement;
                        break;
                    case AchievementKind.MountainMiners:
                        progress = achievStatus.MountainMinersAchievement;
                        break;
                    case AchievementKind.TownsOfTrade:
                        progress = achievStatus.TownsOfTradeAchievement;
                        break;
                    case AchievementKind.MechAndMagic:
                        progress = achievStatus.MechAndMagicAchievement;
                        break;
                    case AchievementKind.CompleteFirstTwoLevels:
                        progress = achievStatus.CompleteFirstTwoLevelsAchievement;
                        // The three starter-quest kinds go to the starter queue instead of the
                        // achievement queue. They are not added to AchievementPopupDisplayed.
                        starterQuestFinished = true;
                        break;
                    case AchievementKind.CompleteFirstFourLevels:
                        progress = achievStatus.CompleteFirstFourLevelsAchievement;
                        starterQuestFinished = true;
                        break;
                    case AchievementKind.UpgradeCard:
                        progress = achievStatus.UpgradeCardAchievement;
                        starterQuestFinished = true;
                        break;
                    case AchievementKind.Quests:
                        progress = achievStatus.QuestsAchievement;
                        break;
                    case AchievementKind.Crystallize:
                        progress = achievStatus.CrystallizeAchievement;
                        break;
                    case AchievementKind.Fusion:
                        progress = achievStatus.FusionAchievement;
                        break;
                    case AchievementKind.Lair:
                        progress = achievStatus.LairAchievement;
                        break;
                    case AchievementKind.Blockchain:
                        progress = achievStatus.BlockchainAchievement;
                        break;

                    default:
                        Debug.LogWarning("Unsupported achievement kind: " + kind);
                        break;
                }

                // A kind qualifies only when it has pending rewards and was not already queued by
                // an earlier check.
                if (progress != null && progress.PendingRewards != null && !AchievementPopupDisplayed.Contains(kind))
                {
                    if (!starterQuestFinished)
                    {
                        AchievementPopupDisplayed.Add(kind);
                        _achievPopupRequestQueue.Enqueue(new AchievPopupRequest(kind, progress, autoPopup: true));
                    }
                    else if (_starterQuestPopupRequestQueue.FirstOrDefault(r => r.Kind == kind) == null)
                    {
                        // Starter requests are deduplicated only against what is currently in the
                        // starter queue, by kind.
                        _starterQuestPopupRequestQueue.Enqueue(new StarterQuestPopupRequest(achievStatus, progress, kind));
                    }
                }
            }
        }

        if (questsStatuses != null)
        {
            foreach (QuestStatus questStatus in questsStatuses)
            {
                // A quest qualifies when it is flagged claimable and its points have reached the
                // current limit. For example, a limit of 10 with 12 points qualifies, while 9
                // points does not.
                bool isQuestClaimable = questStatus.Claimable && questStatus.CurrentLimit <= questStatus.Points;

                if (isQuestClaimable && !QuestPopupDisplayed.Contains(questStatus.Objective))
                {
                    QuestPopupDisplayed.Add(questStatus.Objective);
                    _questPopupRequestQueue.Enqueue(questStatus);
                }
            }
        }
    }

    /// <summary>
    /// No duplicate check here, and AutoPopup stays false, unlike requests queued from server
    /// statuses.
    /// </summary>
    public void RegisterAchievementPopup(AchievementKind kind, AchievementProgressClaimable progress)
    {
        _achievPopupRequestQueue.Enqueue(new AchievPopupRequest(kind, progress));
    }

    public void RegisterStarterQuestPopup(AchievementsStatus status, AchievementProgressClaimable progress)
    {
        // The kind is derived from the status and progress so the starter queue can be
        // deduplicated by kind later.
        AchievementKind kind = StarterQuests.GetKind(status, progress);
        _starterQuestPopupRequestQueue.Enqueue(new StarterQuestPopupRequest(status, progress, kind));
    }

    public void RegisterQuestPopup(QuestStatus questStatus)
    {
        _questPopupRequestQueue.Enqueue(questStatus);
    }

    public void RegisterNotificationPopup(ServerNotification notification)
    {
        _notificationRequestQueue.Enqueue(notification);
    }

    void CallNextAchievementPopup()
    {
        AchievPopupRequest request = _achievPopupRequestQueue.Dequeue();
        AchievementInfoPopup popup = DisplayNewPopup<AchievementInfoPopup>(_achievementPopupPrefab);
        popup.RefreshInfo(request.AchievKind, request.AchievProgress, request.AutoPopup);
    }

    void CallNextStarterQuestPopup()
    {
        // The request is only peeked, so it stays in the queue while its panel is open. The panel
        // itself blocks further dequeuing in Update.
        StarterQuestPopupRequest starterQuestPopupResquest = _starterQuestPopupRequestQueue.Peek();
        QuestPanel starterQuestPanel = DisplayNewPopup<QuestPanel>(_questPopupPrefab);
        starterQuestPanel.RefreshStarterQuest(starterQuestPopupResquest.Status, starterQuestPopupResquest.Progress);
        // Removes the request when the panel closes. The count check guards against the queue
        // having been cleared meanwhile, for example by ClearPopupQueues.
        starterQuestPanel.OnCloseCallback.AddListener(() => { if (_starterQuestPopupRequestQueue.Count > 0) _starterQuestPopupRequestQueue.Dequeue(); });
    }

    void CallNextQuestPopup()
    {
        QuestStatus questStatus  = _questPopupRequestQueue.Dequeue();
        QuestPanel questPanel = DisplayNewPopup<QuestPanel>(_questPopupPrefab);
        questPanel.Refresh(questStatus);
    }

    void CallNextNotificationPopup()
    {
        ServerNotification notification = _notificationRequestQueue.Dequeue();
        PopupServerNotification popup = DisplayNewPopup<PopupServerNotification>(_notificationPopupPrefab);
        popup.PrepareAndShowPopup(notification);
    }

    public void Message(string messageKey)
    {
        PopupMessageManager.ShowPopupMessage(Localisation.GetFormattedText(messageKey));
    }

    public void NewConnexionIssuePopup()
    {
        // The flag keeps at most one connection-issue popup open at a time. It is reset only by
        // that popup's close callback.
        if (_checkingConnexionIssue)
        {
            Debug.LogWarning("Already checking connexion issue, no need for new popup.");
            return;
        }

        _checkingConnexionIssue = true;
        PopupConnexionIssue popup = DisplayNewPopup<PopupConnexionIssue>(_connectionErrorPopup);
        popup.Message = Localisation.GetFormattedText("error_check_internet_connexion");
        popup.OnCloseCallback.AddListener(() => { _checkingConnexionIssue = false; });
    }

    bool _checkingConnexionIssue = false;
    
    public PopupInfo NewInfoPopup(string message, Action callback = null, bool isError = false)
    {
        // Both prefabs are PopupInfo, so the error flag only picks which prefab gets cloned.
        PopupInfo popup = DisplayNewPopup(isError? _errorPopup : _messagePopup);
        popup.Message = message;
        popup.Callback = callback;
        popup.ScrollBackToTop();
        return popup;
    }

    public DialogPopup NewDialogPopup(string message, string title, string cancel, string ok, Action cancelCallback, Action okCallback)
    {
        DialogPopup popup = DisplayNewPopup<DialogPopup>(_dialogPopopPrefab);
        popup.Message = message;
        popup.Title = title;
        popup.CancelText = cancel;
        popup.OkText = ok;
        // The callback runs the matching action, then clears itself and closes the popup. A second
        // response after closing finds no callback.
        popup.Callback = (DialogPopup.Response response)=>{
            if (response == DialogPopup.Response.Cancel && cancelCallback != null)
            {
                cancelCallback();
            }
            if (response == DialogPopup.Response.Ok && okCallback != null)
            {
                okCallback();
            }
            popup.Callback = null;
            popup.Close();
        };
        return popup;
    }

    public T DisplayNewPopup<T>(T popupPrototype) where T : Popup
    {
        return (T)DisplayNewPopup((Popup)popupPrototype);
    }

    public Popup DisplayNewPopup(Popup popupPrototype)
    {
        // A fresh copy of the prefab is created each time. Its close listener destroys the clone
        // through ExecuteAfterDelay with a delay of 2, leaving time for hide handlers such as a
        // fade-out to run.
        Popup popup = Instantiate(popupPrototype);
        popup.OnCloseCallback.AddListener(() =>
        {
            this.ExecuteAfterDelay(() =>
            {
                Destroy(popup.gameObject);
            }, 2);
        });

        DisplayPopup(popup);
        return popup;
    }

    public void DisplayPopup(Popup popup)
    {
        if (popup == null)
        {
            Debug.LogWarning("Trying to display a null popup.");
            return;
        }

        //Hide previous popup
        if (_popupsStack.Count > 0)
        {
            // The previous popup is deactivated directly without hide events. ShowOnTop later
            // reactivates it through Show when everything above it is closed.
            Popup previousPopup = _popupsStack.Peek();
            if (previousPopup != null)
                previousPopup.gameObject.SetActive(false);
        }

        // Reparents under this displayer while keeping local layout values.
        popup.transform.SetParent(transform, false);
        Show(popup);
        _popupsStack.Push(popup);

        BackgroundIn();
        SetGamePaused(true);

        // The opened event fires on the next frame, after the popup is shown and pushed and the
        // pause is applied.
        StartCoroutine(CallPopupEvent(popup));
    }

    IEnumerator CallPopupEvent(Popup popup)
    {
        yield return null;
        WelriTra.GameEvents.TriggerPopupOpened(popup);
    }

    public void ClosePopup(Popup toClose)
    {
        if (toClose != null)
        {
            Hide(toClose);
            // Only a flag is set here, and the stack is not touched. ShowOnTop removes closed
            // entries once they reach the top.
            toClose.closed = true;
        }

        ShowOnTop();

        // The closed event fires even when toClose is null.
        WelriTra.GameEvents.TriggerPopupClosed(toClose);
    }

    public void CloseCurrentPopup()
    {
        if (_popupsStack.Count > 0)
        {
            Popup popup = _popupsStack.Peek();
            if (popup != null)
            {
                popup.Close();
            }
        }
    }

    void ShowOnTop()
    {
        if (_popupsStack.Count > 0)
        {
            // Pops recursively until an open popup is found. For a stack of A then B with B just
            // closed, B is popped, A is open and is pushed back and shown. Only when everything is
            // closed does the background fade and the game unpause.
            Popup popup = _popupsStack.Pop();

            if (popup.closed)
            {
                ShowOnTop();
            }
            else
            {
                _popupsStack.Push(popup);
                Show(popup);
            }
        }
        else
        {
            //if no more popups are needed, background is faded out
            BackgroundOut();
            SetGamePaused(false);
        }
    }

    void Show(Popup popup)
    {
        popup.hidden = false;
        // Clears both flags, so a popup shown again counts as open even if it had been closed.
        popup.closed = false;
        popup.gameObject.SetActive(true);
        DisplayEvents.CallInChildren<IShowEvent>(popup.transform);
    }

    void Hide(Popup popup)
    {
        // Only sends hide events to children. Deactivating the object is left to handlers, such as
        // a transition that fades out and then disables it.
        DisplayEvents.CallInChildren<IHideEvent>(popup.transform);
    }

    private void SetGamePaused(bool pause)
    {
        // Outside scenes with a Game, pausing is skipped entirely. When a Game exists, input is
        // disabled whenever the game is paused.
        Game game = FindObjectOfType<Game>();
        if(game == null) { return; }
        if (pause)
        {
            game.PauseGame();
        }
        else
        {
            game.UnpauseGame();
        }
        FindObjectOfType<Game>().InputDisabled = pause;
    }

    static bool _hasCheckedAchievementsAndQuests = false;
    /// <summary>
    /// The four queues are static, so pending requests survive scene loads and are drained by
    /// whichever displayer is active in "Main".
    /// </summary>
    static Queue<AchievPopupRequest> _achievPopupRequestQueue = new Queue<AchievPopupRequest>();
    static Queue<QuestStatus> _questPopupRequestQueue = new Queue<QuestStatus>();
    static Queue<StarterQuestPopupRequest> _starterQuestPopupRequestQueue = new Queue<StarterQuestPopupRequest>();
    static Queue<ServerNotification> _notificationRequestQueue = new Queue<ServerNotification>();
    /// <summary>
    /// Per-instance stack with the top entry being the visible popup. It may still hold closed
    /// popups below the top.
    /// </summary>
    Stack<Popup> _popupsStack = new Stack<Popup>();

    [SerializeField] PopupInfo _messagePopup;
    [SerializeField] PopupInfo _errorPopup;
    [SerializeField] PopupConnexionIssue _connectionErrorPopup;
    [SerializeField] DialogPopup _dialogPopopPrefab;
    [SerializeField] AchievementInfoPopup _achievementPopupPrefab;
    [SerializeField] QuestPanel _questPopupPrefab;
    [SerializeField] PopupServerNotification _notificationPopupPrefab;
    [SerializeField] PopupCurrencyReward _currencyRewardPopup;
    [SerializeField] DialogPopup _quitPopup;
    [SerializeField] LinkWalletMenuPopup _linkWalletMenuPopup;
    [SerializeField] LinkWalletRequestPopup _linkWalletRequestPopup;
    [SerializeField] SummonPopup _summonPopup;
    [SerializeField] NotifPermissionPopup _notifPermissionPopup;

    [SerializeField] CanvasGroup _background;
    Coroutine _fadeRoutine;
    
    /// <summary>
    /// Only the earlier fade is stopped, so a pending CallPopupEvent or delayed destroy on this
    /// component still runs.
    /// </summary>
    void BackgroundIn()
    {
        _background.blocksRaycasts = true;
        if (_fadeRoutine != null)
            StopCoroutine(_fadeRoutine);
        _fadeRoutine = StartCoroutine(FadeBackground(1f, 0.2f));
    }

    /// <summary>
    /// Stops blocking raycasts at once rather than after the fade. It cancels any fade-in still
    /// running.
    /// </summary>
    void BackgroundOut()
    {
        _background.blocksRaycasts = false;
        if (_fadeRoutine != null)
            StopCoroutine(_fadeRoutine);
        _fadeRoutine = StartCoroutine(FadeBackground(0f, 0.2f));
    }

    IEnumerator FadeBackground(float toAlpha, float duration)
    {
        while (_background.alpha != toAlpha)
        {
            // The step uses unscaled time, so fading ignores Time.timeScale. With duration 0.2 and
            // an AnimationTimeScale of 1, alpha moves 5 units per second, so a full fade takes 0.2
            // seconds. MoveTowards lands exactly on the target, which ends the loop.
            _background.alpha = Mathf.MoveTowards(_background.alpha, toAlpha, Time.unscaledDeltaTime * DebugOptions.AnimationTimeScale * (1 / duration));
            yield return null;
        }
    }
}

/// <summary>
/// Immutable request queued for an achievement popup. AutoPopup is true only for requests built
/// from server statuses.
/// </summary>
class AchievPopupRequest
{
    public AchievPopupRequest(AchievementKind kind, AchievementProgressClaimable progress, bool autoPopup = false)
    {
        AchievKind = kind;
        AchievProgress = progress;
        AutoPopup = autoPopup;
    }
    
    public AchievementKind AchievKind { get; private set; }

    public AchievementProgressClaimable AchievProgress { get; private set; }

    public bool AutoPopup { get; private set; } 
}

/// <summary>
/// Immutable starter-quest request. It keeps the whole status for the panel refresh and the kind
/// for queue deduplication.
/// </summary>
class StarterQuestPopupRequest
{
    public StarterQuestPopupRequest(AchievementsStatus status, AchievementProgressClaimable starterQuest, AchievementKind kind)
    {
        Status = status;
        Progress = starterQuest;
        Kind = kind;
    }

    public AchievementsStatus Status { get; private set; }

    public AchievementProgressClaimable Progress { get; private set; }

    public AchievementKind Kind { get; private set; }
}
