using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using WelriTra;
using WelriTra.Data;

namespace IAP
{
	/// <summary>
	/// Loads the shop from the server and sells its app store offers through Unity IAP. A purchase
	/// is left pending in the store until the server has validated its receipt (ConfirmPurchase).
	/// </summary>
	public class Purchaser : MonoBehaviour, IStoreListener
	{
		IStoreController _storeController;

		Action<Product> _purchaseSucceeded;
		Action<Product, PurchaseFailureReason> _purchaseFailed;

		public static Purchaser Instance { get; private set; }

		public Shop Shop { get; private set; }

		/// <summary>
		/// One store for the whole game: the first purchaser stays across scenes and a later copy
		/// removes itself.
		/// </summary>
		void Awake()
		{
			if (Instance != null)
			{
				Destroy(gameObject);
				return;
			}
			Instance = this;
			DontDestroyOnLoad(gameObject);
		}

		/// <summary>
		/// Loads the shop; the callback runs once it is there. The store is set up with its offers
		/// the first time.
		/// </summary>
		public void RefreshShop(Action callback)
		{
			ServerConnection.GetShop((shop, error) =>
			{
				if (shop == null)
				{
					Debug.LogError("Could not load the shop: " + error);
					return;
				}

				Shop = shop;
				if (!IsInitialized())
				{
					InitializePurchasing();
				}
				if (callback != null)
				{
					callback();
				}
			});
		}

		void InitializePurchasing()
		{
			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			foreach (var offer in Shop.Offers.Where(o => o.offerType == ShopOfferType.AppPurchase))
			{
				builder.AddProduct(ProductId(offer), offer.inAppPurchaseType);
			}
			UnityPurchasing.Initialize(this, builder);
		}

		static string ProductId(ShopOffer offer)
		{
			// The store's products are named after the app: its identifier, a dot and the offer's suffix.
			return Application.identifier + "." + offer.inAppPurchaseIdentifierSuffix;
		}

		public bool IsInitialized()
		{
			return _storeController != null;
		}

		public Product GetProductFromOffer(ShopOffer offer)
		{
			return IsInitialized() ? _storeController.products.WithID(ProductId(offer)) : null;
		}

		public string GetProductPriceString(ShopOffer offer)
		{
			var product = GetProductFromOffer(offer);
			return product == null ? string.Empty : product.metadata.localizedPriceString;
		}

		public void BuyOffer(ShopOffer offer, Action<Product> succeeded, Action<Product, PurchaseFailureReason> failed)
		{
			var product = GetProductFromOffer(offer);
			if (product == null || !product.availableToPurchase)
			{
				failed(product, IsInitialized() ? PurchaseFailureReason.ProductUnavailable : PurchaseFailureReason.PurchasingUnavailable);
				return;
			}

			_purchaseSucceeded = succeeded;
			_purchaseFailed = failed;
			_storeController.InitiatePurchase(product);
		}

		public void ConfirmPurchase(Product product)
		{
			_storeController.ConfirmPendingPurchase(product);
		}

		#region IStoreListener

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			_storeController = controller;
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.LogError("Store initialization failed: " + error);
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			if (_purchaseSucceeded != null)
			{
				_purchaseSucceeded(e.purchasedProduct);
			}
			return PurchaseProcessingResult.Pending;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			Debug.LogWarning("Purchase failed: " + reason);
			if (_purchaseFailed != null)
			{
				_purchaseFailed(product, reason);
			}
		}

		#endregion
	}
}
