/*
 * Lets the player spend gold or gems on a server-side card summon and shows the result through
 * SummonPopup. The cost is deducted locally first. The server request then runs, and the amount is
 * refunded only when the server returns no card. During the request the popup is locked open and a
 * status text shows progress or the error. Button state and prices are refreshed on Start, after a
 * summon, and whenever ServerConnection raises PlayerInfoUpdated while the screen is active.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Data = WelriTra.Data;

namespace WelriTra
{
    public class SummonScreen : MonoBehaviour 
    {
        [SerializeField]
        private Text _goldSummonAmount;

        [SerializeField]
        private Text _gemsSummonAmount;

        [SerializeField]
        private Transform _goldSummonPanel;

        [SerializeField]
        private Transform _goldSummonDisabled;

        [SerializeField]
        private SummonPopup _summonPopup;

        [SerializeField]
        private Text _validatingTx;
        

        public void GoldSummon()
        {
            if (ServerConnection.IsLoggedIn && ServerConnection.PlayerInfo.TrySpendGold(ServerConnection.PlayerInfo.SummonGoldCost))
            {
                // The cost is captured so the refund returns exactly what was spent, even if the
                // cost changes before the reply. For example, a cost of 100 is spent and, on
                // failure, EarnGold(100) is called.
                int gold = ServerConnection.PlayerInfo.SummonGoldCost;
                GiveRandomCard(gold, (bool success) =>
                {
                    if (!success)
                    {
                        ServerConnection.PlayerInfo.EarnGold(gold);
                    }
                });
            }
        }

        public void GemSummon()
        {
            if (ServerConnection.IsLoggedIn && ServerConnection.PlayerInfo.TrySpendGems(ServerConnection.PlayerInfo.SummonGemsCost))
            {
                int gems = ServerConnection.PlayerInfo.SummonGemsCost;
                GiveRandomCard(gems, (bool success) =>
                {
                    if (!success)
                    {
                        ServerConnection.PlayerInfo.EarnGems(gems);
                    }
                }, true);
            }
        }

        public void ClosePopup()
        {
            // Unity's overloaded equality makes this false for a destroyed screen, so a late call
            // does not touch a dead popup.
            if (this != null && _summonPopup != null)
            {
                _summonPopup.Close();
            }
        }

        private void GiveRandomCard(int price, System.Action<bool> callback = null, bool withGems = false)
        {
            PopupDisplayer.Instance.DisplayPopup(_summonPopup);
            _summonPopup.Clear();
            // Closing is blocked until the server answers; every reply path below re-enables it.
            _summonPopup.AllowClosing = false;
            _validatingTx.gameObject.SetActive(true);
            _validatingTx.text = Localisation.GetFormattedText("popup_validatingTransaction");
            
            ServerConnection.SummonCard((playerCardLevel, errorMsg) =>
            {
                // following can break if closing while transaction
                if (this != null) 
                {
                    // NOTE: callback can cause additional closing/cleanups, so precompute this
                    bool valid = playerCardLevel != null;

                    if (!valid)
                    {
                        // A null errorMsg still gives readable text.
                        _validatingTx.text = errorMsg ?? "Unknown error";
                        _summonPopup.AllowClosing = true;
                    }
                    else
                    {
                        Debug.Log("Player got " + playerCardLevel);
                        _summonPopup.AllowClosing = true;

                        // Prices and affordability are refreshed once a card is actually received,
                        // since the spend changed the balance.
                        UpdateButtons();
                        var card = ServerConnection.FindCard(playerCardLevel);
                        if (card == null)
                        {
                            _validatingTx.text = "Error retreiving card information";
                            Debug.LogError("Couldn't find " + playerCardLevel);
                        }
                        else if (ServerConnection.PlayerCollection == null)
                        {
                            _validatingTx.text = "Error with player collection";
                            Debug.LogError("Lost the player collection while summoning");
                        }
                        else
                        {
                            Debug.LogError("adding card from summon");
                            ServerConnection.PlayerCollection.AddCard(playerCardLevel);
                            _validatingTx.gameObject.SetActive(false);
                            _summonPopup.ShowMultipleCards(new[] { playerCardLevel });
                        }

                        // Analytics is sent for any returned card, including when the lookup or
                        // collection step above failed.
                        WelritraAnalytics.CardSummoned(playerCardLevel, price);
                    }

                    if (callback != null)
                    {
                        // Only a null result counts as failure, so a card that failed lookup is
                        // still not refunded.
                        callback(valid);
                    }
                }
            }, withGems);
        }



        private void UpdateButtonPanel(Transform panel, bool enabled)
        {
            var button = panel.GetComponentInChildren<Button>();
            button.interactable = enabled;
            // Every graphic other than the button takes the alpha of the button's normal or
            // disabled colour, so labels and icons fade together with it.
            var graphics = panel.GetComponentsInChildren<Graphic>();
            foreach (var graphic in graphics)
            {
                if (graphic.transform != button.transform)
                {
                    var color = graphic.color;
                    color.a = (enabled ? button.colors.normalColor : button.colors.disabledColor).a;
                    graphic.color = color;
                }
            }
        }

        private void UpdateButtons()
        {
            // Only the gold button is gated by balance; the gem button only has its price text
            // updated.
            bool goldEnabled = false;
            int gold = 0;
            int gems = 0;
            if (ServerConnection.IsLoggedIn)
            {
                goldEnabled = ServerConnection.PlayerInfo.Gold >= ServerConnection.PlayerInfo.SummonGoldCost;
                gold = ServerConnection.PlayerInfo.SummonGoldCost;
                gems = ServerConnection.PlayerInfo.SummonGemsCost;
            }

            UpdateButtonPanel(_goldSummonPanel, goldEnabled);
            _goldSummonDisabled.gameObject.SetActive(!goldEnabled);
            // A zero cost, or being logged out, shows "--" instead of a number.
            _goldSummonAmount.text = gold <= 0 ? "--" : Localisation.Number(gold);
            _gemsSummonAmount.text = gems <= 0 ? "--" : Localisation.Number(gems);
        }

        private void OnPlayerInfoUpdated()
        {
            // Events can arrive while the screen is hidden or destroyed; those are ignored, and
            // Start or the next summon refreshes later.
            if (this != null && gameObject.activeInHierarchy && isActiveAndEnabled)
            {
                UpdateButtons();
            }
        }



        public void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps exactly one handler while
            // enabled and none afterwards.
            ServerConnection.PlayerInfoUpdated += OnPlayerInfoUpdated;
        }

        public void OnDisable()
        {
            ServerConnection.PlayerInfoUpdated -= OnPlayerInfoUpdated;
        }

        // Use this for initialization
        void Start()
        {
            UpdateButtons();
        }
    }
}
