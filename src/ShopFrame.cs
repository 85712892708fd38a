/// <summary>
/// The pages of the shop an offer belongs to.
/// </summary>
public enum ShopFrame
{
    BuyGems,
    BuyCards
}
