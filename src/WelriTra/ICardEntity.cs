namespace WelriTra
{
    /// <summary>
    /// An entity that stands for a card, and so has the card's element.
    /// </summary>
    public interface ICardEntity : IEntity
    {
      Element CardElement { get; }
    }
}
