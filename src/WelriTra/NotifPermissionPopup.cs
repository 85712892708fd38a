/*
 * Popup with two choices, each of which closes it afterwards. One opens notification settings,
 * first initialising local notifications through the scene's NotificationManager if they are not
 * yet initialised. The other shows an info message about turning notifications off.
 */
using UnityEngine;

namespace WelriTra
{
    public class NotifPermissionPopup : Popup
    {
        [SerializeField]
        private NotificationSettingsPopup _notifSettingsPopup;

        public void OpenSettingsInfos()
        {
            InitialiseLocalNotifIfNecessary();

            PopupDisplayer.Instance.DisplayPopup(_notifSettingsPopup);

            Close();
        }
        public void OpenCloseInfos()
        {
            PopupDisplayer.Instance.NewInfoPopup(Localisation.GetFormattedText("notif_permission_popup_disable_info_message"));

            Close();
        }

        private void InitialiseLocalNotifIfNecessary()
        {
            NotificationManager notifManager = FindObjectOfType<NotificationManager>();
            if (!UniLocalNotification.IsInitialized)
            {
                notifManager.InitializeLocalNotificaiton();
            }
        }
    }
}
