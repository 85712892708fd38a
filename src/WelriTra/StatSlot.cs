/*
 * Displays one stat with a frame chosen by evolution rank, an optional icon and a number. Each
 * method first checks this != null, which under Unity's overloaded equality skips the work on a
 * destroyed component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace WelriTra
{
	public class StatSlot : MonoBehaviour
	{
		[SerializeField] private Image _frame;
		[SerializeField] private Image _frameOverlay;
		[SerializeField] private Image _statImage;
		[SerializeField] private Text _statValue;

		[SerializeField] private FrameSprites _evolution1Frame;
		[SerializeField] private FrameSprites _evolution2Frame;
		[SerializeField] private FrameSprites _evolution3Frame;

		public void ShowFrame(int evolutionRank)
		{
			if (this != null)
			{
				FrameSprites frame;

				// Ranks 2 and 3 pick their own frames, and any other rank, including 1 and 0, uses
				// the first. An unassigned frame set leaves the sprites as they are.
				switch (evolutionRank)
				{
					default:
						frame = _evolution1Frame;
						break;
					case 2:
						frame = _evolution2Frame;
						break;
					case 3:
						frame = _evolution3Frame;
						break;
				}

				if (frame != null)
				{
					_frame.sprite = frame.Frame;
					_frameOverlay.sprite = frame.Overlay;
				}
			}
		}

		public void ShowImage(Sprite sprite)
		{
			if(this != null && _statImage != null)
			{
				// A null sprite hides the icon object.
				_statImage.gameObject.SetActive (sprite != null);
				_statImage.sprite = sprite;
			}
		}

		public void ShowStatValue(int statValue)
		{
			if (this != null && _statValue != null)
			{
                _statValue.text = Localisation.Number(statValue);
			}
		}

		internal void HideStatValue()
		{
			if (this != null && _statValue != null)
			{
				_statValue.text = string.Empty;
			}
		}

		[System.Serializable]
		private class FrameSprites
		{
			public Sprite Frame;
			public Sprite Overlay;
		}
	}
}
