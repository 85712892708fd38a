/*
 * Displays one achievement's progress within its current tier: a level or PvP rank label, points
 * since the previous limit over the tier size, a bar scaled to that fraction, and the next reward
 * of the chosen type. Null progress shows dashes and an empty bar. Every UI reference is optional
 * except the bar, whose full width Awake records.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelriTra.Data;

namespace WelriTra
{
    public class ScoreProgress : MonoBehaviour
    {
        [SerializeField]
        private RewardType _rewardType;

        [SerializeField]
        private Text _level;
        [SerializeField]
        private Image _progressionBar;
        [SerializeField]
        private Text _progressValue;
        [SerializeField]
        private Text _rewardValue;
        [SerializeField]
        private bool _isPvp = false;

        private float _fullProgBarWidth;

        public void Refresh(AchievementProgress achievProgress)
        {
            if (this != null)
            {
                // Show an empty bar when there's no status.
                if (achievProgress == null)
                {
                    if (_level != null) { _level.text = "-"; }
                    if (_progressValue != null) { _progressValue.text = "-/-"; }
                    if (_progressionBar != null) { _progressionBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0); }
                    if (_rewardValue != null) { _rewardValue.text = "-"; }
                }
                else
                {
                    // Progress is measured inside the tier: PreviousLimit 100, CurrentLimit 250
                    // and Points 160 give 60/150 and a bar at 40% of full width.
                    int relPoints = achievProgress.Points - achievProgress.PreviousLimit;
                    int range = achievProgress.CurrentLimit - achievProgress.PreviousLimit;

                    if (_level != null) { 

                        if (_isPvp)
                        {
                            // PvP uses the rank string for the level instead of a number.
                            _level.text = PvpUtil.GetPvpRankString(achievProgress.Level);
                        } 
                        else
                        {
                            // The level is zero-based here, so level 0 displays as 1.
                            _level.text = (achievProgress.Level + 1).ToString();
                        }

                    }

                    if (_progressValue != null) { _progressValue.text = Localisation.Number(relPoints) + "/" + Localisation.Number(range); }
                    if (_progressionBar != null)
                    {
                        float progressWidth = _fullProgBarWidth / range * relPoints;
                        // Clamping keeps points below the previous limit at zero width and points
                        // beyond the current limit at full width.
                        progressWidth = Mathf.Clamp(progressWidth, 0, _fullProgBarWidth);
                        _progressionBar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, progressWidth);
                    }

                    if (_rewardValue != null)
                    {
                        Reward reward = null;

                        if (achievProgress.NextRewards != null && achievProgress.NextRewards.Count > 0)
                        {
                            // Takes the first upcoming reward of _rewardType; if there is none,
                            // the text is empty.
                            reward = achievProgress.NextRewards.FirstOrDefault(r => r.Type == _rewardType);
                        }

                        _rewardValue.text = (reward == null ? string.Empty : Localisation.Number(reward.Value));
                    }
                }
            }
        }

        private void Awake()
        {
            // The full width is read from the layout in Awake, before any Refresh resizes the bar.
            _fullProgBarWidth = _progressionBar.rectTransform.rect.width;
        }
    }
}
