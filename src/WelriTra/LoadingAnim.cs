/*
 * Pulses the font size of every child Text in turn, with each dot offset in phase from the one
 * before it.
 */
namespace WelriTra {
	using UnityEngine;
	using UnityEngine.UI;

	public class LoadingAnim : MonoBehaviour {
		private Text[] _dots;

		private float _baseSize = 40.0f;
		private float _sizeChange = 20.0f;

		private float _speed = 5.0f;

		private void Start() {
			_dots = GetComponentsInChildren<Text>();
		}

		private void Update() {
			Animate();
		}

		private void Animate() {
			float time = Time.time;
			for (int i = 0; i < _dots.Length; i++) {
				// The size ranges from 40 to 60. The negative half of the sine is clamped to 0, so
				// each dot rests at 40 for half of every cycle. Adding i shifts each dot's phase
				// by 5 radians.
				_dots[i].fontSize = (int)(_baseSize + _sizeChange*Mathf.Clamp01(Mathf.Sin((time+i)*_speed)));
			}
		}
	}
}
