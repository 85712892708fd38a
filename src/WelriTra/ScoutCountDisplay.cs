using UnityEngine;

namespace WelriTra
{
	public class ScoutCountDisplay : MonoBehaviour
	{
		[SerializeField] private UnityEngine.UI.Text _text;

		private void OnEnable()
		{
			Refresh();

			// Removed first so that repeated enables keep a single handler; it is removed on
			// destroy. The this == null check in Refresh covers calls after destruction.
			ServerConnection.PlayerInfoUpdated -= this.Refresh;
			ServerConnection.PlayerInfoUpdated += this.Refresh;
		}

		private void OnDestroy()
		{
			ServerConnection.PlayerInfoUpdated -= this.Refresh;
		}

		private void Refresh()
		{
			if (this == null)
			{
				return;
			}

			string text = null;

			if (ServerConnection.PlayerInfo != null)
			{
				// Shows scouts as current/max, or "-/-" before player info has loaded.
				text = ServerConnection.PlayerInfo.Scouts.ToString() + "/" + ServerConnection.PlayerInfo.MaxScouts.ToString();
			}
			else
			{
				text = "-/-";
			}

			_text.text = Localisation.Number(text);
		}
	}
}
