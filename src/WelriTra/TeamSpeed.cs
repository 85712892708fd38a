/*
 * Shows the player's team speed as a sprite and a localised number on whichever UI or world-space
 * targets are assigned, playing particles when the value changes. With _autoUpdate set, Update
 * recomputes it every frame, from the in-game deck when Game.Player exists or otherwise by summing
 * the speeds of the logged-in player's team cards; without it, Start disables the component and
 * callers push values through ShowTeamSpeed.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using WelriTra.Data;

namespace WelriTra
{
	public class TeamSpeed : MonoBehaviour
	{
		[SerializeField] private Sprite[] _speedSprites;
		[SerializeField] private ParticleSystem _particles;
		[SerializeField] private Animator _animation;
		[SerializeField] private bool _autoUpdate;

		[SerializeField] private Image _image;
		[SerializeField] private Text _text;

		[SerializeField] private SpriteRenderer _spriteRenderer;
		[SerializeField] private TextMesh _textMesh;

		/// <summary>
		/// -1 lies outside the clamped range, so the first call always refreshes the display.
		/// </summary>
		private int _lastTeamSpeed = -1;

		public void ShowTeamSpeed(int newTeamSpeed)
		{
			// Clamping keeps both the sprite index and the shown number within 0..MaxTeamSpeed;
			// with a max of 10, a value of 14 is shown as 10.
			newTeamSpeed = Mathf.Clamp(newTeamSpeed, 0, GameSettings.GameConstants.MaxTeamSpeed);

			// Update calls this every frame, so skipping unchanged values keeps the particles from
			// replaying and the targets from being rewritten.
			if (newTeamSpeed == _lastTeamSpeed)
			{
				return;
			}
			_lastTeamSpeed = newTeamSpeed;

			if (_image != null)
			{
				_image.sprite = _speedSprites.SafeGetItem(newTeamSpeed);
			}
			if (_text != null)
			{
				_text.text = Localisation.Number(newTeamSpeed);
			}
			if (_spriteRenderer != null)
			{
				_spriteRenderer.sprite = _speedSprites.SafeGetItem(newTeamSpeed);
			}
			if (_textMesh != null)
			{
				_textMesh.text = Localisation.Number(newTeamSpeed);
			}

			if (_particles)
			{
				_particles.Play();
			}
		}

		/// <summary>
		/// Deactivates the animator's game object for one frame, then activates it again.
		/// </summary>
		/// <returns>IEnumerator for coroutine</returns>
		private IEnumerator Hack()
		{
			_animation.gameObject.SetActive(false);
			yield return null;
			_animation.gameObject.SetActive(true);
		}

		// Use this for initialization
		private void Start()
		{
			if (!_autoUpdate)
			{
				enabled = false;
			}
		}

		// Update is called once per frame
		private void Update()
		{
			if (Game.Player != null)
			{
				if (Game.Player.Deck != null && Game.Player.Deck.Characters != null)
				{
					ShowTeamSpeed(Game.Player.Deck.TeamSpeed);
				}
			}
			else if (ServerConnection.IsLoggedIn)
			{

				// A team card whose level cannot be found adds 0 to the sum.
				int teamSpeed = ServerConnection.PlayerCollection.TeamCards.Sum(pcl =>
				  {
					  var cardLevel = ServerConnection.FindCardLevel(pcl);
					  return cardLevel == null ? 0 : cardLevel.Speed;
				  });

				ShowTeamSpeed(teamSpeed);
			}
		}
	}
}
