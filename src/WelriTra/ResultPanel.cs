/*
 * Shows the end-of-level panel. It hides the content, fades out the music, waits 0.8 seconds, then
 * plays the win or lose clip, sets the localised title, and shows gains only when gold was earned.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
	public class ResultPanel : MonoBehaviour
	{
		[SerializeField]
		private Text _title;
		[SerializeField]
		private Transform _gainsRoot;
		[SerializeField]
		private Transform _contentRoot;
		[SerializeField]
		private AudioSource _audioSource;
		[SerializeField]
		private AudioClip _winSound;
		[SerializeField]
		private AudioClip _loseSound;

		[SerializeField]
		private string _victoryMessage = "popup_victory";
		[SerializeField]
		private string _gameOverMessage = "popup_gameOver";

		public void ShowVictory()
		{
			gameObject.SetActive(true);
			StartCoroutine(ShowRoutine(true));
		}

		public void ShowGameOver()
		{
			gameObject.SetActive(true);
			StartCoroutine(ShowRoutine(false));
		}

		private IEnumerator ShowRoutine(bool victory)
		{
			_contentRoot.gameObject.SetActive(false);
			_gainsRoot.gameObject.SetActive(false);

			var sound = victory ? _winSound : _loseSound;
			// Requires a MusicManager in the scene, since the lookup result is used without a
			// check.
			FindObjectOfType<MusicManager>().FadeOutMusic();

			// WaitForSeconds uses scaled time, so a time scale of zero keeps the content hidden.
			yield return new WaitForSeconds(0.8f);

			if (sound != null)
			{
				_audioSource.PlayOneShot(sound, 0.7f);
			}

			_contentRoot.gameObject.SetActive(true);

			_title.text = Localisation.GetFormattedText(victory ? _victoryMessage : _gameOverMessage);

			// Gains appear only for positive earned gold.
			_gainsRoot.gameObject.SetActive(Game.Instance.LevelEarnedGold > 0);
		}

	}
}
