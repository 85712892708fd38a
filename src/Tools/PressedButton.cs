/*
 * At Start, sets the Image on the same GameObject to the Button's pressed sprite, so the button
 * keeps showing its pressed look.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tools
{
	[RequireComponent(typeof(Button))]
	public class PressedButton : MonoBehaviour
	{
		private void Start()
		{
			var button = GetComponent<Button>();
			var image = GetComponent<Image>();
			image.sprite = button.spriteState.pressedSprite;
		}
	}
}
