/*
 * Makes a carousel child's button scroll the carousel to that child's index, which
 * Carousel.Refresh passes in through InitializeCarouselItem.
 */
using UnityEngine;
using UnityEngine.UI;

public class CarouselClickableItem : MonoBehaviour, ICarouselItem 
{
	[SerializeField]
	private Button _button;

	private Carousel _carousel;

	private int _index;

	public void InitializeCarouselItem (Carousel carousel,int index)
	{
		_carousel = carousel;
		_index = index;
		_button.onClick.AddListener (() => {
			_carousel.GoToIndex (_index);
		});
	}
}
