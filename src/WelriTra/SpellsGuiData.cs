/*
 * Maps spell names to sprites through serialized pairs, taking the first match. The base-sprite
 * lookup folds higher spell values onto lower ones first.
 */
namespace WelriTra {
	using System;
	using System.Linq;
	using WelriTra.Data;
	using UnityEngine;

	public class SpellsGuiData : ScriptableObject {
		[SerializeField]
		private SpellSprite[] _sprites;

		public Sprite GetSprite(Spell.SpellName spellName) {
			Sprite ret = null;
			SpellSprite spellSprite = _sprites.FirstOrDefault(ss => ss.Spell == spellName);
			if (spellSprite != null) {
				ret = spellSprite.Sprite;
			} else {
				Debug.LogWarning("Missing sprite for stat " + spellName);
			}
			return ret;
		}

		public Sprite GetBaseSprite(Spell.SpellName spellName) {
			// Enum values above 9 are moved down by 9 before the lookup. For example, 12 becomes
			// 3, and the sprite for 3 is returned.
			if ((int)spellName > 9) {
				spellName -= 9;
			}
			return this.GetSprite(spellName);
		}

		[Serializable]
		private class SpellSprite {
			public Spell.SpellName Spell;
			public Sprite Sprite;
		}
	}
}
