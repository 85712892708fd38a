/*
 * Controls navigation between the pages of the main menu. Pages in _mainPages slide horizontally
 * between each other, in the order of the array. Pages in _subPages slide vertically over a main
 * page, or are swapped instantly when moving from one subpage to another. ShowPage sends
 * DisplayEvents to a page's children as it leaves and arrives, and keeps _currentPage and
 * _currentMainPage up to date for BackAction. Start records each page's starting position,
 * subscribes to auto-claimed rewards, may offer a free-gems ad or reopen the last campaign panel,
 * and then shows the start page. Escape triggers BackAction every frame it is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FyberPlugin;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace WelriTra
{
    public class MainScreen : MonoBehaviour
    {
        /// <summary>
        /// Names the bottom toggle that UpdateMainButtonsToggle switches on.
        /// </summary>
        private enum MainButton
        {
            map,
            team,
            shop
        }

        /// <summary>
        /// Set in Awake and cleared in OnDestroy.
        /// </summary>
        public static MainScreen Instance { get; private set; }

        /// <summary>
        /// Array order sets the slide direction: moving to a lower index brings the target in from
        /// the left.
        /// </summary>
        [SerializeField]
        private RectTransform[] _mainPages;
        /// <summary>
        /// When hidden, a subpage is put back at the position captured in Start.
        /// </summary>
        [SerializeField]
        private RectTransform[] _subPages;
        [SerializeField]
        private ToggleSwapSprite _mapButton;
        [SerializeField]
        private ToggleSwapSprite _teamButton;
        [SerializeField]
        private ToggleSwapSprite _shopButton;
        /// <summary>
        /// Used as the current page and the current main page until others are set; pressing back
        /// while it is shown opens the quit popup.
        /// </summary>
        [SerializeField]
        private RectTransform _startPage;
        [SerializeField]
        private RectTransform _levelLoadingScreen;
        [SerializeField]
        private LevelUpPopup _levelUpPopup;
        [SerializeField]
        private LevelUpPopup _pvpLevelUp;
        [SerializeField]
        private LevelUpPopup _pvpLevelDown;
        [SerializeField]
        private PvpPopup _pvpPopup;
        [SerializeField]
        private CampaignPanel _campaignPanel;
        [SerializeField]
        private FreeGemsAdPopup _freeGemsAdPopups;

        private RectTransform _currentPage;
        /// <summary>
        /// Holds the last main page shown, so back from a subpage returns to it.
        /// </summary>
        private RectTransform _currentMainPage;

        [Header("Transition")]
        [SerializeField]
        private float _smoothTime = 0.14f;
        [SerializeField]
        private float _smoothTimeVertical = 0.17f;
        /// <summary>
        /// The vertical distance between a subpage and its main page during a vertical slide.
        /// </summary>
        [SerializeField]
        private float _yOffset = 2559;

        /// <summary>
        /// The four tweens are stored so StopAllTransitions can finish them before a new transition
        /// starts.
        /// </summary>
        private SmoothDampTween _targetPageTween;
        private SmoothDampTween _startPageTween;
        private SmoothDampTween _verticalMainPageTween;
        private SmoothDampTween _verticalSubPageTween;

        private Tools.CoroutineHandler _targetPageRoutine;
        private Tools.CoroutineHandler _currentPageRoutine;
        private Tools.CoroutineHandler _verticalMainPageRoutine;
        private Tools.CoroutineHandler _verticalSubpageRoutine;

        /// <summary>
        /// Keeps the initial positions of the pages.
        /// </summary>
        private Dictionary<RectTransform, Vector2> pagesStartPositions;

        // Returns the currently displayed page 
        public RectTransform CurrentPage
        {
            get
            {
                // Before the first ShowPage, the fallback is also written to the field, so later
                // comparisons against _currentPage see the start page.
                if (_currentPage == null)
                {
                    _currentPage = _startPage;
                }
                return _currentPage;
            }
        }

        /// <summary>
        /// Set when an ad is available at start; Start then skips reopening the last campaign
        /// panel.
        /// </summary>
        private bool _showingGemsAdd;

        #region Public Methods

        // Shows given page
        public void ShowPage<T>()
        {
            // Unity's bool conversion is false once this component has been destroyed.
            if (this == false)
            {
                return;
            }

            // I assume there is no page we want to show that has several component of type T. 
            // Second assumption : T must not be TestScreen neither MainScreen or anything that derives from CanvasRenderer since each page has one. 
            RectTransform target = _mainPages.Concat(_subPages).FirstOrDefault(p => p.GetComponent<T>() != null);

            // Reached when no page in either list carries a T on its own GameObject, because
            // GetComponent does not look at children.
            if (target == null)
            {
                Debug.LogError("Target page is null. You should probably assign a target page in the inspector.");
                return;
            }

            ShowPage(target);
        }

        // Shows given page
        public void ShowPage(RectTransform targetPage)
        {
            if (this == false)
            {
                return;
            }

            // The offline check comes before everything else, so even a request for the page
            // already shown opens the connection popup when a PopupDisplayer exists.
            if (!ConnectionWatcher.IsInternetReachable && FindObjectOfType<PopupDisplayer>() != null)
            {
                PopupDisplayer.Instance.NewConnexionIssuePopup();
                return;
            }

            // If target page is already current page, do nothing
            if (targetPage == _currentPage)
            {
                return;
            }

            if (targetPage == null)
            {
                Debug.LogError("Target page is null. You should probably assign a target page in the inspector.");
                return;
            }

            if (_currentPage == null)
            {
                _currentPage = _startPage;
            }

            // Sent before any movement, while _currentPage still refers to the page being left.
            DisplayEvents.CallInChildren<IHideStartedEvent>(_currentPage);

            bool isCurrentMain = IsMainPage(_currentPage);
            bool targetPageIsMain = IsMainPage(targetPage);

            // Main to main slides sideways. Main to sub drops the subpage from above and pushes
            // the main page down. Sub to main reverses that. Sub to sub swaps instantly. Hide is
            // passed in so the page that leaves is reset once its tween ends.
            if (isCurrentMain && targetPageIsMain)
            {
                SlideToPage(targetPage, Hide);
            }
            else if (isCurrentMain && !targetPageIsMain)
            {
                // SlideVertically always takes the main page first; false marks the subpage as the
                // target.
                SlideVertically(_currentPage, targetPage, false, Hide);
            }
            else if (!isCurrentMain && targetPageIsMain)
            {
                SlideVertically(targetPage, _currentPage, true, Hide);
            }
            else if (!isCurrentMain && !targetPageIsMain)
            {
                // No tween runs here, so no IShowFinishedEvent is sent for the target in this
                // branch.
                Hide(_currentPage);
                targetPage.anchoredPosition = Vector2.zero;
            }

            // Sent at the start of the transition, not when it ends.
            DisplayEvents.CallInChildren<IShowEvent>(targetPage);

            // Updated before the tweens finish, so a second ShowPage during a slide already treats
            // the target as current.
            _currentPage = targetPage;
            if (targetPageIsMain)
            {
                _currentMainPage = targetPage;
            }
            // the "IShowFinishedEvent" is called when the transition ends
        }

        // Shows page with given name
        public void ShowPageByName(string pageName)
        {
            if (this != null)
            {
                // Main pages are searched first, so a name used in both lists resolves to the main
                // page.
                var target = _mainPages.FirstOrDefault(p => p.name == pageName);
                if (target == null)
                {
                    target = _subPages.FirstOrDefault(p => p.name == pageName);
                }
                if (target == null)
                {
                    Debug.LogError("No page called \"" + pageName + "\"");
                }

                // A name that was not found still passes null here, and ShowPage's own checks stop
                // it.
                ShowPage(target);
            }
        }

        public void ShowShopGemsPage()
        {
            RectTransform target = _mainPages.FirstOrDefault(p => p.GetComponent<ShopScreen>() != null);
            // If the shop is already showing, only the frame changes; otherwise the shop is
            // refreshed, the frame is preset, the campaign popup is closed, the page is navigated
            // to and the toggles are synced.
            if (_currentPage == target)
            {
                target.GetComponent<ShopScreen>().ShowFrame(ShopFrame.BuyGems);
            }
            else
            {
                IAP.Purchaser.Instance.RefreshShop(null);
                target.GetComponent<ShopScreen>().SetShopFrameBeforeShowing(ShopFrame.BuyGems);
                CloseCampaignPanelIfNeeded();
                ShowPage(target);
                UpdateMainButtonsToggle(MainButton.shop);
            }
        }

        public void ShowShopCardsPage()
        {
            // Same flow as ShowShopGemsPage, with the cards frame.
            RectTransform target = _mainPages.FirstOrDefault(p => p.GetComponent<ShopScreen>() != null);
            if (_currentPage == target)
            {
                target.GetComponent<ShopScreen>().ShowFrame(ShopFrame.BuyCards);
            }
            else
            {
                IAP.Purchaser.Instance.RefreshShop(null);
                target.GetComponent<ShopScreen>().SetShopFrameBeforeShowing(ShopFrame.BuyCards);
                CloseCampaignPanelIfNeeded();
                ShowPage(target);
                UpdateMainButtonsToggle(MainButton.shop);
            }
        }

        public void ShowTeamCrystalizePage()
        {
            RectTransform target = _mainPages.FirstOrDefault(p => p.GetComponent<TeamPage>() != null);
            // There is no current-page check here: if the team page is already shown, ShowPage
            // returns early but the crystallize panel is still toggled.
            CloseCampaignPanelIfNeeded();
            ShowPage(target);
            target.GetComponent<TeamPage>().ToggleCrystallizePanel();
            UpdateMainButtonsToggle(MainButton.team);
        }

        private void UpdateMainButtonsToggle(MainButton button)
        {
            // Exactly one of the three toggles ends up on; each Toggle lives on the
            // ToggleSwapSprite's GameObject.
            _mapButton.gameObject.GetComponent<UnityEngine.UI.Toggle>().isOn = (button == MainButton.map);
            _teamButton.gameObject.GetComponent<UnityEngine.UI.Toggle>().isOn = (button == MainButton.team);
            _shopButton.gameObject.GetComponent<UnityEngine.UI.Toggle>().isOn = (button == MainButton.shop);
        }

        // Shows a gameobject and tells its children (if they implement IShow) that  they are shown.
        public void OpenPanel(RectTransform panel)
        {
            if (this != null)
            {
                // Unlike ShowPage, this neither animates nor changes _currentPage.
                panel.gameObject.SetActive(true);
                DisplayEvents.CallInChildren<IShowEvent>(panel);
            }
        }

        // Hides a gameobject and tells its children (if they implement IShow) that  they are hidden.
        public void ClosePanel(RectTransform panel)
        {
            if (this != null)
            {
                panel.gameObject.SetActive(false);
                DisplayEvents.CallInChildren<IHideEvent>(panel);
            }
        }

        private void CloseCampaignPanelIfNeeded()
        {
            // FindObjectOfType only finds active objects, so a panel that is already closed is
            // left alone.
            var campaignPanel = FindObjectOfType<CampaignPanel>();
            if (campaignPanel != null)
            {
                PopupDisplayer.Instance.ClosePopup(campaignPanel);
            }
        }

        // Shows last main page used
        public void BackToCurrentMainPage()
        {
            // Reaches the last main page only from a subpage; from a main page BackAction goes to
            // the start page or opens the quit popup.
            BackAction();
        }

        // Defines an action appropriate to each different page for the android "back" button.
        public void BackAction()
        {
            if (this != null)
            {
                if (_currentMainPage == null)
                {
                    _currentMainPage = _startPage;
                }

                // Back is allowed when there is no tutorial player, the tutorial is inactive, or
                // no tutorial step is running.
                bool isInNothintTutorial =
                    WelriTra.Tutorial.TutorialManager.Instance.TutorialPlayer == null ||
                    !WelriTra.Tutorial.TutorialManager.IsTutorialActive ||
                    WelriTra.Tutorial.TutorialManager.Instance.TutorialPlayer.CurrentStep == null
                ;

                // Priority order: an open popup handles back itself, then the start page opens the
                // quit popup, then a main page returns to the start page, then a subpage returns
                // to the last main page. Example: start, then Team, then a subpage; back goes to
                // Team, then to the start page, then to the quit popup.
                if (isInNothintTutorial)
                {
                    if (PopupDisplayer.Instance.CurrentPopup != null)
                    {
                        PopupDisplayer.Instance.CurrentPopup.BackButtonAction();
                    }

                    else if (_currentPage == _startPage)
                    {
                        ShowQuitPopup();
                    }
                    else if (_currentPage == _currentMainPage)
                    {
                        ShowPage(_startPage);
                    }
                    else
                    {
                        ShowPage(_currentMainPage);
                    }
                }
                // else, the player is doing a required action and he is NOT allowed to go back.
            }
        }

        // Refreshes all the data and notifies the current page
        public void RefreshAllData()
        {
            // All three refreshes get null callbacks, so the page is notified without waiting on
            // any of them.
            ServerConnection.RefreshPlayerInfo(null);
            ServerConnection.RefreshMap(null);
            ServerConnection.RefreshPlayerCollection(null);
            DisplayEvents.CallInChildren<IShowEvent>(CurrentPage);
        }

        public void ShowLoadLevel()
        {
            _levelLoadingScreen.gameObject.SetActive(true);
        }

        public void ShowCampaignPanel(Data.Campaign campaign, bool disableBackButton = false)
        {
            // The popup is displayed before it is filled with the campaign.
            PopupDisplayer.Instance.DisplayPopup(_campaignPanel);
            _campaignPanel.Show(campaign, disableBackButton);
        }

        #endregion

        #region Transition Methods

        // Vertical transition, from a main page, to a subpage. Takes the main page, the page to show, and a bool to tell which one is the main page 
        public void SlideVertically(RectTransform mainPage, RectTransform subPage, bool targetPageIsMain, Action<RectTransform> finishedCallback = null)
        {
            if (this == false)
            {
                return;
            }

            StopAllTransitions();

            // With _yOffset 2559, going to a subpage moves the main page from 0 to -2559 and the
            // subpage from +2559 to 0; going back moves the main page from -2559 to 0 and the
            // subpage from 0 to +2559.
            Vector2 mainPageTarget = new Vector2(0, targetPageIsMain ? 0 : -_yOffset);
            Vector2 subPageTarget = new Vector2(0, targetPageIsMain ? _yOffset : 0);

            // Start positions are forced, so the slide looks the same whatever state an earlier
            // transition left the pages in.
            mainPage.anchoredPosition = targetPageIsMain ? new Vector2(0, -_yOffset) : new Vector2(0, 0);
            subPage.anchoredPosition = targetPageIsMain ? new Vector2(0, 0) : new Vector2(0, _yOffset);

            _verticalMainPageTween = SmoothDampTween.StartNew(
                this,
                mainPage,
                mainPageTarget,
                _smoothTimeVertical,
                float.PositiveInfinity,
                true
            );
            // Only the subpage tween has a completion. It sends IShowFinishedEvent to the page
            // that arrived and IHideEvent to the one that left, then passes the one that left to
            // finishedCallback.
            _verticalSubPageTween = SmoothDampTween.StartNew(
                this,
                subPage,
                subPageTarget,
                _smoothTimeVertical,
                float.PositiveInfinity,
                true,
                () =>
                {
                    if (targetPageIsMain)
                    {
                        DisplayEvents.CallInChildren<IShowFinishedEvent>(mainPage);
                        DisplayEvents.CallInChildren<IHideEvent>(subPage);
                    }
                    else
                    {
                        DisplayEvents.CallInChildren<IShowFinishedEvent>(subPage);
                        DisplayEvents.CallInChildren<IHideEvent>(mainPage);
                    }

                    if (finishedCallback != null)
                    {
                        finishedCallback(targetPageIsMain ? subPage : mainPage);
                    }
                }
            );
        }

        // Slides the current page to the left, and this past current page replaced by the target page. Requires both page to be RectTransform
        public void SlideToPage(RectTransform targetPage, Action<RectTransform> finishedCallback = null)
        {
            // There is no destroyed-component guard here, unlike the other transition entry
            // points.
            StopAllTransitions();

            RectTransform startPage = _currentPage;

            int startPageId = Array.IndexOf(_mainPages, _currentPage);
            int targetPageId = Array.IndexOf(_mainPages, targetPage);
            // Equal indices, including two pages that are both outside _mainPages (-1), skip the
            // slide and only signal that showing has finished.
            if (targetPageId == startPageId)
            {
                DisplayEvents.CallInChildren<IShowFinishedEvent>(targetPage);
                return;
            }

            // Both pages are active so both stay visible while they move.
            startPage.gameObject.SetActive(true);
            targetPage.gameObject.SetActive(true);
            // The offset is the root canvas width plus 0.1. Example: width 1080 gives 1080.1;
            // moving to a lower index makes it -1080.1, so the target enters from the left and the
            // old page leaves to the right.
            float xOffset = transform.root.GetComponent<RectTransform>().rect.width + 0.1f;

            if (targetPageId < startPageId)
            {
                xOffset = -xOffset;
            }

            targetPage.anchoredPosition = startPage.anchoredPosition + new Vector2(xOffset, 0);

            // The target settles at the origin, while the start page moves to the absolute
            // position -xOffset, not relative to where it began.
            _targetPageTween = SmoothDampTween.StartNew(
                this,
                targetPage,
                Vector3.zero,
                _smoothTime,
                float.PositiveInfinity,
                true
            );
            _startPageTween = SmoothDampTween.StartNew(
                this,
                startPage,
                new Vector2(-xOffset, 0),
                _smoothTime,
                float.PositiveInfinity,
                true,
                () =>
                {
                    // The old page is hidden before the new one reports that showing has finished,
                    // then it goes to finishedCallback.
                    DisplayEvents.CallInChildren<IHideEvent>(startPage);
                    DisplayEvents.CallInChildren<IShowFinishedEvent>(targetPage);
                    if (finishedCallback != null)
                    {
                        finishedCallback(startPage);
                    }
                }
            );
        }

        private bool IsMainPage(RectTransform page)
        {
            // A page in neither list is logged and treated as a subpage.
            if (_mainPages.Contains(page))
            {
                return true;
            }
            if (_subPages.Contains(page))
            {
                return false;
            }

            Debug.LogError("Page \"" + page.name + "\" has not been added to main pages or sub pages list.", page);
            return false;
        }

        // Hides the specified RectTransform.
        private void Hide(RectTransform target)
        {
            if (!IsMainPage(target))
            {
                // Main pages stay wherever their slide left them; a subpage must have been
                // recorded in Start, otherwise the dictionary lookup throws.
                target.anchoredPosition = pagesStartPositions[target];
            }
            DisplayEvents.CallInChildren<IHideEvent>(target);
        }

        private void StopAllTransitions()
        {
            // Each tween stays null until its first transition, so all four are checked.
            if (_startPageTween != null)
            {
                _startPageTween.WrapToEnd();
            }
            if (_targetPageTween != null)
            {
                _targetPageTween.WrapToEnd();
            }
            if (_verticalMainPageTween != null)
            {
                _verticalMainPageTween.WrapToEnd();
            }
            if (_verticalSubPageTween != null)
            {
                _verticalSubPageTween.WrapToEnd();
            }
        }

        #endregion
        #region Events
        private void ShowAutoClaimedRewards()
        {
            // Rewards are read in the status callback, not right away.
            ServerConnection.GetAchievementsAndQuestsStatuses(ShowForAutoClaimedRewards);
        }

        private void ShowForAutoClaimedRewards(Data.AchievementsStatus achievStatus, Data.QuestStatus[] questStatus, string errorMsg)
        {
            if (this != null)
            {
                var reward = ServerConnection.TryGetAutoClaimedReward();
                // Drains the queue: TryGetAutoClaimedReward is called until it returns null, and
                // each reward is routed by its achievement name.
                while (reward != null)
                {
                    // The new max stamina is written to the local player info before the level-up
                    // popup opens.
                    if (reward.Achievement == "experienceAchievement")
                    {
                        var rewardMaxStamina = reward.Rewards.FirstOrDefault(r => r.Type == Data.RewardType.MaxStamina);
                        if (rewardMaxStamina != null)
                        {
                            ServerConnection.PlayerInfo.MaxStamina = rewardMaxStamina.Value;
                        }
                        _levelUpPopup.ShowForAutoClaimedReward(reward, achievStatus.ExperienceAchievement.Level, false, false);
                    }
                    else if (reward.Achievement == "pvpExperienceAchievement")
                    {
                        // A lost rank selects the level-down popup, and the last argument marks it
                        // as a loss.
                        bool isWin = reward.LostRank == false;
                        LevelUpPopup pvpLevelPopup = isWin ? _pvpLevelUp : _pvpLevelDown;
                        pvpLevelPopup.ShowForAutoClaimedReward(reward, achievStatus.PvpExperienceAchievement.Level, true, !isWin);
                        var rewards = reward.Rewards.ToArray(); // pass as a local variable for the closure
                        // Rewards are granted only when the popup closes, and the listeners are
                        // then cleared so this runs once.
                        pvpLevelPopup.OnCloseCallback.AddListener(() =>
                        {
                            RewardHandling.HandleRewards(rewards, false);
                            pvpLevelPopup.OnCloseCallback.RemoveAllListeners();
                        });
                    }
                    else if (reward.Achievement == "OnGainCampaignStar")
                    {
                        // This type of reward can now be received in tutorials
                        // Just in case, we must handle it (debug wise) 
                        RewardHandling.HandleRewards(reward.Rewards.ToArray(), false);
                    }
                    reward = ServerConnection.TryGetAutoClaimedReward();
                }
            }
        }
        #endregion

        #region Unity

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
            ServerConnection.NewAutoClaimedReward -= ShowAutoClaimedRewards;
        }

        // Sets the correct page to display on game launch
        private void Start()
        {
            // Unsubscribed in OnDestroy.
            ServerConnection.NewAutoClaimedReward += ShowAutoClaimedRewards;

            // Captures pages initial positions by hiding them.
            pagesStartPositions = new Dictionary<RectTransform, Vector2>(_mainPages.Length + _subPages.Length);
            // Null entries are skipped; a page listed twice would make Dictionary.Add throw.
            _mainPages.WhereNonNull().ForEach(p => pagesStartPositions.Add(p, p.anchoredPosition));
            _subPages.WhereNonNull().ForEach(p => pagesStartPositions.Add(p, p.anchoredPosition));

            _showingGemsAdd = false;
            // If the shop is not loaded yet, it is only refreshed and no ad offer appears during
            // this Start.
            if (ServerConnection.PlayerInfo.DisplayAd && !Tutorial.TutorialManager.IsTutorialActive)
            {
                if (IAP.Purchaser.Instance.Shop == null)
                {
                    IAP.Purchaser.Instance.RefreshShop(null);
                }
                else
                {
                    TryShowAdPopupProposal();
                }
            }

            // Uses _showingGemsAdd from the ad step above, so this check has to come after it.
            if (ServerConnection.Map != null && ServerConnection.PlayerInfo != null && !_showingGemsAdd && Tutorial.TutorialManager.AllowCampaignPanelAutoOpen)
            {
                TryShowLastPanelOpened();
            }

            if (_startPage != null)
            {
                // _currentPage is still null here, so the start page is both current and target;
                // if it is a main page, SlideToPage sees equal indices and only sends
                // IShowFinishedEvent.
                ShowPage(_startPage);
            }

            // Handles rewards queued before the subscription above existed.
            ShowAutoClaimedRewards();

            // Any exception from the notifications action is logged, so it cannot escape Start.
            try
            {
                ActionManager.ExecuteAction(ActionManager.GetNotifications);
            }
            catch (Exception e)
            {
                Debug.LogError("Error while refreshing notifications: " + e);
            }
        }

        private void TryShowAdPopupProposal()
        {
            bool adIsAvailable = FyberService.Instance.AdAvailable;

            if (adIsAvailable)
            {
                // The flag is set before Setup runs, so it stays true even when Setup fails and no
                // popup opens.
                _showingGemsAdd = true;

                if (_freeGemsAdPopups.Setup())
                {
                    _freeGemsAdPopups.ShowPopup();
                    _freeGemsAdPopups.Callback = (response) =>
                    {
                        // Cleared before closing, so the close does not report a second choice.
                        _freeGemsAdPopups.Callback = null;
                        _freeGemsAdPopups.Close();
                        OnUsersAddChoice(response);
                    };

                }
            }
            else
            {
                // The server is told that no ad was found.
                ServerConnection.ViewedAd(ServerConnection.AdUserAction.NoAdFound);
                Debug.LogWarning("No ad available");
            }
        }

        private void OnUsersAddChoice(DialogPopup.Response response)
        {
            // Any response other than Ok is reported as Refused. After Ok, the result message is
            // mapped to Viewed, Canceled or Failure.
            if (response == DialogPopup.Response.Ok)
            {
                FyberService.Instance.ShowRequestedAd((AdResult adResult) =>
                {
                    // look at https://developer.fyber.com/display/PO/4.+Using+the+SDK+-+Handle+results#id-4.UsingtheSDK-Handleresults-FYBIBVAdResult
                    // and https://developer.fyber.com/display/PO/6.+Advanced+Options+-+Key-Value+Targeting for tutorial

                    if (adResult.Message == "CLOSE_FINISHED")
                    {
                        ServerConnection.ViewedAd(ServerConnection.AdUserAction.Viewed);
                    }
                    else if (adResult.Message == "CLOSE_ABORTED")
                    {
                        ServerConnection.ViewedAd(ServerConnection.AdUserAction.Canceled);
                    }
                    else
                    {
                        ServerConnection.ViewedAd(ServerConnection.AdUserAction.Failure);
                        Debug.LogError("Fyber error: " + adResult.Message);
                    }
                });
            }
            else
            {
                ServerConnection.ViewedAd(ServerConnection.AdUserAction.Refused);
            }
        }

        private void TryShowLastPanelOpened()
        {
            // Check if last level played is not the last of her star
            if (CampaignPanel.LastPlayedLevelId >= 0)
            {
                Data.Level lastLevelPlayed = MapUtility.GetLevelFromId(CampaignPanel.LastPlayedLevelId);
                int levelCountInStar = MapUtility.GetStar(lastLevelPlayed).Levels.Count;
                // Hide campaignPanel if player wons a star (= he is on the last level)
                bool playerWonStar = (MapUtility.GetIndex(lastLevelPlayed) == levelCountInStar - 1) && MapUtility.IsCompleted(lastLevelPlayed);

                if (!playerWonStar)
                {
                    ShowCampaignPanel(MapUtility.GetCampaign(lastLevelPlayed), false);
                }
            }
            else if (Game.LastLevelId == Data.Level.IdForMultiplayerLevel)
            {
                _pvpPopup.ShowPopup();
            }
        }

        // if ad failed and we don't know why
        private void ShowDebugAdMessage(string message, bool isError = false)
        {
            Debug.LogWarning(message);
        }

        private void Update()
        {
            // On Android the back button arrives as the Escape key.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                BackAction();
            }
        }

        private void ShowQuitPopup()
        {
            // Both the displayer and its QuitPopup reference must exist; otherwise back on the
            // start page does nothing.
            if (PopupDisplayer.Instance != null && PopupDisplayer.Instance.QuitPopup)
            {
                PopupDisplayer.Instance.DisplayPopup(PopupDisplayer.Instance.QuitPopup);
            }
        }
        #endregion
    }
}
