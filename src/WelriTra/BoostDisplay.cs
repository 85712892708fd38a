namespace WelriTra
{
	using UnityEngine;
	using UnityEngine.UI;

	using WelriTra.Data;

	public class BoostDisplay : MonoBehaviour
	{
		[SerializeField] Text _text;
		
		private void OnEnable()
		{
			Refresh();
			// The listener is removed before it is added and on disable, so there is one Refresh
			// handler while the display is enabled, in whatever order the game and the display
			// were disabled.
			if (Game.Instance != null)
			{
				Game.Instance.NewWave.RemoveListener(Refresh);
				Game.Instance.NewWave.AddListener(Refresh);
			}
		}

		private void OnDisable()
		{
			if (Game.Instance != null)
			{
				Game.Instance.NewWave.RemoveListener(Refresh);
			}
		}

		private void Refresh()
		{
			if (Game.Instance == null || Game.Instance.Wave == null)
			{
				_text.text	= string.Empty;
				return;
			}

			var boost	=  Game.Instance.Wave.Handicap;
			_text.text	= PvpUtil.GetBoostString(boost);
		}
	}
}
