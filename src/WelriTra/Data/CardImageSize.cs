/*
 * Defines two card image sizes, Big as 0 and Small as 1.
 */
namespace WelriTra.Data
{
  public enum CardImageSize
  {
    Big = 0,
    Small = 1,
  }
}
