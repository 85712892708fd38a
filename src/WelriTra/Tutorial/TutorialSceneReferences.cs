/*
 * Turns ButtonName values into live Selectables for the tutorial. FirstCampaign, BuyCardOffer,
 * CollectQuest and ClaimAchiev are looked up in the current scene each time; every other name
 * comes from the inspector-filled _references array on the TutorialSceneReferences object found in
 * the scene. Failed lookups log and return null, and a missing achievement claim button also
 * triggers TutorialManager's error exit.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra.Tutorial
{
    public class TutorialSceneReferences : MonoBehaviour
    {
        public TutorialPlayer TutorialPlayer;

        public ButtonReference[] _references;
        [Header("Only in play scene")]
        public Image CardDetailsPanel;
        public List<Renderer> TeamSpeed;

        /// <summary>
        /// Every access searches the scene again, and GetButton can read it several times per call.
        /// </summary>
        private static TutorialSceneReferences Instance { get { return FindObjectOfType<TutorialSceneReferences>(); } }

        public static Selectable GetButton(ButtonName name)
        {
            if (name == ButtonName.FirstCampaign) return FindCampaignButton(0);
            if (name == ButtonName.BuyCardOffer) return FindTutorialShopOffer();
            if (name == ButtonName.CollectQuest) return FindQuestClaimButton();
            if (name == ButtonName.ClaimAchiev)
            {
                Selectable claimButton = FindAchievClaimButton();
                if (claimButton == null)
                {
                    // The error exit is requested, but null is still returned to the caller.
                    FindObjectOfType<TutorialManager>().TutorialErrorSafeExit("No achievement claim button available.", false);
                }
                return claimButton;
            }

            if (Instance == null)
            {
                Debug.LogError("No instance of TutorialSceneReferences.");
                return null;
            }

            // If a name appears more than once in _references, the first matching entry wins.
            var reference = Instance._references.FirstOrDefault(r => r.name == name);
            if (reference != null) return reference.button;

            Debug.LogWarningFormat(Instance, "TutorialSceneReferences: Button {0} not found on script instance {1}.",
                name, Instance.name);
            return null;
        }

        private static Selectable FindCampaignButton(int campaignIndex)
        {
            MapFactory m = FindObjectOfType<MapFactory>();
            if (m == null)
            {
                Debug.LogError("Tutorial error: MapFactory missing (are we in the Main scene?)");
                return null;
            }
            var points = m.MapPoints;
            // Index 0 needs at least one map point; with an empty or null array, this logs an
            // error and returns null.
            if (points != null && points.Length > campaignIndex) return points[campaignIndex].Button;
            Debug.LogErrorFormat("Tutorial error: campaign button not found (campaign index = {0})", campaignIndex);
            return null;
        }

        private static Selectable FindTutorialShopOffer()
        {
            var offer = ShopPanel.tutorialOfferSlot;
            // The Unity object check returns null both when no offer slot is set and when it has
            // been destroyed.
            return offer ? offer.buyButton : null;
        }

        private static Selectable FindQuestClaimButton()
        {
            if (Instance == null)
            {
                Debug.LogError("No instance of TutorialSceneReferences.");
                return null;
            }
            // Looks only among active children for the panel; assumes the popup displayer exists,
            // and returns null when no panel is active.
            var panel = FindObjectOfType<PopupDisplayer>().transform.GetComponentInChildren<QuestPanel>(false);
            return panel ? panel.ClaimButton : null;
        }

        private static Selectable FindAchievClaimButton()
        {
            if (Instance == null)
            {
                Debug.LogError("No instance of TutorialSceneReferences.");
                return null;
            }
            // Only active children of the popup displayer are searched, so an inactive achievement
            // popup counts as missing. The search runs again to fetch ClaimButton.
            if(FindObjectOfType<PopupDisplayer>().transform.GetComponentInChildren<AchievementInfoPopup>() == null)
            {
                return null;
            }
            else
            {
                return FindObjectOfType<PopupDisplayer>().transform.GetComponentInChildren<AchievementInfoPopup>().ClaimButton;
            }
        }

    }
}
