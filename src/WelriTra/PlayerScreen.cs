/*
 * Player profile screen. Showing it closes the current popup and runs RefreshPlayerPage, which
 * resets every panel to empty, shows the loading panel and requests achievement and quest status.
 * The server's answer goes through the same Refresh method. Achievement panels are matched to
 * status fields by their Kind, and quest panels receive statuses by index. The PvP bar appears
 * only when multiplayer is enabled.
 */
using System.Linq;
using WelriTra.Data;
using WelriTra.Tutorial;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace WelriTra
{
    public class PlayerScreen : MonoBehaviour, IShowEvent, IShowFinishedEvent
    {
        [SerializeField] private Image _avatar;
        [SerializeField] private RectTransform _lazyAccountPanel;
        [SerializeField] private ScoreProgress _xpProgress;
        [SerializeField] private ScoreProgress _pvpProgress;
        [SerializeField] private RectTransform _regionAchievements;
        [SerializeField] private RectTransform _generalAchievements;
        [SerializeField] private RectTransform _quests;
        [SerializeField] private RectTransform _loadingPanel;
        [SerializeField] private RectTransform _pvpBar;

        private void Start()
        {
            _pvpBar.gameObject.SetActive(GameSettings.GameConstants.EnableMultiplayer);
        }

        /// <summary>
        /// The loading panel shows only when all three arguments are null, which is the placeholder
        /// call from RefreshPlayerPage. An answer that carries an error message hides the panel and
        /// shows the message in a popup.
        /// </summary>
        private void Refresh(AchievementsStatus achievStatus, QuestStatus[] questsStatuses, string errorMsg=null)
        {
            // Guards against an answer arriving after the screen was destroyed. Unity reports a
            // destroyed object as null.
            if (this != null)
            {
                _loadingPanel.gameObject.SetActive(achievStatus==null && questsStatuses==null && errorMsg==null);
                _generalAchievements.gameObject.SetActive(TutorialManager.AllowAchievementDisplay);
                _regionAchievements.gameObject.SetActive(TutorialManager.AllowAchievementDisplay);
                
                if(errorMsg != null)
                {
                    PopupMessageManager.ShowPopupMessage(errorMsg);
                }
                
                _avatar.gameObject.SetActive(!ServerConnection.IsLazyAccount);
                _lazyAccountPanel.gameObject.SetActive(ServerConnection.IsLazyAccount);
                if (achievStatus == null)
                {
                    _xpProgress.Refresh(null);
                    _pvpProgress.Refresh(null);
                    // Without the includeInactive flag, only panels currently active are reset
                    // here.
                    _regionAchievements.GetComponentsInChildren<AchievementPanel>().ForEach(a => a.Refresh(null));
                    _generalAchievements.GetComponentsInChildren<AchievementPanel>().ForEach(a => a.Refresh(null));
                    _quests.GetComponentsInChildren<QuestPanel>().ForEach(q => q.Refresh(null, false));
                }
                else
                {
                    // A missing XP or PvP achievement leaves that bar showing its previous value.
                    if (achievStatus.ExperienceAchievement != null)
                    {
                        _xpProgress.Refresh(achievStatus.ExperienceAchievement);
                    }
                    if (achievStatus.PvpExperienceAchievement != null)
                    {
                        _pvpProgress.Refresh(achievStatus.PvpExperienceAchievement);
                    }
                    // Inactive panels are included because a panel hidden by an earlier answer
                    // must be turned back on if its achievement now exists.
                    var achievementPanels =
                        _regionAchievements.GetComponentsInChildren<AchievementPanel>(true)
                            .Concat(_generalAchievements.GetComponentsInChildren<AchievementPanel>(true));
                    foreach (var achievementPanel in achievementPanels)
                    {
                        AchievementProgressClaimable achievementProgress = null;
                        switch (achievementPanel.Kind)
                        {
                            case AchievementKind.Quests:
                                achievementProgress = achievStatus.QuestsAchievement;
                                break;
                            case AchievementKind.Askian:
                                achievementProgress = achievStatus.AskianAchievement;
                                break;
                            case AchievementKind.Crystallize:
                                achievementProgress = achievStatus.CrystallizeAchievement;
                                break;
                            case AchievementKind.Fusion:
                                achievementProgress = achievStatus.FusionAchievement;
                                break;
                            case AchievementKind.Lair:
                                achievementProgress = achievStatus.LairAchievement;
                                break;
                            case AchievementKind.Blockchain:
                                achievementProgress = achievStatus.BlockchainAchievement;
                                break;
                            case AchievementKind.MountainMiners:
                                achievementProgress = achievStatus.MountainMinersAchievement;
                                break;
                            case AchievementKind.TownsOfTrade:
                                achievementProgress = achievStatus.TownsOfTradeAchievement;
                                break;
                            case AchievementKind.MechAndMagic:
                                achievementProgress = achievStatus.MechAndMagicAchievement;
                                break;
                            // An unknown kind leaves the progress null, so the panel below is
                            // hidden.
                            default:
                                Debug.LogWarning("Unsupported achievement kind: " + achievementPanel.Kind);
                                break;
                        }
                        // Each panel is visible exactly when the status has an entry for its kind.
                        achievementPanel.gameObject.SetActive(achievementProgress != null);
                        if (achievementProgress != null)
                        {
                            achievementPanel.Refresh(achievementProgress);
                        }
                    }

                    // Only active quest panels are found. Panels past the end of the received
                    // quest list are refreshed with null, and the first panel is flagged.
                    var questPanels = _quests.GetComponentsInChildren<QuestPanel>();
                    // Panels beyond the quests received get a null status.
                    for (var i = 0; i < questPanels.Length; i++)
                    {
                        QuestStatus questStatus = null;
                        if (questsStatuses != null && i < questsStatuses.Length)
                        {
                            questStatus = questsStatuses[i];
                        }
                        questPanels[i].Refresh(questStatus, i == 0);
                    }
                    // A current starter quest takes over the second quest panel, so at least two
                    // active QuestPanels must exist under _quests.
                    var starterQuest = StarterQuests.CurrentStarterQuest(achievStatus);
                    if (starterQuest != null)
                    {
                        questPanels[1].RefreshStarterQuest(achievStatus, starterQuest);
                    }
                }
            }
        }

        void IShowEvent.Show()
        {
            RefreshPlayerPage();
            FindObjectOfType<PopupDisplayer>().CloseCurrentPopup();
        }

        void IShowFinishedEvent.ShowFinished()
        {
            GameEvents.TriggerPlayerPageOpened();
        }

        public void RefreshPlayerPage()
        {
            Refresh(null, null);
            // Refresh(null, null) turned these on according to the tutorial flag. They stay hidden
            // until the real answer sets them again.
            _generalAchievements.gameObject.SetActive(false);
            _regionAchievements.gameObject.SetActive(false);
            ServerConnection.GetAchievementsAndQuestsStatuses(Refresh);
        }
    }
}
