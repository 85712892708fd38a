/*
 * Drives a settings panel. On show it loads the four audio controls from MusicManager, finds the
 * SettingsButton children of buttonGroup once, shows or hides each by scene and tutorial state,
 * and clears any TutorialPlayer; on hide it restores that player's last state. The public methods
 * are UI callbacks that write audio values back to MusicManager or open the wallet link and
 * notification popups.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using WelriTra;
using WelriTra.Tutorial;

public class SettingsMenu : MonoBehaviour, IShowEvent, IHideEvent {
    public Slider musicSlider;
    public Toggle musicToggle;
    public Slider FXSlider;
    public Toggle FXToggle;

    [SerializeField] Transform buttonGroup;
	[SerializeField] WelriTra.NotificationSettingsPopup _notificationSettingsPopup;

	WelriTra.SettingsButton[] buttons;

	void IShowEvent.Show() {
		musicSlider.value = MusicManager.MusicVolume;
		musicToggle.isOn = MusicManager.MusicMute;
		FXSlider.value = MusicManager.SoundFXVolume;
		FXToggle.isOn = MusicManager.SoundFXMute;

		// The lookup runs only on the first Show, so buttons added under buttonGroup later are not
		// picked up.
		if( buttons == null ) {
			buttons = buttonGroup.GetComponentsInChildren<WelriTra.SettingsButton>();
		}

		AdjustToScene();

		// The tutorial is cleared while the menu is open, and Hide calls ShowAsLastState on the
		// same player.
		if (FindObjectOfType<TutorialPlayer>() != null) {
			FindObjectOfType<TutorialPlayer>().Clear(true);
		}
	}

    void IHideEvent.Hide() {
        if (FindObjectOfType<TutorialPlayer>() != null) {
            FindObjectOfType<TutorialPlayer>().ShowAsLastState();
        }
    }

    /// <summary>
    /// Example: in a scene named Play with the main arc complete, only retreat, buttons of unlisted
    /// kinds and, if a tutorial is active, login and quitTutorial stay visible.
    /// </summary>
    private void AdjustToScene() {
		var sceneName = SceneManager.GetActiveScene().name;

		foreach( var button in buttons ) {

			switch( button.Button ) {
				case SettingsButtons.leaderboard:
				case SettingsButtons.community:
				case SettingsButtons.guide: button.gameObject.SetActive( sceneName == "Main" && TutorialManager.IsMainArcComplete ); break;
                // Same rule as the three cases above, but also hidden in WebGL builds.
                case SettingsButtons.bookOfOrbs: button.gameObject.SetActive( sceneName == "Main" && TutorialManager.IsMainArcComplete && Application.platform != RuntimePlatform.WebGLPlayer ); break;
				case SettingsButtons.notifications: button.gameObject.SetActive(
					sceneName == "Main" &&
					TutorialManager.IsMainArcComplete &&
					Application.platform != RuntimePlatform.WebGLPlayer &&
					UniLocalNotification.IsInitialized); break; // display only when initialized, otherwise leads to errors.
				case SettingsButtons.login: button.gameObject.SetActive( sceneName == "Main" || TutorialManager.IsTutorialActive); break;
				case SettingsButtons.retreat: button.gameObject.SetActive( sceneName == "Play" && TutorialManager.IsMainArcComplete); break;
				case SettingsButtons.quitTutorial: button.gameObject.SetActive( TutorialManager.IsTutorialActive ); break;
				default: button.gameObject.SetActive( true ); break;
			}
		}
    }

    public void LinkWalletAction() {
        LinkWalletController.Instance.AskLink();
    }

	/// <summary>
	/// Uses the same initialization check that AdjustToScene applies to the notifications button.
	/// </summary>
	public void OpenNotificationSettingsPopup () {
        if ( UniLocalNotification.IsInitialized )
            PopupDisplayer.Instance.DisplayPopup( _notificationSettingsPopup );
    }

    public void ChangeSoundFXVolume(float value) {
        MusicManager.SoundFXVolume = value;
    }

    public void ChangeMusicVolume(float value) {
        MusicManager.MusicVolume = value;
    }

    public void MuteMusic(bool value) {
        MusicManager.MusicMute = value;
    }

    public void MuteFX(bool value) {
        MusicManager.SoundFXMute = value;
    }
}
