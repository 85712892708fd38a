/// <summary>
/// A Carousel child that wants to know its carousel and its index in it.
/// </summary>
public interface ICarouselItem
{
	void InitializeCarouselItem(Carousel carousel, int index);
}
