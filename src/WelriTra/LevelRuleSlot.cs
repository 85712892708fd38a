/*
 * Shows one level rule as icons with a "+bonus" label, and hides its own object when the rule is
 * null.
 */
namespace WelriTra {
	using WelriTra.Data;
	using UnityEngine;
	using UnityEngine.UI;

	public class LevelRuleSlot : MonoBehaviour {
		[SerializeField]
		private Image _elementImg;
		[SerializeField]
		private Image _statImg;
		[SerializeField]
		private Image _glow;
		[SerializeField]
		private Image _glowWithElement;
		[SerializeField]
		private Text _value;

		public void DisplayRule(Level.Rule rule) {
			bool uiActive = rule != null;
			gameObject.SetActive(uiActive);
			if (!uiActive) {
				return;
			}
			Sprite eleSprite = null;
			Sprite statSprite = null;
			// Ordinary stats show a stat icon and an element icon. A SpellStrength rule shows only
			// the spell derived from its element, so it gets the plain glow and no element icon.
			if (rule.Stat != CardStat.SpellStrength) {
				statSprite = GameSettings.StatsGuiData.GetSprite(rule.Stat);
				eleSprite = GameSettings.ElementsGuiData.GetSprite(rule.Element);
			} else {
				Spell.SpellName? spell = ElementConvert.ToSpell(rule.Element);
				// When the element maps to no spell, the stat image is left with a null sprite.
				if (spell != null) {
					statSprite = GameSettings.SpellsGuiData.GetSprite(spell.Value);
				}
			}
			_elementImg.sprite = eleSprite;
			_elementImg.gameObject.SetActive(eleSprite != null);
			_statImg.sprite = statSprite;
			_glow.gameObject.SetActive(eleSprite == null);
			_glowWithElement.gameObject.SetActive(eleSprite != null);
			_value.text = "+" + Localisation.Number(rule.Bonus);

			// The glow colour always comes from the element, including for spell rules.
			Color elementColor = GameSettings.ElementsGuiData.GetColor(rule.Element);
			_glow.color = elementColor;
			_glowWithElement.color = elementColor;
		}
	}
}
