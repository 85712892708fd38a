/*
 * Infinity-mode screen. Show calls Setup, which resets to the waiting UI and asks the server for
 * generator settings. The callback stores them, and Refresh builds a level from the game cards,
 * fills in the gold and stamina texts, and swaps the info panel in. While the screen is shown,
 * Update greys the battle button and shows one warning when stamina or team cards are lacking.
 * PlayLevel checks the same conditions and explains a refusal with a popup.
 */
namespace WelriTra {
	using UnityEngine;
	using UnityEngine.UI;

	public class InfinityScreen : MonoBehaviour, IShowEvent, IHideEvent, IDisplayEvent {
		[SerializeField]
		private Transform _pleaseWaitUI;
		[SerializeField]
		private Text _goldMessage;
		[SerializeField]
		private Text _staminaCost;
		[SerializeField]
		private Transform _levelInfoPanel;
		[SerializeField]
		private Button _battleButton;
		[SerializeField]
		private RectTransform _warningStamina;
		[SerializeField]
		private RectTransform _warningTeam;
		private LevelGeneratorParameters _levelGenParams;
		private Data.Level _level;

		private bool _shown = false;

		/// <summary>
		/// False when the player is not logged in or no level has been generated yet. With 3
		/// stamina and a level costing 5, it is true.
		/// </summary>
		public bool NotEnoughStamina {
			get {
				bool ret = false;
				if (ServerConnection.IsLoggedIn && _level != null) {
					ret = ServerConnection.PlayerInfo.Stamina < _level.Stamina;
				}
				return ret;
			}
		}

		/// <summary>
		/// True when the player is logged in and has no cards in the team.
		/// </summary>
		public bool NotEnoughCardsInTeam {
			get {
				bool ret = false;
				if (ServerConnection.IsLoggedIn) {
					ret = ServerConnection.PlayerCollection.TeamCardsCount == 0;
				}
				return ret;
			}
		}

		void IShowEvent.Show() {
			_shown = true;
			Setup();
		}

		void IHideEvent.Hide() {
			_shown = false;
		}

		public void PlayLevel() {
			if (_level != null) {
				if (NotEnoughStamina) {
					PopupMessageManager.ShowPopupMessage(Localisation.GetFormattedText("popup_needMoreStamina"), true);
				} else if (NotEnoughCardsInTeam) {
					PopupMessageManager.ShowPopupMessage(Localisation.GetFormattedText("popup_needMoreCardsInDeck"), true);
				} else {
					Game.PlayLevel(_level, -1);
				}
			}
		}

		private void Refresh() {
			// The this != null check catches a destroyed screen, because Refresh runs from an
			// asynchronous callback. If the screen is inactive, the settings are missing or no
			// game cards are loaded, nothing happens and the waiting UI stays up.
			if (this != null 
				&& this.gameObject.activeInHierarchy
				&& this.isActiveAndEnabled            
				&& _levelGenParams != null && ServerConnection.HasGameCards) {
				LevelGenerator levelGenerator = new LevelGenerator(ServerConnection.GameCards);
				_level = levelGenerator.GenerateLevel(Data.Level.IdForInfinityLevel, _levelGenParams);
				if (_level == null) {
					// When generation fails, the waiting panel stays visible and shows the error
					// text.
					_pleaseWaitUI.GetComponentInChildren<Text>().text = "Error generating infinity level!";
				} else {
					_goldMessage.text = Localisation.GetFormattedText(_levelGenParams.GoldEarningRule.ToString());
					_staminaCost.text = Localisation.Number(_levelGenParams.StaminaCost);
					_levelInfoPanel.gameObject.SetActive(true);
					_pleaseWaitUI.gameObject.SetActive(false);
				}
			}
		}

		public void Setup() {
			_pleaseWaitUI.gameObject.SetActive(true);
			_levelInfoPanel.gameObject.SetActive(false);
			_goldMessage.text = string.Empty;
			_staminaCost.text = string.Empty;

			ServerConnection.GetInfinitySettings(delegate(LevelGeneratorParameters levelGenParams) {
				// Null settings send the player back to the main scene.
				if (levelGenParams == null) {
					Loading.LoadScene("Main");
				} else {
					_levelGenParams = levelGenParams;
					Refresh();
				}
			});
		}

		private void Update() {
            if (!_shown) { return; }

			var notEnoughStamina = NotEnoughStamina;
			var notEnoughCardsInTeam = NotEnoughCardsInTeam;
			_warningStamina.gameObject.SetActive(notEnoughStamina);
			// The team warning appears only when stamina is sufficient, so at most one warning
			// shows.
			_warningTeam.gameObject.SetActive(notEnoughCardsInTeam && !notEnoughStamina);
			if (notEnoughStamina || notEnoughCardsInTeam) {
				// The button is only dimmed, not disabled. PlayLevel still rejects the press with
				// a popup.
				_battleButton.image.color = new Color(0.5f, 0.5f, 0.5f, 1);
				_battleButton.GetComponentInChildren<CanvasGroup>().alpha = 0.2f;
			} else {
				_battleButton.image.color = Color.white;
				_battleButton.GetComponentInChildren<CanvasGroup>().alpha = 1;
			}
		}
	}
}
