/*
 * Keeps its GameObject only for the first instance to awaken in each of two groups, chosen by
 * Other. Later instances in a player, and every instance in the editor, destroy their GameObject.
 */
using UnityEngine;

namespace Tools
{
	public class ShowJustOnce : MonoBehaviour
	{
		private static bool _showed = false;
		private static bool _showedOther = false;
		public bool Other = false;

		private void Awake()
		{
			if (Other)
			{
				if (_showedOther || Application.isEditor)
				{
					Destroy(gameObject);
				}

				// Set even when the object was destroyed in the editor.
				_showedOther = true;
			}
			else
			{
				if (_showed || Application.isEditor)
				{
					Destroy(gameObject);
				}

				_showed = true;
			}
		}
	}
}
