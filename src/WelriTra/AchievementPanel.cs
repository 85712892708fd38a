/*
 * Shows one achievement's icon, title, stars, progress bar and claim button, and claims its
 * pending rewards from the server. Both the Kind setter and Start call InitializeAchivementPrefab.
 * That method also records the full bar width that Refresh scales against, so it must run before
 * Refresh for the bar to get any width. Refresh copies the pending rewards into a local list, and
 * the claim button shows while that list is not empty. Each successful claim drops the first entry
 * and asks the PlayerScreen to refresh.
 */
using Data = WelriTra.Data;

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelriTra;


namespace WelriTra
{
	public class AchievementPanel : MonoBehaviour
	{
		[SerializeField]
		private Data.AchievementKind _kind;

		public string Title { get; set; }

		[SerializeField]
		private Image[] _stars;
		[SerializeField]
		private Image _progressionBar;
		[SerializeField]
		private Text _progressValue;

        [SerializeField]
        public Button _claimButton;

        [SerializeField]
		private Sprite[] _starSprites;

		[SerializeField]
        private Text _title;

		[SerializeField]
        private Image _image;

		[SerializeField]
        private Sprite[] _achievementSprites;

		/// <summary>
		/// Taken once from the bar's laid-out width; zero means it has not been taken yet.
		/// </summary>
		private float _fullProgBarWidth;
		/// <summary>
		/// The last non-null progress passed to Refresh; ShowAchievementInfo hands it to the info
		/// popup.
		/// </summary>
		private Data.AchievementProgressClaimable _lastAchievProgress;

		private List<Data.ClaimableReward> _pendingRewards = new List<Data.ClaimableReward>();

		private PlayerScreen _playerScreenRef;

        #region Properties

        public Data.AchievementKind Kind
        {
            get
            {	
				return _kind;
			}

			set
			{	
				_kind = value;
				// Reassigning Kind runs setup again, so the title and icon follow the new kind.
				InitializeAchivementPrefab(_kind);
			}
		}

		#endregion

		#region Events

		private void ClaimReward()
		{
			if (this != null && _pendingRewards != null && _pendingRewards.Count > 0)
			{
				if (PopupDisplayer.AchievementPopupDisplayed.Contains(Kind))
				{
					PopupDisplayer.AchievementPopupDisplayed.Remove(Kind);
				}

				ShowClaimReward(Kind, (success) =>
				{
					if (success)
					{
						// The server callback can arrive after the panel is destroyed; Unity's
						// overloaded comparison reports a destroyed object as null.
						if (this != null)
						{	
							// Drops the first entry only; the claim button is not updated here,
							// only by the next Refresh.
							_pendingRewards.RemoveAt(0);

							if(_playerScreenRef != null)
							{
								_playerScreenRef.RefreshPlayerPage();
							}
							else
							{
								Debug.LogWarning("Reference to player page for refreshing is null.");
							}
						}
					}
				});
			}
		}

		#endregion

		public static void ShowClaimReward(Data.AchievementKind kind, Action<bool> optionalCallback = null)
		{
			string infoText = Localisation.GetFormattedText("popup_info_claiming");
			PopupInfo claimRewardPopup = PopupMessageManager.NewInfoPopup(infoText, false);
			// Shown without a close button; the server callback is what closes it.
			claimRewardPopup.ShowCloseButton = false;

			/*
			 * The first letter of the achievement kind needs to be lower case
			 * in order follow the 'achievementCode' format of the tutorial milestones.
			 */
			string kindKey = kind.ToString();
			// For example, MountainMiners becomes "mountainMinersAchievement".
			kindKey = Char.ToLowerInvariant(kindKey[0]) + kindKey.Substring(1) + "Achievement";

			ServerConnection.ClaimReward(
				ServerConnection.RewardSource.Achievement,
				kindKey,
				delegate (Data.Reward[] rewards, string errMsg)
				{
					if (claimRewardPopup != null && !claimRewardPopup.closed)
					{
						// AllowClosing is set first so Close is not refused; the closed check
						// skips a popup that is already gone.
						claimRewardPopup.AllowClosing = true;
						claimRewardPopup.Close();
					}

					// Success means there is no error message; the returned rewards are not used
					// here.
					optionalCallback?.Invoke(errMsg == null);
				}
			);
		}

		public void Refresh(Data.AchievementProgressClaimable achievProgress)
		{
			// Guards against calls on a panel Unity has already destroyed.
			if (this == null)
			{
				return;
			}

			// Cleared even for null progress, so the claim button hides in that case too.
			_pendingRewards.Clear();

			if (achievProgress == null)
			{
				_stars.ForEach((s) => s.gameObject.SetActive(false));
				_progressionBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
				_progressValue.text = "-/-";
			}
			else
			{
				_lastAchievProgress = achievProgress;
				// Both values are measured from the previous tier limit.
				int progress = (achievProgress.Points - achievProgress.PreviousLimit);
				int barSize = (achievProgress.CurrentLimit - achievProgress.PreviousLimit);

				if (_stars.Length > 0)
				{
					// Level fraction scaled to star count, less 0.2 so a tier shows a full star
					// only once clearly passed. E.g. level 3 of 5 with 3 stars: 1.8-0.2=1.6, one
					// full star, then sprite index round(0.6*(sprite count-1)), the last being whole.
					float f = (float)achievProgress.Level / (float)achievProgress.LevelMax * _stars.Length;
					f -= 0.2f;
					int i = Mathf.FloorToInt(Mathf.Max(0f, f));
					int n = Mathf.RoundToInt((f - i) * (_starSprites.Length - 1));

					int s;
					for (s = 0; s < i; s++)
					{
						_stars[s].sprite = _starSprites.Last();
						_stars[s].gameObject.SetActive(true);
					}

					if (s < _stars.Length)
					{
						// n can be negative below the first tier. Level 0 gives f = -0.2 and i =
						// 0, and with 5 sprites n = round(-0.8) = -1, so no partial star shows and
						// every star is hidden. With 3 sprites n rounds to 0 and sprite 0 is
						// shown.
						if (n >= 0)
						{
							_stars[s].sprite = _starSprites[n];
							_stars[s].gameObject.SetActive(true);
							s++;
						}

						for (; s < _stars.Length; s++)
						{
							_stars[s].gameObject.SetActive(false);
						}
					}
				}

				// Width per point times points: full width 300, limits 100 to 200 and 150 points
				// give 3 × 50 = 150.
				float prog = (_fullProgBarWidth / barSize) * progress;
				// At the maximum level the bar is drawn full, whatever the ratio gives.
				if (achievProgress.Level == achievProgress.LevelMax)
				{
					prog = _fullProgBarWidth;
				}
				_progressionBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, prog);

				if (achievProgress.Level == achievProgress.LevelMax)
				{
					_progressValue.text = Localisation.GetFormattedText("achiev_progress_completed");
				}
				else
				{
					_progressValue.text = Localisation.Number(progress) + "/" + Localisation.Number(barSize);
				}

				// These entries feed the local list that ClaimReward consumes.
				if (achievProgress.PendingRewards != null)
					_pendingRewards.AddRange(achievProgress.PendingRewards);
			}

			RefreshClaimButton();
		}

		private void RefreshClaimButton()
		{
			_claimButton.gameObject.SetActive(_pendingRewards != null && _pendingRewards.Count > 0);
		}

        public void ShowAchievementInfo()
        {
			// Passes null if no non-null progress has been refreshed yet.
			PopupDisplayer.Instance.RegisterAchievementPopup(_kind, _lastAchievProgress);
        }

		public void InitializeAchivementPrefab(Data.AchievementKind kind)
		{
			// The zero guard stops later calls from reading the width after Refresh has resized
			// the bar.
			if (_fullProgBarWidth == 0)
			{
				_fullProgBarWidth = _progressionBar.rectTransform.rect.width;
			}

			Title = Localisation.GetFormattedText("achievKind_title_" + kind.ToString());
			_title.text = Title;

			switch (kind)
			{
				case Data.AchievementKind.Blockchain:
					// The index for each kind fixes the order the sprites must be assigned in, and
					// these kinds use entries 0 to 8.
					_image.sprite = _achievementSprites[0];
					break;
				case Data.AchievementKind.Crystallize:
					_image.sprite = _achievementSprites[1];
					break;
				case Data.AchievementKind.Fusion:
					_image.sprite = _achievementSprites[2];
					break;
				case Data.AchievementKind.Lair:
					_image.sprite = _achievementSprites[3];
					break;
				case Data.AchievementKind.MechAndMagic:
					_image.sprite = _achievementSprites[4];
					break;
				case Data.AchievementKind.MountainMiners:
					_image.sprite = _achievementSprites[5];
					break;
				case Data.AchievementKind.Quests:
					_image.sprite = _achievementSprites[6];
					break;
				case Data.AchievementKind.TownsOfTrade:
					_image.sprite = _achievementSprites[7];
					break;
				case Data.AchievementKind.Askian:
					_image.sprite = _achievementSprites[8];
					break;
				case Data.AchievementKind.CompleteFirstTwoLevels:
				case Data.AchievementKind.CompleteFirstFourLevels:
				case Data.AchievementKind.UpgradeCard:
					// These achievemnts doesn't have a sprite.
					_image.sprite = null;
					break;
				// An unhandled kind keeps whatever sprite the image already had.
				default:
					Debug.LogWarning("Unhandled AchievementKind " + kind + " in AchievementPanel initilization.");
					break;
			}
		}

		private void Start()
		{
			// Looked up once here; if none is found, each later successful claim logs a warning
			// instead of refreshing.
			_playerScreenRef = FindObjectOfType<PlayerScreen>();
			
            // Uses the serialized kind, so a panel placed in the scene sets itself up without Kind
            // being assigned.
            InitializeAchivementPrefab(_kind);

			// ClaimReward is wired only once Start has run.
			_claimButton.onClick.AddListener(ClaimReward);
		}
	}
}
