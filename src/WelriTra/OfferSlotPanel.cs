/*
 * References to the UI elements of one offer slot for other code to fill in: image, description,
 * currency, price, buy button, flags and time-left updater.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
    public class OfferSlotPanel : MonoBehaviour
    {
        public Image image;
        public Text description;
        public Image currencyImage;
        public Text price;
        public Button buyButton;
        public Image bestOfferFlag;
        public Image popularFlag;
        public Image timeLeftFlag;
        public TimeLeftUpdater timeUpdater;
    }
}
