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
			// The listener is added on each enable and never removed here, so each re-enable adds
			// another Refresh handler.
			Game.Instance.NewWave.AddListener(Refresh);
		}

		private void Refresh()
		{
			// This null check does not protect OnEnable, which uses Game.Instance right after
			// calling Refresh.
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
