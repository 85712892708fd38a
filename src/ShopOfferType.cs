/// <summary>
/// How a shop offer is paid: with the game's currencies, or through the app store.
/// </summary>
public enum ShopOfferType
{
    Standard,
    AppPurchase
}
