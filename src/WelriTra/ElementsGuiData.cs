/*
 * Holds a sprite and a colour for each element. Both lookups scan the serialized entries and take
 * the first one whose element matches.
 */
namespace WelriTra {
	using System;
	using System.Linq;
	using WelriTra.Data;
	using UnityEngine;

	[Serializable()]
	public class ElementsGuiData : ScriptableObject {
		[SerializeField]
		private ElementsSprite[] _sprites;

		public Sprite GetSprite(Element element) {
			Sprite ret = null;
			ElementsSprite pos = _sprites.FirstOrDefault(es => es.Element == element);
			if (pos != null) {
				ret = pos.Sprite;
			} else {
				Debug.LogWarning("Missing sprite for element " + element);
			}
			return ret;
		}

		public Color GetColor(Element element) {
			Color ret;
			ElementsSprite posSprite = _sprites.FirstOrDefault(p => p.Element == element);
			
			if (posSprite != null) {
				ret = posSprite.Color;
			} else {
				// Magenta makes a missing colour stand out on screen.
				ret = Color.magenta;
				Debug.LogWarning("Missing color for element " + element);
			}

			return ret;
		}

		[Serializable]
		private class ElementsSprite {
			/// <summary>
			/// New entries start as Water with magenta. An unedited entry placed before the real
			/// Water entry would therefore be the one returned for Water.
			/// </summary>
			public Element Element = Element.Water;
			public Sprite Sprite;
			public Color Color = Color.magenta;
		}
	}
}
