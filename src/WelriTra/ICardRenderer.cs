using UnityEngine;

namespace WelriTra
{
    /// <summary>
    /// Shows a card's image once it has been fetched (see CardRendererHelper).
    /// </summary>
    public interface ICardRenderer
    {
      void SetSprite(Sprite sprite);
    }
}
