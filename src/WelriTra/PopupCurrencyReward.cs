/*
 * Reward popup with a fixed set of slots. Callers fill slot i with an icon and an amount, either
 * from a list of resource rewards or one slot at a time. The tutorial overlay is cleared on show
 * when the reward belongs to the tutorial, and restored on hide. Hide also deactivates every slot,
 * so the next display starts empty.
 */
using WelriTra.Data;
using WelriTra.Tutorial;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
    public class PopupCurrencyReward : Popup, IShowEvent, IHideEvent
    {
        [SerializeField] private Text _message;
        [SerializeField] private GameObject[] _rewards;

        public void SetMessage(string message)
        {
            _message.text = message;
        }

        /// <summary>
        /// The header's plural comes from the full reward count, including rewards skipped below. A
        /// skipped reward leaves its slot inactive while later rewards keep their own indexes.
        /// </summary>
        public void DisplayResourceRewards(Reward[] rewards)
        {
            SetMessage(Localisation.GetFormattedText("popup_GotReward" + Localisation.GetPluralSuffix(rewards.Length)));

            for (var i = 0; i < rewards.Length; i++)
            {
                var reward = rewards[i];
                if (reward.Type != RewardType.Resource)
                {
                    Debug.LogError("Displaying non-resource in " + name);
                    continue;
                }

                var sprite = GameSettings.CurrencyGuiData.GetSprite(reward.ResourceType);
                // The sprite is looked up by resource type. RewardType.None is passed as the
                // reward type, so the stamina branch never applies here.
                DisplayRewardItem(i, sprite, reward.ResourceAmount.ToString(), RewardType.None);
            }
        }

        public void DisplayReward(int i, RewardType rewardType, string value)
        {
            var sprite = GameSettings.CurrencyGuiData.GetSprite(rewardType);
            DisplayRewardItem(i, sprite, value, rewardType);
        }

        private void DisplayRewardItem(int i, Sprite sprite, string value,RewardType rewardType)
        {
            // An index past the last slot is logged and ignored.
            if (i >= _rewards.Length)
            {
                Debug.LogError("the Reward Handler is requesting to display more reward than there are available on the popup.");
                return;
            }
            _rewards[i].SetActive(true);
            // A stamina refill shown earlier in this slot hid its text.
            _rewards[i].GetComponentInChildren<Text>(true).gameObject.SetActive(true);
            // With no sprite, the icon is hidden and the text shows the localized type name
            // together with the value instead.
            if (sprite == null)
            {
                _rewards[i].GetComponentInChildren<Image>().enabled = false;
                Debug.LogWarning("Sprite not found for reward of type " + rewardType + ". Sprite has been hidden.");
                var rewardTypeName = Localisation.GetRawText("rewardType_" + rewardType);
                _rewards[i].GetComponentInChildren<Text>().text = Localisation.GetFormattedText("reward_type_and_value", rewardTypeName, value);
            }
            else
            {
                _rewards[i].GetComponentInChildren<Image>().enabled = true;
                _rewards[i].GetComponentInChildren<Image>().sprite = sprite;
                // A stamina refill shows only its icon and replaces the header with the refill
                // message.
                if (rewardType == RewardType.RefillStamina)
                {
                    _rewards[i].GetComponentInChildren<Text>().gameObject.SetActive(false);
                    SetMessage(Localisation.GetFormattedText("popup_staminaRefilled"));
                }
                else
                {
                    _rewards[i].GetComponentInChildren<Text>().text = Localisation.Number(value);
                }
            }
        }

        /// <summary>
        /// Public methods that also implement IShowEvent and IHideEvent.
        /// </summary>
        public void Show()
        {
            if (FindObjectOfType<TutorialPlayer>() != null && TutorialManager.IsRewardForTutorial)
            {
                FindObjectOfType<TutorialPlayer>().Clear(true);
            }
        }
        public void Hide()
        {
            if (FindObjectOfType<TutorialPlayer>() != null)
            {
                FindObjectOfType<TutorialPlayer>().ShowAsLastState();
            }

            foreach (var reward in _rewards)
            {
                reward.SetActive(false);
            }
        }
    }
}
