using UnityEngine;

namespace WelriTra
{
	/// <summary>
	/// Pulses the colour of the text meshes below it between their own colour and a target colour
	/// while enabled; disabling it puts their colour back.
	/// </summary>
	public class AnimateTextColor : MonoBehaviour
	{
		[SerializeField]
		private Color _targetColor = Color.red;
		[SerializeField]
		private float _period = 1f;

		private TextMesh[] _texts;
		private Color[] _baseColors;

		private void Awake()
		{
			_texts = GetComponentsInChildren<TextMesh>(true);
			_baseColors = new Color[_texts.Length];
			for (int i = 0; i < _texts.Length; i++)
				_baseColors[i] = _texts[i].color;
		}

		private void Update()
		{
			// Unscaled time keeps the pulse running while the game is paused. The alpha is left as
			// it is, since the countdown fades it.
			float t = Mathf.PingPong(Time.unscaledTime * 2f / _period, 1f);
			for (int i = 0; i < _texts.Length; i++)
			{
				Color c = Color.Lerp(_baseColors[i], _targetColor, t);
				c.a = _texts[i].color.a;
				_texts[i].color = c;
			}
		}

		private void OnDisable()
		{
			for (int i = 0; i < _texts.Length; i++)
			{
				Color c = _baseColors[i];
				c.a = _texts[i].color.a;
				_texts[i].color = c;
			}
		}
	}
}
