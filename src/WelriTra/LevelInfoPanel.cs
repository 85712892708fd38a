/*
 * Panel describing a story level, with a Play button that is enabled only when the level can be
 * started. ShowPanel stores the level that OnPlay later launches.
 */
namespace WelriTra {
	using UnityEngine;
	using UnityEngine.UI;

	public class LevelInfoPanel : MonoBehaviour {
		[SerializeField]
		private Text _levelName;
		[SerializeField]
		private Text _levelDescription;
		[SerializeField]
		private Text _levelStamina;
		[SerializeField]
		private Button _playBtn;
		[SerializeField]
		private Transform _teamSpeedTooLow;
		private Data.Level _level;

		public void ShowPanel(Data.Level level, bool teamSpeedTooLow) {
			_level = level;
			_levelName.text = Localisation.GetFormattedText(level.Title);
			_levelDescription.text = Localisation.GetFormattedText(level.Story);
			_levelStamina.text = Localisation.Number(level.Stamina);
			_teamSpeedTooLow.gameObject.SetActive(teamSpeedTooLow);
			gameObject.SetActive(true);
			// Play is enabled only when team speed is fine, the player is logged in, and stamina
			// covers the cost. Equal values pass: a cost of 5 with 5 stamina is allowed.
			_playBtn.interactable = !teamSpeedTooLow && ServerConnection.IsLoggedIn && level.Stamina <= ServerConnection.PlayerInfo.Stamina;
		}

		public void OnPlay() {
			Game.PlayLevel(_level, -1);
		}

		public void OnCancel() {
			gameObject.SetActive(false);
		}
	}
}
