/*
 * Level-up popup that animates the level number, and outside PvP the max stamina, from old values
 * to new ones. ShowForAutoClaimedReward stores the values and shows the popup. AnimatePopup writes
 * the old values and starts scale animations after 0.5 seconds. OnAnimationStarting writes the new
 * values, and OnAnimationDone reveals the "+1". Showing clears any tutorial overlay and hiding
 * restores it.
 */
namespace WelriTra {
	using System.Linq;
	using WelriTra.Tutorial;
	using Tools;
	using UnityEngine;
	using UnityEngine.UI;

	public class LevelUpPopup : Popup, IShowEvent, IHideEvent, IDisplayEvent {
	
		[SerializeField]
		private Text _levelText;
		[SerializeField]
		private Text _staminaText;
		[SerializeField]
		private Text _plusOneText;

		private Color _transparentColor = new Color(0, 0, 0, 0);
		[SerializeField]
		private Color _startPlusOneColor;

		[SerializeField]
		private Text _rankDownTitle;
		[SerializeField]
		private Text _rankDownText;
	
		private int _maxStamina;
		private int _previousLevel;
		private int _newLevel;
		private bool _isPvp = false;

		public void ShowForAutoClaimedReward(Data.ClaimableReward reward, int level, bool isPvp = false, bool down = false) {
			// Returns early if the popup object has been destroyed.
			if (this == null) return;
			if (reward != null) {
				// A rank-down starts from a level two above the argument and ends one above it.
				// For example, level 4 going down shows 6 → 5, while going up shows 4 → 5.
				_previousLevel = down ? level + 2 : level;
				_newLevel = level + 1;
				_isPvp = isPvp;
				if(!isPvp) {
					// A non-PvP reward must contain a MaxStamina entry, because First throws when
					// there is none.
					_maxStamina = reward.Rewards.First(r => r.Type == Data.RewardType.MaxStamina).Value;
				}

				ShowPopup();
				AnimatePopup();
			}
		}

		private void AnimatePopup() {
			if(!_isPvp) {
				// Starts at one below the new maximum, so the animation shows a rise of exactly
				// one.
				_staminaText.text = Localisation.Number(_maxStamina - 1);
				// The "+1" stays hidden until OnAnimationDone sets its colour back.
				_plusOneText.color = _transparentColor;
			}

			_levelText.text = Localisation.Number(_previousLevel);

			if(!_isPvp) {
				_staminaText.GetComponent<ScaleAnimation>().PlayWithDelay(0.5f);
			}
			_levelText.GetComponent<ScaleAnimation>().PlayWithDelay(0.5f);
		}

		public void OnAnimationStarting() {
			if(!_isPvp) {
				_staminaText.text = Localisation.Number(_maxStamina);
			}
			_levelText.text = Localisation.Number(_newLevel);
		}

		public void OnAnimationDone() {
			if (!_isPvp) {
				_plusOneText.color = _startPlusOneColor;
			}
		}

		void IShowEvent.Show() {
			if (FindObjectOfType<TutorialPlayer>() != null) {
				FindObjectOfType<TutorialPlayer>().Clear(true);
			}
		}

		void IHideEvent.Hide() {
			if (FindObjectOfType<TutorialPlayer>() != null) {
				FindObjectOfType<TutorialPlayer>().ShowAsLastState();
			}
		}
	}
}
