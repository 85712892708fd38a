/*
 * Runs a Unity page where the player arranges a team of cards and picks collection cards to
 * crystallize. Cards not in the team are sorted by a persisted order into a pooled, paged scroll
 * grid, and team cards fill fixed slots. Start must run before anything else: it creates the
 * selection set, the page buttons and the long-press and toggle hooks, and subscribes Refresh to
 * collection updates. Toggle changes funnel into OnSelection, which either edits the crystallize
 * set or pairs two picks into a swap that is written to the server and animated. Toggles set by
 * code are queued and flipped again in LateUpdate.
 */
using WelriTra.Data;

using System;
using System.Linq;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

using Tools;
using UnityEngine.Events;

namespace WelriTra {
    public class TeamPage : MonoBehaviour, IShowEvent, IHideEvent, IShowFinishedEvent, IDisplayEvent {
        #region Unity interface
        /// <summary>
        /// Passed as durationThreshold to the LongPressEventTrigger that Start adds to every card
        /// toggle; a long press opens the evolution page for that card.
        /// </summary>
        [SerializeField]
        float _longPressDuration = 1.0f;
        /// <summary>
        /// Smoothing time for the card move tweens in a swap, shared by both cards.
        /// </summary>
        [SerializeField]
        float _smoothTime        = 0.2f;
        /// <summary>
        /// Speed cap only for the card flying into its new slot; the returning card of a
        /// team-to-team swap is tweened with no cap.
        /// </summary>
        [SerializeField]
        float _maxSpeed          = 100f;
        /// <summary>
        /// Invoked after the evolution panel is given a card, either on long press or when the held
        /// card is toggled off again.
        /// </summary>
        [SerializeField]
        private UnityEvent _openEvolutionPage;
        [SerializeField]
        private RectTransform _crystallizePanel;
        [SerializeField]
        private RectTransform _boxesPanel;
        [SerializeField]
        private ScrollGridContent _cardScrollContent;
        [SerializeField]
        private RectTransform _teamPanel;
        [SerializeField]
        private EvolutionScreen _evolutionPanel;
        [SerializeField]
        private TeamSpeed _teamSpeed;
        [SerializeField]
        private Text _viewModeBtnLabel;
        [SerializeField]
        private Text _cardsOrderBtnLabel;
        [SerializeField]
        private Animator _cristalizePanelAnimator;
        [SerializeField]
        private Text _crystallizeValue;
        /// <summary>
        /// UpdateCrystallizeImages reads the first four entries, each paired with the same index in
        /// GameConstants.CrystallizeImageThresholds.
        /// </summary>
        [SerializeField]
        private RectTransform[] _crystallizeImages;
        /// <summary>
        /// Shown only while the held selection is a collection card, and hidden by both
        /// selection-clearing methods.
        /// </summary>
        [SerializeField]
        private RectTransform _teamReplacementFrame;
        [SerializeField]
        private Text _crystallizeButtonText;

        [Header("Cards animations")]
        [SerializeField]
        private RectTransform _animatedCardsContainer;
        [SerializeField]
        private AnimationCurve _cardDisappearScaleAnimation;
        [SerializeField]
        private AnimationCurve _cardOpenScaleCurve;
        /// <summary>
        /// Delay before the evolution page opens after the held card is deselected, leaving time
        /// for the open animation.
        /// </summary>
        [SerializeField]
        private float _openEvolutionScreenDelay;

        [Header("Crystalize animations")]
        [SerializeField]
        private Animator _crystalizeButtonAnimator;
        [SerializeField]
        private ParticleSystem _crystalizeParticleEffect;

        public static Stopwatch sw;

        /// <summary>
        /// Persisted in PlayerPrefs; with no stored value it reads as on, and any positive stored
        /// value counts as on.
        /// </summary>
        public static bool IsAdvancedViewOn {
            get { return PlayerPrefs.GetInt("TeamAdvancedViewOn", 1) > 0; }
            private set { PlayerPrefs.SetInt("TeamAdvancedViewOn", value ? 1 : 0); }
        }
        /// <summary>
        /// Stored as the enum's integer, so a missing key reads as 0, which is Rarity; a stored
        /// value outside the enum falls into ShowPage's error branch until the next
        /// SwitchCardsOrder call.
        /// </summary>
        public static CardOrder SelectedCardOrder {
            get { return (CardOrder)PlayerPrefs.GetInt("TeamCardOrder"); }
            private set { PlayerPrefs.SetInt("TeamCardOrder", (int)value); }
        }
        /// <summary>
        /// Crystallize mode has no flag of its own: it is the panel's active state, which
        /// SetCrystallizePanelOpen changes only after comparing against it.
        /// </summary>
        public bool IsCrystallizing { get { return _crystallizePanel.gameObject.activeSelf; } }
        #endregion

        /// <summary>
        /// Pooled grid panels; their contents are rebound through OnItemMoved as the grid scrolls,
        /// so a panel does not keep one card.
        /// </summary>
        CardSmallPanel[] _collectionCardPanels;
        /// <summary>
        /// Team slot panels in hierarchy order; a panel's array index plus one is the slot number
        /// sent to SetCardInTeam.
        /// </summary>
        CardSmallPanel[] _teamCardPanels;
        /// <summary>
        /// Sorted, descending list of non-team cards from the last ShowPage, indexed by grid item
        /// index in OnItemMoved.
        /// </summary>
        PlayerCardLevel[] _currentCards;
        /// <summary>
        /// Cards picked for crystallization, keyed by PlayerCardLevel so a card stays picked while
        /// pooled panels are rebound to other cards; created in Start.
        /// </summary>
        HashSet<PlayerCardLevel> _cardsToCrystallize;
        /// <summary>
        /// First half of a pending swap outside crystallize mode; the next toggle turned on is
        /// swapped with it.
        /// </summary>
        CardSmallPanel _selectedCard;

        /// <summary>
        /// Toggles whose isOn was set by code in OnItemMoved. While this list is non-empty
        /// OnSelection only updates the panel's look, and LateUpdate flips each toggle twice and
        /// then empties the list.
        /// </summary>
        List<Toggle> _unityToggleBug = new List<Toggle>();

        float _scaleAnimationFactor = 1.5f;

        [SerializeField]
        float _openCardDuration = 0.17f;
        /// <summary>
        /// Opacity of the held card's graphic while it opens; the default goes from 1 to 0 over
        /// _openCardDuration, and alpha is put back to 1 when the fade ends.
        /// </summary>
        [SerializeField]
        AnimationCurve _cardOpenOpacityCurve = AnimationCurve.Linear(0, 1, 1, 0);


        /// <summary>
        /// Cached by RefreshCardOrderString because Update writes it to the label every frame.
        /// </summary>
        private string _cardOrderString;
        /// <summary>
        /// Lets the blockchain crystallize warning appear at most once per opening of the
        /// crystallize panel; reset whenever the panel changes state.
        /// </summary>
        bool _crystaliseBcWarningShown;

        /// <summary>
        /// Shrink routine for the card leaving the team; stopped when the incoming card lands, just
        /// before that card's scale is reset to one.
        /// </summary>
        Tools.CoroutineHandler _disappearRoutine;

        
        SmoothDampTween _putCardInTeamTween;
        SmoothDampTween _swapSecondCardTween;
        ScaleTween _openCardScaleTween;
        FadeGroupTween _openCardFadeTween;

		#region IShowEvent and IHideEvent implementation

		/// <summary>
		/// Rebuilds grid and team before leaving crystallize mode; the closing step refreshes again
		/// only if the panel was open, and the value label, pending swap and crystallize set are
		/// reset regardless.
		/// </summary>
		void IShowEvent.Show() {
            Refresh();
            SetCrystallizePanelOpen(false);
            _crystallizeValue.text = "-";
            _selectedCard = null;
            _cardsToCrystallize.Clear();
        }

        void IShowFinishedEvent.ShowFinished() {
            GameEvents.TriggerTeamPageOpened();
        }

		void IHideEvent.Hide() 
        {
            // The completion callbacks of these tweens are what move card graphics back under
            // their own panels, so both are brought to their end before the page goes away.
            _putCardInTeamTween.SafeWrapToEnd();
            _swapSecondCardTween.SafeWrapToEnd();
            SetCrystallizePanelOpen(false);
            
        }
		#endregion

        #region Button methods
        public void ToggleAdvancedView() {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // button event reaching a destroyed page does nothing.
            if (this == null) return;

            IsAdvancedViewOn = !IsAdvancedViewOn;

            bool advView = IsAdvancedViewOn;
            // Only panels bound right now are updated here; grid panels rebound later take the
            // flag from IsAdvancedViewOn in OnItemMoved.
            _collectionCardPanels.Concat(_teamCardPanels)
                .ForEach(c => {
                    c.ShowFlag(advView);
                });
        }

        public void SwitchCardsOrder() {
            if (this == null) return;

            // Steps to the next enum value and wraps past the last: Blockchain is 3, 4 is not
            // defined, so the order returns to 0, Rarity.
            var currentOrderValue = 1 + (int)SelectedCardOrder;
            var isValid = Enum.GetValues(typeof(CardOrder)).Cast<int>().Contains(currentOrderValue);
            if (!isValid)
            {
                currentOrderValue = 0;
            }
            SelectedCardOrder = (CardOrder)currentOrderValue;

            RefreshCardOrderString();
            // Page 0 sends the grid back to its first page under the new order; team speed is not
            // recalculated since the team is unchanged.
            Refresh(0);
        }

        public void ToggleCrystallizePanel() {
            SetCrystallizePanelOpen(!IsCrystallizing);
        }

        public void SetCrystallizePanelOpen(bool open) {
            // The animator flag is set on every call, even when the panel is already in the
            // requested state.
            _cristalizePanelAnimator.SetBool("IsOpen", open);
            // Only a real change resets selections, swaps which of the crystallize and team panels
            // is visible and refreshes; repeated close calls from Show, Hide and Crystallize
            // otherwise just relabel the button.
            if (IsCrystallizing != open) {
                if (_cardsToCrystallize != null)
                {
                    _cardsToCrystallize.Clear();
                }
                ClearCardSelection();
                ClearTeamSelection();
                _crystallizeValue.text = "-";


                _crystallizePanel.gameObject.SetActive(open);
                _teamPanel.gameObject.SetActive(!open);
                Refresh();

                _crystaliseBcWarningShown = false;
            }

            // Read after the state change, so the button offers closing while the panel is open
            // and crystallizing while it is closed.
            _crystallizeButtonText.text = IsCrystallizing ? Localisation.GetFormattedText("team_crystallize_button_option_close") : Localisation.GetFormattedText("team_crystallize_button_option_crystallize");
        }

        public void Crystallize() {
            if (this == null) return;

            // An empty selection sends nothing.
            if (_cardsToCrystallize.Count == 0) return;

            var nbCardsNotBlockchain = _cardsToCrystallize.Where(c => !c.IsBlockchainOwned).Count();
            var totalNbCardsNotBlockchainInCollection = ServerConnection.PlayerCollection.Cards.Where(c => !c.IsBlockchainOwned).Count();
            // The player must keep at least two cards that are not blockchain-owned. Example: with
            // 5 such cards owned and 4 of them selected, 5 - 4 = 1 is below 2, so the popup is
            // shown, nothing is sent and the selection stays.
            if (totalNbCardsNotBlockchainInCollection - nbCardsNotBlockchain < 2)
            {
                PopupMessageManager.ShowPopupMessage(Localisation.GetFormattedText("popup_cannotCrystallizeCards"));
                return;
            }

            // Both arrays are taken before the set is cleared because the server callback still
            // needs them afterwards.
            var cards = _cardsToCrystallize.ToArray();
            var blockchainCards = _cardsToCrystallize.Where(c => c.IsBlockchainOwned).ToArray();
            _cardsToCrystallize.Clear();

            // The popup cannot be closed while the request is pending; either outcome below puts
            // the close button back.
            var infoPopup = PopupMessageManager.NewInfoPopup(Localisation.GetFormattedText("popup_validatingTransaction"), false);
            infoPopup.ShowCloseButton = false;
            ServerConnection.CrystallizeCards(cards, (crystals, errMsg) => {
                if (errMsg != null) {
                    infoPopup.Message = errMsg;
                    infoPopup.ShowCloseButton = true;
                } else {
                    // Picked cards are removed from the local collection; when any were
                    // blockchain-owned the whole collection is also reloaded from the server.
                    if (ServerConnection.IsLoggedIn) {
                        ServerConnection.PlayerCollection.RemoveCards(cards);
                        if (blockchainCards.Count() > 0)
                        {
                            ServerConnection.RefreshPlayerCollection();
                        }
                    }
                    // The message key gets a plural suffix from the card count and crystals
                    // earned, and the crystal count is formatted into it.
                    infoPopup.Message = Localisation.GetFormattedText("team_crystallize_resultMsg" + Localisation.GetPluralSuffix(cards.Length, crystals), crystals);
                    infoPopup.ShowCloseButton = true;
                }
                // Runs for success and error alike, leaving crystallize mode and rebuilding the
                // page.
                SetCrystallizePanelOpen(false);
                Refresh();
            });
        }

        public void SelectAllCommonsLevel1() {
            if (this == null) return;
            if (!ServerConnection.IsLoggedIn) return;
            // Does nothing without a logged-in collection or outside crystallize mode.
            if (!IsCrystallizing) return;

            _cardsToCrystallize.Clear();
            // Replaces any earlier selection with every non-team card that is not
            // blockchain-owned, has evolution rank 1, Common rarity and level 1; entries with no
            // CardLevel are skipped.
            _cardsToCrystallize.UnionWith(ServerConnection.PlayerCollection.CardsNotInTeam.Where(c => c != null && c.CardLevel != null && !c.IsBlockchainOwned && c.CardLevel.Card.EvolutionRank == 1 &&
                c.CardLevel.Rarity == CardRarity.Common && c.CardLevel.LevelNumber == 1));
            UpdateCrystallizeImages();
            // Rebuilding the grid lets OnItemMoved turn on the toggles of bound panels whose cards
            // are now in the set.
            ShowPage();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Also run on every PlayerCollectionUpdated. Team speed is summed last because it reads
        /// the team panels that ShowTeamCards has just rebound.
        /// </summary>
        public void Refresh() {
            RefreshCardOrderString();
            Refresh(-1);
            RefreshTeamSpeed();
        }

        private void Refresh(int pageIndex) {
            if (this == null) return;
            // Skips all work while the page is inactive; Show calls Refresh when the page opens.
            // pageIndex is passed unchanged to ShowPage.
            if (!gameObject.activeInHierarchy || !isActiveAndEnabled) return;
            ShowPage(pageIndex);

            ShowTeamCards();
        }

        /// <summary>
        /// Grid callback when a pooled panel is moved to item itemIndex; an index outside
        /// _currentCards binds the panel to no card.
        /// </summary>
        void OnItemMoved(RectTransform item, int itemIndex) {
            if (this == null) return;

            var card = item.GetComponent<CardSmallPanel>();
            if (card != null && _currentCards != null) {
                var playerCardLevel = (itemIndex >= 0 && itemIndex < _currentCards.Length) ? _currentCards[itemIndex] : null;
                card.Show(playerCardLevel, IsAdvancedViewOn);
                var toggle = card.GetComponentInChildren<Toggle>(true);
                // The toggle is non-interactable while its value is set so that, if nothing is
                // queued yet, OnSelection stops at its interactable check instead of treating this
                // as a player pick.
                toggle.interactable = false;
                // Outside crystallize mode every rebound toggle starts off; inside it, on only
                // when its card is in the set.
                toggle.isOn = IsCrystallizing && _cardsToCrystallize.Contains(playerCardLevel);
                toggle.interactable = true;
                _unityToggleBug.Add(toggle);
            }
        }

        void ShowTeamCards() {
            if (!ServerConnection.IsLoggedIn) return;
            var i = 0;
            // Team cards fill slots from the first, and the rest are shown empty: with 5 slots and
            // 3 team cards, panels 3 and 4 get null. Team cards beyond the slot count are not
            // shown.
            foreach (var card in ServerConnection.PlayerCollection.TeamCards.Take(_teamCardPanels.Length)) {
                _teamCardPanels[i].Show(card, IsAdvancedViewOn);
                i++;
            }
            for (; i < _teamCardPanels.Length; i++) {
                _teamCardPanels[i].Show(null, IsAdvancedViewOn);
            }
        }

        void ShowPage(int pageIndex = -1) {
            if (!ServerConnection.IsLoggedIn) return;

            // Grid toggles are cleared before the list is rebuilt, so no pick survives a page
            // rebuild.
            ClearCardSelection();

            // Cards without a CardLevel are dropped, since every sort key reads it.
            var allPlayerCardLevels = ServerConnection.PlayerCollection.CardsNotInTeam
                .Where(c => c.CardLevel != null);

            IEnumerable<PlayerCardLevel> sortedPCL;
            switch (SelectedCardOrder) {
                case CardOrder.Rarity:
                    // Each order packs its fields into one long with the leading field in the top
                    // bits, so one numeric compare sorts by all of them in turn. Here rarity takes
                    // bits 60-63, rank 56-59, Unid 24-55, level 20-23, element 16-19, blockchain
                    // bit 0; the order holds only while each value fits its range. Example: rarity
                    // 2, rank 1, Unid 100, level 3, element 1, not blockchain gives 2<<60 + 1<<56
                    // + 100<<24 + 3<<20 + 1<<16.
                    sortedPCL = allPlayerCardLevels
                    .OrderBy(pcl => {
                        var c = pcl.CardLevel;
                        return ((long)c.Rarity << 60) + ((long)c.Card.EvolutionRank << 56) +
                            ((long)c.Card.Unid << 24) + ((long)c.LevelNumber << 20) + ((long)c.Element << 16) + (pcl.IsBlockchainOwned ? 1 : 0);
                    });
                    break;
                case CardOrder.Element:
                    // Element leads: element from bit 60, rarity 56, rank 52, Unid 20-51, level
                    // 16, blockchain bit 0.
                    sortedPCL = allPlayerCardLevels
                        .OrderBy(pcl => {
                            var c = pcl.CardLevel;
                            return ((long)c.Element << 60) + ((long)c.Rarity << 56) + ((long)c.Card.EvolutionRank << 52) +
                                ((long)c.Card.Unid << 20) + ((long)c.LevelNumber << 16) + (pcl.IsBlockchainOwned ? 1 : 0);
                        });
                    break;
                case CardOrder.Evolution:
                    // Evolution rank leads, then Unid from bit 28, level 24, rarity 20, element
                    // 16, blockchain bit 0.
                    sortedPCL = allPlayerCardLevels
                    .OrderBy(pcl => {
                        var c = pcl.CardLevel;
                        return ((long)c.Card.EvolutionRank << 60) + ((long)c.Card.Unid << 28) +
                            ((long)c.LevelNumber << 24) + ((long)c.Rarity << 20) + ((long)c.Element << 16) + (pcl.IsBlockchainOwned ? 1 : 0);
                    });
                    break;
                case CardOrder.Blockchain:
                    // Blockchain ownership takes the top field, so after the reversal below all
                    // blockchain-owned cards come first; the rest sort by rarity at 56, rank 52,
                    // Unid 20, level 16 and element 12.
                    sortedPCL = allPlayerCardLevels
                    .OrderBy(pcl =>
                    {
                        var c = pcl.CardLevel;
                        return ((pcl.IsBlockchainOwned ? (long)1 : 0) << 60) + ((long)c.Rarity << 56) + ((long)c.Card.EvolutionRank << 52) +
                            ((long)c.Card.Unid << 20) + ((long)c.LevelNumber << 16) + ((long)c.Element << 12);
                    });
                    break;
                default:
                    // An unknown stored order leaves the cards unsorted and is logged.
                    Debug.LogError("Unknown selected card order: " + SelectedCardOrder);
                    sortedPCL = allPlayerCardLevels;
                    break;
            }
            // OrderBy is ascending, so reversing puts the highest keys first, for example the
            // highest numeric rarity at the top under Rarity order.
            _currentCards = sortedPCL.Reverse().ToArray();
            _cardScrollContent.SetItemsCount(_currentCards.Length, pageIndex);
        }

        /// <summary>
        /// Page-change callback: lays the box buttons out as a window of pages starting one before
        /// pageIndex, or at 0 on the first page. Example: pageIndex 3 starts the window at page 2,
        /// labels the boxes 3, 4, 5 and so on in one-based text, turns on the second box and hides
        /// boxes past NumPages.
        /// </summary>
        void UpdateBoxButtons(int pageIndex = 0) {
            if (!ServerConnection.IsLoggedIn) return;

            int currentPage = pageIndex == 0 ? 0 : pageIndex - 1;
            var numPages = _cardScrollContent.NumPages;
            foreach (RectTransform box in _boxesPanel) {
                var toggle = box.GetComponentInChildren<Toggle>();
                bool isVisible = currentPage < numPages;

                if (isVisible) {
                    var labels = box.GetComponentsInChildren<Text>();
                    foreach (Text label in labels) {
                        label.text = Localisation.GetFormattedText("team_box_label", currentPage + 1);
                    }
                    // Listeners and group are removed before isOn is set so the change neither
                    // calls ShowPage nor is constrained by the toggle group.
                    toggle.onValueChanged.RemoveAllListeners();
                    toggle.group = null;

                    toggle.isOn = currentPage == pageIndex;
                }
                else {
                    toggle.isOn = false;
                }

                box.gameObject.SetActive(isVisible);
                currentPage++;
            }

            // Second pass restarts at the same first page and reattaches a listener and the group;
            // each listener captures its own page number.
            currentPage = pageIndex == 0 ? 0 : pageIndex - 1;
            foreach (RectTransform box in _boxesPanel) {
                var toggle = box.GetComponentInChildren<Toggle>();
                var page = currentPage;
                // Turning a box on rebuilds the grid at that page.
                toggle.onValueChanged.AddListener((isOn) => {
                    if (isOn)
                    {
                        ShowPage(page);
                    }
                });
                toggle.group = toggle.transform.GetComponentInParent<ToggleGroup>();

                currentPage++;
            }
        }

        /// <summary>
        /// interactable is false while isOn is cleared, so when nothing is queued a toggle that was
        /// on reaches OnSelection as a non-interactable change, which drops _selectedCard instead
        /// of pairing it into a swap.
        /// </summary>
        void ClearCardSelection() {
            _collectionCardPanels.ForEach(c => {
                var toggle = c.GetComponentInChildren<Toggle>(true);
                toggle.interactable = false;
                toggle.isOn = false;
                toggle.interactable = true;
            });
            _teamReplacementFrame.gameObject.SetActive(false);
        }

        /// <summary>
        /// Same clearing step for the team slots.
        /// </summary>
        void ClearTeamSelection() {
            _teamCardPanels.ForEach(c => {
                var toggle = c.GetComponentInChildren<Toggle>(true);
                toggle.interactable = false;
                toggle.isOn = false;
                toggle.interactable = true;
            });
            _teamReplacementFrame.gameObject.SetActive(false);
        }

        void ShowDefaultView() {
            SetCrystallizePanelOpen(false);
            ShowPage(0);
        }

        private void UpdateCrystallizeImages() {
            // With nothing picked all images are hidden and the value shows a dash.
            if (_cardsToCrystallize.Count == 0) {
                _crystallizeImages.ForEach(img => { img.gameObject.SetActive(false); });
                _crystallizeValue.text = "-";
            }
            else {
                var imgThresholds = GameConstants.CrystallizeImageThresholds;
                // Image i is shown once the pick count reaches threshold i.
                for (int i = 0; i < 4; i++) {
                    _crystallizeImages[i].gameObject.SetActive(_cardsToCrystallize.Count >= imgThresholds[i]);
                }
                // The value is the sum of each card's crystallize value, which depends on whether
                // the card is blockchain-owned.
                _crystallizeValue.text = Localisation.Number(
                    _cardsToCrystallize.Sum(c => c.CardLevel.GetCrystallizeValue(c.IsBlockchainOwned)));

                // The button animation restarts from its first frame and particles play on each
                // non-empty update.
                _crystalizeButtonAnimator.Play("Crystalize button", 0, 0f);
                _crystalizeParticleEffect.Play();
            }
        }

        #endregion

        #region Unity methods
        void Start() {
            // Team slots are found including inactive ones, in hierarchy order, which fixes slot
            // numbering.
            _teamCardPanels = _teamPanel.GetComponentsInChildren<CardSmallPanel>(true).ToArray();
            _cardsToCrystallize = new HashSet<PlayerCardLevel>();

            // The first box child is a template, and boxes are made to fill the panel's width.
            // Example: a 500-wide panel with 120-wide boxes gives ceil(4.17) = 5 boxes, the
            // template plus 4 clones shifted 120, 240, 360 and 480 to the right.
            var itemBoxTf = _boxesPanel.GetChild(0) as RectTransform;
            var maxItemOnPage = Mathf.CeilToInt(_boxesPanel.rect.width / itemBoxTf.rect.width);
            for (int i = 1; i < maxItemOnPage; i++) {
                RectTransform newItem = Instantiate(itemBoxTf);
                newItem.gameObject.SetActive(false);
                newItem.SetParent(_boxesPanel, false);
                newItem.anchoredPosition += (i * itemBoxTf.rect.width) * Vector2.right;
            }
            // All boxes start hidden; UpdateBoxButtons shows those that map to real pages.
            itemBoxTf.gameObject.SetActive(false);

            // Initialize returns the grid's pooled items, whose CardSmallPanel components become
            // the collection panels.
            _collectionCardPanels = _cardScrollContent.Initialize().Select(c => c.GetComponent<CardSmallPanel>()).ToArray();
            // Item moves rebind panels and page changes rebuild the box buttons.
            UnityEventHelpers.SafeCreate(ref _cardScrollContent.OnItemMovedEvent).AddListener(OnItemMoved);
            UnityEventHelpers.SafeCreate(ref _cardScrollContent.OnPageChanged).AddListener(UpdateBoxButtons);

            _selectedCard = null;
            var allCardPanels = _collectionCardPanels.Concat(_teamCardPanels).ToArray();
            foreach (var card in allCardPanels) {
                CardSmallPanel cardPanel = card;
                var toggle = cardPanel.GetComponentInChildren<Toggle>(true);
                // Team slots stay interactable when empty so an empty slot can be chosen as a swap
                // target.
                if (_teamCardPanels.Contains(cardPanel))
                {
                    cardPanel.StayInteractableWihoutCard = true;
                }

                var lpet = toggle.gameObject.AddComponent<LongPressEventTrigger>();
                lpet.durationThreshold = _longPressDuration;

                // Long press opens evolution for whatever card the panel holds at that moment, and
                // does nothing once the page is destroyed.
                UnityEventHelpers.SafeCreate(ref lpet.OnLongPress).AddListener(() => {
                    if (this != null)
                    {
                        _evolutionPanel.SetCard(cardPanel.PlayerCardLevel);
                        _openEvolutionPage.Invoke();
                    }
                });

                cardPanel.SelectionChange(false, false);// setup correct toggle display

                // Every toggle change, from the player or from code, goes through OnSelection.
                toggle.onValueChanged.AddListener((isOn) => {
                    OnSelection(isOn, cardPanel, toggle);
                });
            }

            // The handler is removed again in OnDestroy so a destroyed page is not refreshed.
            ServerConnection.PlayerCollectionUpdated += Refresh;

            ShowDefaultView();
        }

        void OnDestroy() {
            ServerConnection.PlayerCollectionUpdated -= Refresh;
        }

        void OnSelection(bool isOn, CardSmallPanel cardPanel, Toggle toggle) {
            // SelectionChange runs before any guard, so the panel's look follows the toggle even
            // when the change is ignored below.
            cardPanel.SelectionChange(isOn, IsCrystallizing);

            // Changes made while rebinding is queued, including LateUpdate's double flip, stop
            // here without touching selection state.
            if (_unityToggleBug != null && _unityToggleBug.Count > 0)
            {
                return;
            }

            // Turning on an empty slot with nothing held does not start a swap.
            if (cardPanel.CardLevel == null && _selectedCard == null) {
                _selectedCard = null;
                return;
            }

            // Toggles switched by code with interactable off land here and cancel any pending
            // swap.
            if (!toggle.interactable)
            {
                _selectedCard = null;
                return;
            }

            // In crystallize mode each toggle adds or removes its card, and every change raises
            // the count event and updates the value display.
            if (IsCrystallizing) {
                if (isOn && cardPanel.CardLevel != null) {
                    _cardsToCrystallize.Add(cardPanel.PlayerCardLevel);
                    if (cardPanel.PlayerCardLevel.IsBlockchainOwned && !_crystaliseBcWarningShown)
                    {
                        PopupMessageManager.ShowPopupMessage(Localisation.GetFormattedText("popup_crystalize_bc_warning"));
                        _crystaliseBcWarningShown = true;
                    }
                }
                else {
                    // Removing a card that is not in the set, or null for an empty panel, leaves
                    // it unchanged.
                    _cardsToCrystallize.Remove(cardPanel.PlayerCardLevel);
                }
                GameEvents.TriggerCardSelectedForCrystalise(_cardsToCrystallize.Count);
                UpdateCrystallizeImages();
            }
            else if (isOn) {
                // Outside crystallize mode the first card turned on is held; the second is swapped
                // with it.
                if (_selectedCard == null) {
                    _selectedCard = cardPanel;
                } else {
                    SwapCards(_selectedCard, cardPanel);
                }
                OnCardSelected();
            } else if (cardPanel == _selectedCard) {
                // Turning the held card off again opens its evolution page after a delay while its
                // graphic scales and fades; SwapCards clears _selectedCard before turning toggles
                // off, so swaps do not reach this branch.
                this.ExecuteAfterDelay(() =>
                {
                    _evolutionPanel.SetCard(cardPanel.PlayerCardLevel);
                    _openEvolutionPage.Invoke();
                }, _openEvolutionScreenDelay);

                // The graphic moves to the root of its hierarchy and is drawn last so it shows
                // above other UI; the scale tween's end puts it back under its panel at zero
                // offset and unit scale.
                cardPanel._cardGraphicTransform.SetParent(cardPanel._cardGraphicTransform.root);
                cardPanel._cardGraphicTransform.SetAsLastSibling();

                _openCardScaleTween = ScaleTween.StartNew(this, cardPanel._cardGraphicTransform, _cardOpenScaleCurve, _openCardDuration, () =>
                {
                    cardPanel._cardGraphicTransform.SetParent(cardPanel.transform);
                    cardPanel._cardGraphicTransform.anchoredPosition3D = Vector3.zero;
                    cardPanel._cardGraphicTransform.localScale = Vector3.one;
                });

                var cardCanvasGroup = cardPanel._cardGraphicTransform.GetComponent<CanvasGroup>();

                _openCardFadeTween = FadeGroupTween.StartNew(this, cardCanvasGroup, _cardOpenOpacityCurve, _openCardDuration, () =>
                {
                    cardCanvasGroup.alpha = 1;
                });
            }
        }
        void OnCardSelected() {
            // The frame and the card-selected event apply only when the held card comes from the
            // collection, not a team slot.
            _teamReplacementFrame.gameObject.SetActive(_selectedCard != null && !_teamCardPanels.Contains(_selectedCard));

            if (_selectedCard != null && !_teamCardPanels.Contains(_selectedCard))
            {
                GameEvents.TriggerCardSelected();
            }
        }

        bool IsInTeam(CardSmallPanel card) {
            return _teamCardPanels.Contains(card);
        }

        /// <summary>
        /// cardPanel is the card picked first, otherSelectedCardPanel the second. The held card is
        /// cleared before both toggles are turned off, so their off events are not read as
        /// deselecting it.
        /// </summary>
        void SwapCards(CardSmallPanel cardPanel, CardSmallPanel otherSelectedCardPanel) {
            bool isInTeam = _teamCardPanels.Contains(cardPanel);
            _selectedCard = null;
            cardPanel.GetComponentInChildren<Toggle>().isOn = false;
            otherSelectedCardPanel.GetComponentInChildren<Toggle>().isOn = false;

            CardSmallPanel cardToPutInTeam = null;
            CardSmallPanel cardToRemoveFromTeam = null;
            bool removeCard = false;

            bool isOtherInTeam = _teamCardPanels.Contains(otherSelectedCardPanel);
            // Both in team: the side holding a card is moved into the other's slot, and if the
            // other also holds one it moves back, giving a swap; two empty slots do nothing.
            if (isInTeam && isOtherInTeam) {
                if (cardPanel.CardLevel != null || otherSelectedCardPanel.CardLevel != null) {
                    removeCard = true;
                    if (cardPanel.CardLevel != null)
                    {
                        cardToPutInTeam = otherSelectedCardPanel;
                        cardToRemoveFromTeam = cardPanel;
                    }
                    else
                    {
                        cardToPutInTeam = cardPanel;
                        cardToRemoveFromTeam = otherSelectedCardPanel;
                    }
                }
            } else if (!isInTeam && isOtherInTeam) {
                // Collection card first, team slot second: the collection card is written into
                // that slot.
                cardToPutInTeam = otherSelectedCardPanel;
                cardToRemoveFromTeam = cardPanel;
            } else if (isInTeam && !isOtherInTeam){
                // Team slot first, collection card second: the team card is passed with the
                // collection panel, whose IndexOf is -1, so its slot is 1 + -1 = 0; the collection
                // card is then written into the team panel's slot.
                cardToPutInTeam = otherSelectedCardPanel;
                cardToRemoveFromTeam = cardPanel;
                // Marking the other side as in team makes the animation treat this like a
                // team-to-team swap, so both graphics fly instead of one shrinking.
                isOtherInTeam = true;
                removeCard = true;
            }


            if (cardToPutInTeam != null && cardToRemoveFromTeam != null && ServerConnection.IsLoggedIn) {
                // Slots are one-based: the team panel at array index 2 is slot 3.
                var indexInTeam = 1 + Array.IndexOf(_teamCardPanels, cardToPutInTeam);
                ServerConnection.PlayerCollection.SetCardInTeam(cardToRemoveFromTeam.PlayerCardLevel, indexInTeam);
                if (removeCard) {
                    if (cardToPutInTeam.CardLevel != null) {
                        indexInTeam = 1 + Array.IndexOf(_teamCardPanels, cardToRemoveFromTeam);
                        ServerConnection.PlayerCollection.SetCardInTeam(cardToPutInTeam.PlayerCardLevel, indexInTeam);
                    }
                }

                // The whole team after the changes is sent to the server before the animation
                // starts.
                ServerConnection.WritePlayerDeck(ServerConnection.PlayerCollection.TeamCards.ToArray());
                StartSwapCardsAnimation(cardToRemoveFromTeam, cardToPutInTeam,isInTeam && isOtherInTeam);
                GameEvents.TriggerCardSwapped();
            }
        }

        /// <summary>
        /// firstCard's graphic flies to secondCard's place. If both are in team, secondCard's flies
        /// back at once; otherwise it shrinks away while the flight waits 0.19 s. The flight's end
        /// reparents, stops the shrink, restores secondCard's scale and refreshes, which rebinds
        /// both panels to the new data.
        /// </summary>
        private void StartSwapCardsAnimation(CardSmallPanel firstCard, CardSmallPanel secondCard, bool bothCardsInTeam)
        {
            // Without both graphics nothing is animated, and no refresh happens here.
            if (firstCard._cardGraphicTransform == null || secondCard._cardGraphicTransform == null)
            {
                return;
            }

            // World position is kept so the graphic starts where it was on screen.
            firstCard._cardGraphicTransform.SetParent(_animatedCardsContainer, true);
            firstCard._cardGraphicTransform.SetAsLastSibling();

            _putCardInTeamTween = MoveCardTween.StartNew(this, firstCard._cardGraphicTransform,
                secondCard.GetComponent<RectTransform>(), _smoothTime, _maxSpeed, false, () =>
                {
                    firstCard._cardGraphicTransform.SetParent(firstCard.transform, true);
                    firstCard._cardGraphicTransform.anchoredPosition = Vector2.zero;
                    _disappearRoutine.SafeStop();
                    secondCard._cardGraphicTransform.localScale = Vector3.one;
                    Refresh();
                });

            this.ExecuteAfterDelay(() => { _putCardInTeamTween.Start(); }, bothCardsInTeam ? 0f : 0.19f);

            if (bothCardsInTeam)
            {
                secondCard._cardGraphicTransform.SetParent(_animatedCardsContainer, true);
                secondCard._cardGraphicTransform.SetAsLastSibling();
                // firstCard goes last again so the card flying into place is drawn over the
                // returning one.
                firstCard._cardGraphicTransform.SetAsLastSibling();

                _swapSecondCardTween = MoveCardTween.StartNew(this, secondCard._cardGraphicTransform,
                    firstCard.GetComponent<RectTransform>(), _smoothTime, float.PositiveInfinity, true, () =>
                    {
                        secondCard._cardGraphicTransform.SetParent(secondCard.transform, true);
                        secondCard._cardGraphicTransform.anchoredPosition = Vector2.zero;
                    });
            }
            else
            {
                // The shrink curve runs for 0.22 s and its completion callback leaves the scale at
                // 0.
                var disappearRoutine = DisappearAnimation(secondCard._cardGraphicTransform, 0.22f);
                _disappearRoutine = new CoroutineHandler(this, disappearRoutine, () =>
                {
                    secondCard._cardGraphicTransform.localScale = Vector3.zero;
                }).Start();
            }
        }

        /// <summary>
        /// Scales target by the curve at the elapsed fraction of duration, using game time times
        /// DebugOptions.AnimationTimeScale. Example: with duration 0.22 and 0.11 s elapsed, the
        /// curve is read at 0.5. The loop ends before the fraction reaches 1, so the final scale
        /// comes from the routine's completion callback.
        /// </summary>
        private IEnumerator DisappearAnimation(RectTransform target, float duration)
        {
            var startTime = Time.time * DebugOptions.AnimationTimeScale;
            while (Time.time * DebugOptions.AnimationTimeScale - startTime < duration)
            {
                var elapsedTime = Time.time * DebugOptions.AnimationTimeScale - startTime;
                target.localScale = Vector3.one * _cardDisappearScaleAnimation.Evaluate(elapsedTime/duration);
                yield return null;
            }
        }

        private IEnumerator MoveToTargetTransform(RectTransform rectTransform, RectTransform targetTransform) {
            var totalDistance = Vector2.Distance(rectTransform.position, targetTransform.position);
            Vector2 currentVelocity = Vector2.zero;

            while (!ApproximatelyEqual(rectTransform.position, targetTransform.position)) {
                var currentDistance = Vector2.Distance(rectTransform.position, targetTransform.position);
                var completedRatio = currentDistance / totalDistance;
                var size = 1 + Mathf.Sin(completedRatio * Mathf.PI) * (_scaleAnimationFactor - 1);
                rectTransform.localScale = Vector3.one * size;
                rectTransform.position = Vector2.SmoothDamp(
                    rectTransform.position,
                    targetTransform.position,
                    ref currentVelocity,
                    _smoothTime,
                    _maxSpeed,
                    Time.deltaTime * DebugOptions.AnimationTimeScale);

                yield return null;
            }
            rectTransform.position = targetTransform.position;
        }

        bool ApproximatelyEqual(Vector2 a, Vector2 b) {
            float epsilon = 0.0001f;
            return Mathf.Abs(a.x - b.x) < epsilon && Mathf.Abs(a.y - b.y) < epsilon;
        }

        void Update() {
            var simpleViewStr = Localisation.GetFormattedText("team_view_option_simple");
            var advViewStr = Localisation.GetFormattedText("team_view_option_advanced");
            // The view button shows the mode it switches to: the simple-view text while advanced
            // view is on.
            _viewModeBtnLabel.text = IsAdvancedViewOn ? simpleViewStr : advViewStr;

            _cardsOrderBtnLabel.text = _cardOrderString;
        }

        /// <summary>
        /// Each queued toggle is flipped twice, ending at its own value but sending two change
        /// events. Both reach OnSelection while the list is still full, so panel looks are
        /// refreshed with no selection change; destroyed toggles compare equal to null and are
        /// skipped.
        /// </summary>
        void LateUpdate() {
            if (_unityToggleBug != null)
            {
                foreach (var toggle in _unityToggleBug)
                {
                    if (toggle != null)
                    {
                        toggle.isOn = !toggle.isOn;
                        toggle.isOn = !toggle.isOn;
                    }
                }
                _unityToggleBug.Clear();
            }
        }

        #endregion

        private void RefreshCardOrderString() {
            // Builds the key from the lower-cased enum name, so Blockchain gives
            // team_order_option_blockchain.
            _cardOrderString = Localisation.GetFormattedText("team_order_option_" + SelectedCardOrder.ToString().ToLowerInvariant());
        }

        private void RefreshTeamSpeed() {
            if (_teamCardPanels != null) {
                // Sums Speed over filled team slots, with empty slots adding 0; skipped before
                // Start has found the slots.
                var teamSpeed = _teamCardPanels.Sum(c => c.CardLevel == null ? 0 : c.CardLevel.Speed);
                _teamSpeed.ShowTeamSpeed(teamSpeed);
            }
        }

        /// <summary>
        /// Persisted by integer value in PlayerPrefs and cycled in declaration order by
        /// SwitchCardsOrder, so reordering members changes what saved values mean.
        /// </summary>
        public enum CardOrder {
            Rarity,
            Element,
            Evolution,
            Blockchain,
        }
    }
}
