using System;
using UnityEngine;
using UnityEngine.Purchasing;

[Serializable]
public class ShopOffer
{
    [Tools.JsonSerializable]
    public string name;

    [TextArea]
    [Tools.JsonSerializable]
    public string description;

    /// <summary>
    /// Backing strings for the startDate and endDate properties, so the Unity inspector and those
    /// properties read and write the same values.
    /// </summary>
    [SerializeField]
    string _startDate, _endDate;

    [Tools.JsonSerializable]
    public ShopOfferType offerType;

    [Tools.JsonSerializable]
    public ShopFrame shopPage;

    [Tooltip("Check this for offers that shouldn't appear in the shop, but should be avaliable from other parts of the interface (e.g. refill stamina)")]
    [Tools.JsonSerializable]
    public bool hidden;

    /// <summary>
    /// Backing string for the imageName property.
    /// </summary>
    [SerializeField]
    private string _imageName;

    #region Standard offer
    [Tools.JsonSerializableOptional]
    public bool popularOffer;

    [Tools.JsonSerializableOptional]
    public bool bestOffer;

    [Tools.JsonSerializableOptional("currency")]
    public Currency standardOfferCurrency;

    [Tools.JsonSerializableOptional("cost")]
    public int standardOfferCost;
    #endregion

    #region IAP offer
    [Tooltip("com.dalmerel.spellsofgenesis.[suffix]")]
    [Tools.JsonSerializableOptional]
    public string inAppPurchaseIdentifierSuffix;

    [Tools.JsonSerializableOptional]
    public ProductType inAppPurchaseType;
    #endregion

    [Tools.JsonSerializable]
    public Gain[] gains;

    public Sprite image;

    /// <summary>
    /// Reading always gives -1. Writing a positive number of seconds sets ExpiryDate that far past
    /// the current local time, so 3600 gives one hour from now. Zero or a negative value leaves
    /// ExpiryDate unchanged.
    /// </summary>
    [Tools.JsonSerializableOptional]
    public int timeLeft 
    { 
        get
        {
            return -1;
        }
        set 
        { 
            if(value > 0)
                ExpiryDate = DateTime.Now.AddSeconds(value);
        }
    }

    /// <summary>
    /// Stays at DateTime's default until timeLeft is given a positive value.
    /// </summary>
    public DateTime ExpiryDate { get; private set; }

    [Tools.JsonSerializableOptional]
    public string startDate { get { return _startDate; } private set { _startDate = value; } }

    [Tools.JsonSerializableOptional]
    public string endDate { get { return _endDate; } private set { _endDate = value; } }

    [Tools.JsonSerializableOptional]
    public string imageName { get { return _imageName; } set { _imageName = value; } }

    /// <summary>
    /// Clears the fields that belong to the other offer kind. A Standard offer loses its purchase
    /// suffix, and an AppPurchase offer falls back to Currency.None at cost 0. Any other offer type
    /// is left unchanged.
    /// </summary>
    public void CleanupTypeSpecificFields()
    {
        if (offerType == ShopOfferType.Standard)
            inAppPurchaseIdentifierSuffix = null;

        if (offerType == ShopOfferType.AppPurchase)
        {
            standardOfferCurrency = Currency.None;
            standardOfferCost = 0;
        }
    }
}
