using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace WelriTra
{
	/// <summary>
	/// A campaign pin on the map. Setup picks the pin sprite from the state and boss flag, lights
	/// one star child per completed star, hides the roadblock and adds the click callback.
	/// SetupRoadblock must follow Setup, since Setup hides the sign and chains; while the roadblock
	/// is locked, it swaps the click action for a locked message.
	/// </summary>
	public class MapPoint : MonoBehaviour
	{

        /// <summary>
        /// MapFactory casts a completed-star count to this enum, so New must stay 0 and the star
        /// members must stay in count order; the last three serve as pin sprite keys.
        /// </summary>
        public enum State
        {
            New,
            OneStar,
            TwoStars,
            ThreeStars,
            FourStars,
            FiveStars,
            SixStars,
            SevenStars,
            Normal,
            NewBoss,
            Boss,
        }

		[SerializeField]
		private Button _button;

		public Button Button { get { return _button; } }

		[SerializeField]
		private Image _mainImage;
		[SerializeField]
		private Text _label;


		[Space]
		[SerializeField]
		private RectTransform _roadblockChains;
		[SerializeField]
		private RectTransform _roadblockSign;
		[SerializeField]
		private Text _roadblockSignText;
		[SerializeField]
		private Image _roadblockStarImage;

		[SerializeField]
		private Transform _starGroup;


		public void Setup(State state, string label, bool boss, UnityEngine.Events.UnityAction onClickCallback)
		{
			_label.text = Localisation.GetTranslationIfNeeded(label);
            // A campaign with no completed star uses the new sprite; any other state uses the
            // normal sprite and lights its stars.
            if (state == State.New)
            {
                _mainImage.sprite = boss ? GameSettings.CampaignPinsGuiData.GetSprite(State.NewBoss) : GameSettings.CampaignPinsGuiData.GetSprite(State.New);
            }
            else
			{
				_mainImage.sprite = boss ? GameSettings.CampaignPinsGuiData.GetSprite(State.Boss) : GameSettings.CampaignPinsGuiData.GetSprite(State.Normal);
				EnableFinishedStars(state);
			}

			_roadblockChains.gameObject.SetActive(false);
			_roadblockSign.gameObject.SetActive(false);

			if(_button.onClick == null)
			{
				_button.onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
			}
			_button.onClick.AddListener(onClickCallback);
		}

		public void SetupRoadblock(bool unlocked, int unlockedStars, int requiredStars, UnityEngine.Events.UnityAction lockedMessageAction)
		{
			_roadblockChains.gameObject.SetActive(!unlocked);
			_roadblockSign.gameObject.SetActive(true);

			string bossText = Localisation.GetFormattedText("gamevoc_boss");
			// Unlocked shows the boss label; locked shows progress such as 9/12.
			_roadblockSignText.text = unlocked ? bossText : Localisation.Number(unlockedStars) + "/" + Localisation.Number(requiredStars);

			_roadblockStarImage.gameObject.SetActive(!unlocked);

			//Setup button to show a message where the player needs more stars
			if(unlocked == false)
			{
				// Removing all listeners drops the callback Setup added, so a locked pin only
				// shows the message.
				_button.onClick.RemoveAllListeners();
				_button.onClick.AddListener(lockedMessageAction);
			}
		}

		private void EnableFinishedStars(State state)
		{
			// Enables the first (int)state children of _starGroup, e.g. TwoStars turns on children
			// 0 and 1. It never disables any, and the group needs at least that many children.
			for(int i = 0; i < (int)state; i++)
			{
				_starGroup.GetChild(i).gameObject.SetActive(true);
			}
		}

		private IEnumerator SetCallback(UnityEngine.Events.UnityAction onClickCallback)
		{
			// Waits one frame before adding the listener, creating the click event first if it is
			// missing.
			yield return null;

			if(_button.onClick == null)
			{
				_button.onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
			}
			_button.onClick.AddListener(onClickCallback);
		}
	}
}
