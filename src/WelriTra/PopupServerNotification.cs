/*
 * Walks one server notification through a popup in steps, each triggered by a call to
 * ShowNextMessageOrClaimReward. A leaderboard-end notification first shows a localised season-end
 * message. Then each stored message shows in order, with null entries skipped. After that, any
 * rewards are claimed through a server action, or the notification is consumed and the popup
 * closed. Titles and texts come from a localisation key when given, else from a per-language
 * dictionary. Show and Hide double as show and hide event handlers, clearing the tutorial overlay
 * during tutorial rewards and restoring it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelriTra.Tutorial;

namespace WelriTra
{
    public class PopupServerNotification : Popup, IShowEvent, IHideEvent {
        
        [SerializeField] Text title;
        [SerializeField] Text textNormal;
        [SerializeField] Text textWithImage;
        [SerializeField] Image image;
        [SerializeField] Button okButton;
        
        Data.ServerNotification notification;
        /// <summary>
        /// Index of the next message to show. It only grows, so each message is shown at most once
        /// per popup.
        /// </summary>
        int messageTracker = 0;
        bool seasonEndShown;


        public void PrepareAndShowPopup(Data.ServerNotification notification) {
            this.notification = notification;
            
            // The first step is taken right away. When there are neither messages nor rewards and
            // no season end, it consumes the notification and closes before anything is shown.
            ShowNextMessageOrClaimReward();
            if (notification.Messages.Count() > 0 || notification.Rewards.Count() > 0) {
                Show();
            }
        }

        public void ShowNextMessageOrClaimReward() {
            if (notification.Type == Data.NotificationType.LeaderboardEnd && !seasonEndShown)
            {
                Data.PopupData popupData = new Data.PopupData();
                // Any non-null image URL makes RefreshText pick the image layout, so the
                // season-end message uses it.
                popupData.ImageUrl = "placeholder";
                string seasonEndTitle = Localisation.GetFormattedText("notification_season_end_title");
                popupData.InsertLocalisedTitle(Localisation.Language, seasonEndTitle);
                string messageKey = notification.Rewards.Count() > 0 ? "notification_season_end_rewards" : "notification_season_end_no_rewards";
                string seasonEndMessage = Localisation.GetFormattedText(messageKey, notification.LeaderboardRank);
                popupData.InsertLocalisedMessage(Localisation.Language, seasonEndMessage);
                RefreshPopup(popupData);
                seasonEndShown = true;
            } else if (notification.Messages.Count() > 0 && messageTracker < notification.Messages.Length) {
                Data.PopupData popupData = notification.Messages[messageTracker];
                messageTracker++;
                if(popupData != null)
                {
                    RefreshPopup(popupData);
                }
                else
                {
                    ShowNextMessageOrClaimReward();
                }
            } else if (notification.Rewards.Count() > 0) {
                ClaimRewards();
            } else {
                ConsumeNotification();
            }
        }

        void RefreshPopup(Data.PopupData popupData) {
            RefreshTitle(popupData);
            RefreshText(popupData);
        }

        void RefreshTitle(Data.PopupData popupData) {
            print($"refresh title {GetLocalizedText(popupData.LocalizedTitle, popupData.TitleKey)} with {popupData.LocalizedTitle}{popupData.TitleKey}");
            title.text = GetLocalizedText(popupData.LocalizedTitle, popupData.TitleKey);
        }
        
        void RefreshText(Data.PopupData popupData) {
            // The layout is chosen only by whether ImageUrl is null. No image is loaded here.
            string formatedText = GetLocalizedText(popupData.LocalizedMessage, popupData.MessageKey);
            if (popupData.ImageUrl != null)
            { // Popup with image
                PreparePopupWithImage();
                textWithImage.text = formatedText;
            } else { // Popup without image
                PreparePopupWithoutImage();
                textNormal.text = formatedText;
            }
        }

        /// <summary>
        /// A non-empty key wins, then the current language's entry, then the "English" entry. If
        /// none of these exist, the text is empty.
        /// </summary>
        static string GetLocalizedText(Dictionary<string, string> localizedDic, string key) {
            // Check if JSON key is provided
            if (key != null && key != String.Empty)
            {
                return Localisation.GetFormattedText(key);
            }
            // Else check if default localized text is available to current language
            else if (localizedDic != null && localizedDic.ContainsKey(Localisation.Language))
            {
                return localizedDic[Localisation.Language];
            }
            // Else check for default localized text in english
            else if (localizedDic != null && localizedDic.ContainsKey("English"))
            {
                return localizedDic["English"];
            } 
            else
            {
                return String.Empty;
            }
        }
        
        void PreparePopupWithImage() {
            textNormal.gameObject.SetActive(false);
            textWithImage.gameObject.SetActive(true);
            image.gameObject.SetActive(true);
            
        }
        
        void PreparePopupWithoutImage() {
            textNormal.gameObject.SetActive(true);
            textWithImage.gameObject.SetActive(false);
            image.gameObject.SetActive(false);
        }

        void ConsumeNotification() {
            SendConsumeNotificationAction();
            Close();
        }

        /// <summary>
        /// Hides the OK button while claiming, so no further step can be triggered until the server
        /// answers.
        /// </summary>
        void ClaimRewards() {
            PreparePopupWithoutImage();
            textNormal.text = Localisation.GetFormattedText("popup_info_claiming");
            okButton.gameObject.SetActive(false);
            SendClaimRewardsAction();
        }

        void SendConsumeNotificationAction() {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("notification_id", notification.Id);

            IServerAction consumeNotificationRequest = new ServerAction(
                actionName: "consume_notification",
                scriptUrl: ServerConnection.ApiPath,
                parameters: parameters,
                successCallback: OnConsumeSuccess,
                failureCallback: OnConsumeFailure);

            ActionManager.ExecuteAction(consumeNotificationRequest);
        }

        void OnConsumeSuccess(Dictionary<string, object> jsondDict)
        {
            Debug.LogFormat("Notification {0} consume successful", notification.Id);
        }

        void OnConsumeFailure(ErrorResponse error)
        {
            Debug.LogError("Something didn't work when consuming notification " + notification.Id);
            Debug.LogError(error.Type + ": " + error.Message);
        }

        void SendClaimRewardsAction() {
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("notification_id", notification.Id);

            IServerAction claimNotificationRequest = new ServerAction(
                actionName: "consume_notification",
                scriptUrl: ServerConnection.ApiPath,
                parameters: parameters,
                successCallback: OnClaimSuccess,
                failureCallback: OnClaimFailure);

            ActionManager.ExecuteAction(claimNotificationRequest);
        }

        void OnClaimSuccess(Dictionary<string, object> jsondDict)
        {
            // Rewards are handed out only after the server accepts the claim, then the popup
            // closes.
            RewardHandling.HandleRewards(notification.Rewards, notification.PlayerHasLinkedWallet);
            Close();
        }

        void OnClaimFailure(ErrorResponse error)
        {
            textNormal.text = Localisation.GetFormattedText("notification_claim_fail");
            Debug.LogError("Something didn't work when claiming a notification...");
            Debug.LogError(error.Type + ": " + error.Message);
            // The failure text is set just before closing, so it shows only during the hide
            // transition.
            Close();
        }

        public void Show() {
            // When the tutorial player exists and this is a tutorial reward, the tutorial overlay
            // is cleared so it does not cover the popup.
            if (FindObjectOfType<TutorialPlayer>() != null && 
                WelriTra.Tutorial.TutorialManager.IsRewardForTutorial) {
                FindObjectOfType<TutorialPlayer>().Clear(true);
            }
        }

        public void Hide() {
            // Any tutorial player present is returned to its last state when the popup hides.
            if (FindObjectOfType<TutorialPlayer>() != null) {
                FindObjectOfType<TutorialPlayer>().ShowAsLastState();
            }
        }
    }
}
