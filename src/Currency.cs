/// <summary>
/// The currencies a standard shop offer can cost. The names are part of localisation keys
/// ("currency_Gems").
/// </summary>
public enum Currency
{
    None,
    Gems,
    Gold,
    Stamina,
    Crystals
}
