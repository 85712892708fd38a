/*
 * Notification settings popup. It shows whether the OS allows local notifications and holds the
 * stored on/off choice for each type. Choices are saved in PlayerPrefs as 1 or 0 under the type's
 * name. The content is re-read on Start and whenever the app regains focus or resumes, so a
 * permission changed in the system settings shows up on return.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
    public class NotificationSettingsPopup : Popup
    {
        [SerializeField] private Toggle _staminaToggle;
        [SerializeField] private Toggle _raidToggle;
        [SerializeField] private Toggle _leaderboardToggle;
        [SerializeField] private Toggle _salesToggle;

        [SerializeField] private Button _allNotificationButton;
        [SerializeField] private Text _mobileNotificationStatus;
        [SerializeField] private Color _deniedColor;
        [SerializeField] private Color _authorizedColor;

        private bool _toggleAllNotifications;


        void Start()
        {
            // The leaderboard preference is written off every time the popup starts.
            // UpdatePopupContent never reads it back.
            UpdatePopupContent();
            SetLeaderboardNotif(false);
        }

        private void OnApplicationFocus(bool isFocused)
        {
            if (isFocused)
            {
                UpdatePopupContent();
            }
        }

        private void OnApplicationPause(bool isPaused)
        {
            if (!isPaused)
            {
                UpdatePopupContent();
            }
        }

        private void UpdatePopupContent()
        {
            // Without OS permission, each type toggle is made non-interactive and its
            // "NotInterractable" child is shown over it.
            _staminaToggle.interactable = UniLocalNotification.IsLocalNotificationPermitted();
            _staminaToggle.transform.Find("NotInterractable").gameObject.SetActive(!UniLocalNotification.IsLocalNotificationPermitted());
            
            _raidToggle.interactable = UniLocalNotification.IsLocalNotificationPermitted();
            _raidToggle.transform.Find("NotInterractable").gameObject.SetActive(!UniLocalNotification.IsLocalNotificationPermitted());

            _salesToggle.interactable = UniLocalNotification.IsLocalNotificationPermitted();
            _salesToggle.transform.Find("NotInterractable").gameObject.SetActive(!UniLocalNotification.IsLocalNotificationPermitted());

            _allNotificationButton.interactable = UniLocalNotification.IsLocalNotificationPermitted();

            if (UniLocalNotification.IsLocalNotificationPermitted())
            {
                _mobileNotificationStatus.text = Localisation.GetFormattedText("popup_notification_mobile_status_active");
                _mobileNotificationStatus.color = _authorizedColor;
            }
            else
            {
                _mobileNotificationStatus.text = Localisation.GetFormattedText("popup_notification_mobile_status_inactive");
                _mobileNotificationStatus.color = _deniedColor;
            }

            // A missing key defaults to 1, so a type counts as on until the user turns it off.
            _staminaToggle.isOn = PlayerPrefs.GetInt(LocalNotificationType.stamina_notif.ToString(),1) == 0 ? false : true;
            _raidToggle.isOn = PlayerPrefs.GetInt(LocalNotificationType.raid_notif.ToString(), 1) == 0 ? false : true;
            _salesToggle.isOn = PlayerPrefs.GetInt(LocalNotificationType.Sales.ToString(), 1) == 0 ? false : true;
        }


        public void OpenMobileNotificationSettings()
        {
            UniLocalNotification.OpenAppSetting();
        }

        /// <summary>
        /// Alternates on each press. The field starts false, so the first press sets all three
        /// toggles off and stores 0 under the Defaut key, and the next press sets them on and
        /// stores 1.
        /// </summary>
        public void ToggleAllNotification()
        {
            _staminaToggle.isOn = _toggleAllNotifications;
            _raidToggle.isOn = _toggleAllNotifications;
            _salesToggle.isOn = _toggleAllNotifications;

            int saveinteger = _toggleAllNotifications == true ? 1 : 0;

            PlayerPrefs.SetInt(LocalNotificationType.Defaut.ToString(), saveinteger);

            _toggleAllNotifications = !_toggleAllNotifications;

        }

        /// <summary>
        /// Each of these handlers stores 1 for on and 0 for off under its own type's key.
        /// </summary>
        public void SetStaminaNotif(bool isOn)
        {
            int saveinteger = isOn == true ? 1 : 0;

            PlayerPrefs.SetInt(LocalNotificationType.stamina_notif.ToString(), saveinteger);
        }

        public void SetRaidNotif(bool isOn)
        {
            int saveinteger = isOn == true ? 1 : 0;

            PlayerPrefs.SetInt(LocalNotificationType.raid_notif.ToString(), saveinteger);
        }

        public void SetLeaderboardNotif(bool isOn)
        {
            int saveinteger = isOn == true ? 1 : 0;

            PlayerPrefs.SetInt(LocalNotificationType.Leaderboard.ToString(), saveinteger);
        }

        public void SetSalesNotif(bool isOn)
        {
            int saveinteger = isOn == true ? 1 : 0;

            PlayerPrefs.SetInt(LocalNotificationType.Sales.ToString(), saveinteger);
        }
    }
}
