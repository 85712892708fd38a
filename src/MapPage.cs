/*
 * Runs the map screen's scrolling and its overlay buttons. On start it either jumps the scroll
 * view straight to the campaign of the last played level, or slides it frame by frame toward the
 * last unlocked campaign until it arrives or any key or mouse button is pressed. The screen
 * system's show and hide callbacks bring in the stamina bar and settings button after short
 * delays, and hide them when the next page does not use them. While the page is shown, it keeps
 * the multiplayer and Infinity buttons in step with the server's map and player updates,
 * subscribing in Show and unsubscribing in Hide.
 */
using static WelriTra.GameSettings;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MapPage : MonoBehaviour, IShowEvent, IShowFinishedEvent, IHideStartedEvent, IHideEvent, IDisplayEvent
{
    [SerializeField]
    private WelriTra.StaminaBar _staminaBar;
    [SerializeField]
    private ButtonSettingsMenu _settingsButton;
    [SerializeField]
    private WelriTra.ShowLoginCalloutPopup _loginCallout;
    [SerializeField]
    private Transform _multiplayerButton;
    [SerializeField]
    private Button _infinityButton;
    [SerializeField]
    private RectTransform _scrollContent;

    private RectTransform _canvasRect;
    private bool _startSlide;
    private float _targetNormalizedScrollPos;

    private void Start()
    {
        // Scroll targets are measured against the parent's rect height, so this page must sit
        // directly under a RectTransform; a plain Transform parent makes this cast throw.
        _canvasRect = (RectTransform)transform.parent;
        _multiplayerButton.gameObject.SetActive(GameConstants.EnableMultiplayer);
        CheckForAutoSlide();
    }

    private void Update()
    {

        if(_startSlide)
        {
            AutoSlide();
        }
    }

    private void CheckForAutoSlide()
    {
        // Jump with no slide only when a level was played and the player has not finished the last
        // level of the first star. Otherwise, including when no level was played (id below 0),
        // slide toward the last unlocked campaign.
        if(WelriTra.CampaignPanel.LastPlayedLevelId >= 0 && !WelriTra.MapUtility.FinishedLastLevelInFirstStar())
        {
            float yTargetPos = WelriTra.MapUtility.GetCampaign(WelriTra.MapUtility.GetLevelFromId(WelriTra.CampaignPanel.LastPlayedLevelId)).Location.y;
            _targetNormalizedScrollPos = GetNormalizedScrollPos(yTargetPos);
            GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = _targetNormalizedScrollPos;
            _startSlide = false;
        }
        else
        {
            _targetNormalizedScrollPos = GetNormalizedScrollPos(WelriTra.MapUtility.FindLastUnlockedCampaign().Location.y);
            _startSlide = true;
        }
    }

    private float GetNormalizedScrollPos(float realPos)
    {
        // With y counted from the content's bottom, the result puts that point three quarters of
        // the way up the viewport. E.g. content 4000, canvas 1000 and y 2000 give (2000 - 1000 +
        // 250) / 3000 ≈ 0.417, while y 500 gives a negative value that clamps to 0.
        float scrollableHeight = _scrollContent.rect.height - _canvasRect.rect.height;
        float normalizedPos = (realPos - _canvasRect.rect.height + _canvasRect.rect.height * 0.25f) / scrollableHeight;
        return Mathf.Clamp01(normalizedPos);
    }

    private void AutoSlide()
    {
        // Any key or mouse press hands scrolling back to the player by ending the slide.
        if(Input.anyKeyDown)
        {
            _startSlide = false;
            _targetNormalizedScrollPos = 0f;
            return;
        }

        float currentValue = GetComponentInChildren<ScrollRect>().verticalNormalizedPosition;
        // Each frame covers 10% of the remaining gap, so the slide eases out and its speed depends
        // on frame rate; e.g. from 0 toward 0.5 it goes 0.05, then 0.095.
        float newPosition = Mathf.Lerp(currentValue, _targetNormalizedScrollPos, 0.1f);
        // Ends once within 0.001 of the target, from either side.
        if(Mathf.Abs(_targetNormalizedScrollPos - newPosition) < .001f)
        {
            newPosition = _targetNormalizedScrollPos;
            _startSlide = false;
            _targetNormalizedScrollPos = 0f;
        }

        GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = newPosition;
    }

    void IShowEvent.Show()
    {
        // Each lambda rechecks the current page when it fires, so switching away during the 0.37 s
        // or 0.6 s wait suppresses the bar or button.
        this.ExecuteAfterDelay(() =>
                               {
            if (ShouldShowStamina()) { 
            _staminaBar.ShowBar();
            _loginCallout.CheckRemind();
            }
        }, 0.37f);

        this.ExecuteAfterDelay(() =>
                               {
            if(ShouldShowStamina())
                _settingsButton.ShowButton();
        }, 0.6f);

        //Default to false before we know otherwise!!
        _multiplayerButton.gameObject.SetActive(false);


        //raid
        WelriTra.ServerConnection.MapUpdated += UpdateUnlocks;
        WelriTra.ServerConnection.PlayerInfoUpdated += UpdateUnlocks;
        // Both events re-run the unlock checks because they need the map and player info; this
        // immediate call covers data that is already loaded.
        UpdateUnlocks();
    }

    void IShowFinishedEvent.ShowFinished()
    {   
        WelriTra.GameEvents.TriggerMapPageOpened();
    }

    void IHideEvent.Hide()
    {
        WelriTra.ServerConnection.MapUpdated -= UpdateUnlocks;
        WelriTra.ServerConnection.PlayerInfoUpdated -= UpdateUnlocks;
    }

    void IHideStartedEvent.HideStarted()
    {
        // The checks run 0.02 s later and act on whatever page is current then. The stamina bar
        // and login reminder stay for this page and for the page named Infinity Page, and the
        // settings button hides only for the page named Leaderboard Page.
        this.ExecuteAfterDelay(() =>
                               {
            if(ShouldShowStamina() == false)
            {
                _staminaBar.HideBar();
                _loginCallout.DontRemind();
            }

            if(ShouldShowSettings() == false)
            {
                _settingsButton.HideButton();
            }
        }, 0.02f);
    }

    private void UpdateUnlocks()
    {
        // The handler hangs on static server events that can fire after this object is destroyed;
        // Unity's == treats a destroyed object as null, so it returns.
        if(this == null)
        {
            return;
        }

        if(WelriTra.ServerConnection.Map != null && WelriTra.ServerConnection.PlayerInfo != null)
        {
            UpdateUnlockMultiplayer();
            UpdateUnlockInfinity();
        }
    }

    private void UpdateUnlockMultiplayer()
    {
        bool raidUnlocked = WelriTra.MapUtility.IsRaidUnlocked();

        // Needs both the raid unlock and the global multiplayer flag; Show keeps the button hidden
        // until this runs with data.
        _multiplayerButton.gameObject.SetActive(raidUnlocked && GameConstants.EnableMultiplayer);
    }

    private void UpdateUnlockInfinity()
    {
        var campaign = WelriTra.ServerConnection.Map.Campaigns.GetItemOrNull(24); //Infinity campaign

        // Stays locked unless that campaign exists on the map and its first star is completed.
        _infinityButton.interactable = campaign != null && WelriTra.MapUtility.IsCompleted(campaign.Stars.First());
    }

    private bool ShouldShowStamina()
    {
        // True on this page or on the page named Infinity Page, so the stamina bar stays visible
        // across the two.
        return WelriTra.MainScreen.Instance.CurrentPage.gameObject == gameObject || WelriTra.MainScreen.Instance.CurrentPage.gameObject.name == "Infinity Page";
    }

    private bool ShouldShowSettings()
    {
        return WelriTra.MainScreen.Instance.CurrentPage.gameObject.name != "Leaderboard Page";
    }
}
