// Stand-in for Unity IAP (UnityEngine.Purchasing): the app stores' in-app billing can't be had here.
// The store lists the products it is configured with (no price is known, so none is given) and answers
// every purchase unpaid (PaymentDeclined); only a test's own call (UnityPurchasing.SetPaidForTests)
// makes it pay, with a receipt naming this stand-in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable = 0,
		NonConsumable = 1,
		Subscription = 2
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable = 0,
		ExistingPurchasePending = 1,
		ProductUnavailable = 2,
		SignatureInvalid = 3,
		UserCancelled = 4,
		PaymentDeclined = 5,
		DuplicateTransaction = 6,
		Unknown = 7
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable = 0,
		NoProductsAvailable = 1,
		AppNotKnown = 2
	}

	public enum PurchaseProcessingResult
	{
		Complete = 0,
		Pending = 1
	}

	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; }
		public string isoCurrencyCode { get; internal set; }
		public decimal localizedPrice { get; internal set; }
	}

	public class Product
	{
		public string id { get; internal set; }
		public ProductType type { get; internal set; }
		public ProductMetadata metadata { get; internal set; }
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }
	}

	public class ProductCollection
	{
		readonly List<Product> m_Products;

		internal ProductCollection(IEnumerable<Product> products) { m_Products = products.ToList(); }

		public Product[] all { get { return m_Products.ToArray(); } }
		public Product WithID(string id) { return m_Products.FirstOrDefault(p => p.id == id); }
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
		public Product purchasedProduct { get; private set; }
	}

	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();
		public static StandardPurchasingModule Instance() { return s_Instance; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<Product> m_Products = new List<Product>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			m_Products.Add(new Product { id = id, type = type, availableToPurchase = true, metadata = new ProductMetadata { localizedPriceString = string.Empty, isoCurrencyCode = string.Empty } });
			return this;
		}
	}

	public interface IExtensionProvider { }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
		void ConfirmPendingPurchase(Product product);
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public static class UnityPurchasing
	{
		static bool s_PaidForTests;

		/// <summary>For tests only: the store takes the player's payment from now on.</summary>
		public static void SetPaidForTests(bool paid) { s_PaidForTests = paid; }

		/// <summary>
		/// The listener is called before this returns, whereas Unity IAP initializes asynchronously
		/// and calls the listener later.
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.m_Products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			listener.OnInitialized(new StoreController(listener, builder.m_Products), new ExtensionProvider());
		}

		sealed class ExtensionProvider : IExtensionProvider { }

		sealed class StoreController : IStoreController
		{
			readonly IStoreListener m_Listener;
			readonly HashSet<Product> m_Pending = new HashSet<Product>();

			internal StoreController(IStoreListener listener, IEnumerable<Product> products)
			{
				m_Listener = listener;
				this.products = new ProductCollection(products);
			}

			public ProductCollection products { get; private set; }

			public void InitiatePurchase(Product product)
			{
				if (product == null || !product.availableToPurchase)
				{
					m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
					return;
				}
				if (!s_PaidForTests)
				{
					m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
					return;
				}
				product.transactionID = Guid.NewGuid().ToString("N");
				product.receipt = "{\"Store\":\"StandIn\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"" + product.id + "\"}";
				// Pending products are only held in memory and are never handed to ProcessPurchase
				// again, whereas Unity IAP redelivers unconfirmed purchases, for example on the
				// next initialization.
				if (m_Listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
					m_Pending.Add(product);
			}

			public void ConfirmPendingPurchase(Product product)
			{
				m_Pending.Remove(product);
			}
		}
	}
}
