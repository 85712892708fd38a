/*
 * Draws a health bar by scaling a foreground sprite horizontally and writing the health number
 * into every child TextMesh. The two setters clamp their values and set a dirty flag only on a
 * real change. LateUpdate then redraws at most once per frame, and only when that flag is set.
 */
namespace WelriTra {
	using UnityEngine;

	public class HealthBar : MonoBehaviour {
		[SerializeField]
		private SpriteRenderer _barForeground;
		private float _barWidth;
		private TextMesh[] _textMeshes;

		private bool _changed = false;

		private int _maxHealth;
		private int _health;
		public int Health {
			get {
				return _health;
			}
			set {
				// The value is clamped against the current maximum, so set MaxHealth before
				// Health. For example, with a maximum of 0, any health value becomes 0.
				value = Mathf.Clamp(value, 0, _maxHealth);
				if (_health != value) {
					_health = value;
					_changed = true;
				}
			}
		}

		public int MaxHealth {
			get {
				return _maxHealth;
			}
			set {
				value = Mathf.Max(0, value);
				if (_maxHealth != value) {
					_maxHealth = value;
					_changed = true;
				}
			}
		}

		private void UpdateBar() {
			string txt = Localisation.Number(_health);
			foreach (TextMesh tm in _textMeshes) {
				tm.text = txt;
			}

			Transform tf = _barForeground.transform;
			Vector3 scale = tf.localScale;
			// The scale is the fraction of health left. A maximum of zero or less gives an empty
			// bar instead of a division by zero.
			scale.x = _maxHealth <= 0 ? 0 : (float)_health / (float)_maxHealth;
			tf.localScale = scale;

			Vector3 pos = tf.localPosition;
			// This shifts the bar left by half the width it lost, so the left edge stays put for a
			// centred sprite. For example, width 2 at scale 0.25 gives x = -0.75.
			pos.x = -_barWidth / 2 * (1 - scale.x);
			tf.localPosition = pos;
		}

		private void Start() {
			_barWidth = _barForeground.sprite.bounds.size.x;
			_textMeshes = GetComponentsInChildren<TextMesh>();
		}

		private void LateUpdate()
		{			
			if (_changed) {
				UpdateBar();
				_changed = false;
			}
		}
	}
}
