// Stand-in for Unity IAP (UnityEngine.Purchasing): only the members that the app's scripts call. Its store answers
// unpaid: no product has a receipt and every purchase fails, unless a test's own call sets Store.paid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing {

	public enum ProductType { NonConsumable }
	public enum PurchaseProcessingResult { Complete }
	public enum PurchaseFailureReason { PaymentDeclined }
	public enum InitializationFailureReason {}

	public static class GooglePlay { public const string Name="GooglePlay"; }
	public static class MacAppStore { public const string Name="MacAppStore"; }

	public interface IStoreListener {
		void OnInitialized(IStoreController controller,IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
		void OnPurchaseFailed(Product product,PurchaseFailureReason failureReason);
	}

	public interface IStoreController {
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider {
		T GetExtension<T>();
	}

	public interface IAppleExtensions {
		void RestoreTransactions(Action<bool> callback);
	}

	// a product's id in each store
	public class IDs : IEnumerable {

		internal Dictionary<string,string> ids=new Dictionary<string,string>();

		public void Add(string id,string store)
		{
			ids[store]=id;
		}

		public IEnumerator GetEnumerator() { return ids.GetEnumerator(); }
	}

	public class ProductDefinition {
		public string id,storeSpecificId;
	}

	public class Product {
		public ProductDefinition definition=new ProductDefinition();
		public bool availableToPurchase=true;
		public bool hasReceipt { get { return Store.receipts.Contains(definition.id); } }
	}

	public class ProductCollection {

		internal List<Product> all=new List<Product>();

		public Product WithID(string id)
		{
			return all.FirstOrDefault(p => p.definition.id==id);
		}
	}

	public class PurchaseEventArgs {
		public Product purchasedProduct;
	}

	public class StandardPurchasingModule {
		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }
	}

	public class ConfigurationBuilder {

		internal ProductCollection products=new ProductCollection();

		public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

		public void AddProduct(string id,ProductType type,IDs storeIDs)
		{
			var p=new Product();
			p.definition.id=id;
			p.definition.storeSpecificId=storeIDs.ids.ContainsKey(GooglePlay.Name) ? storeIDs.ids[GooglePlay.Name] : id;
			products.all.Add(p);
		}
	}

	public static class UnityPurchasing {

		public static void Initialize(IStoreListener listener,ConfigurationBuilder builder)
		{
			var store=new Store(listener,builder.products);
			// OnInitialized runs before Initialize returns, unlike Unity IAP, which initializes
			// asynchronously.
			listener.OnInitialized(store,store);
		}
	}

	// the store (GooglePlay's ids): unpaid unless a test's own call sets paid; what it has sold keeps its receipt
	class Store : IStoreController,IExtensionProvider {

		internal static bool paid;
		internal static HashSet<string> receipts=new HashSet<string>();

		IStoreListener listener;

		public ProductCollection products { get; }

		public Store(IStoreListener listener,ProductCollection products)
		{
			this.listener=listener;
			this.products=products;
		}

		public void InitiatePurchase(Product product)
		{
			if (!paid) {
				listener.OnPurchaseFailed(product,PurchaseFailureReason.PaymentDeclined);
				return;
			}
			receipts.Add(product.definition.id);
			// Nothing here acts on ProcessPurchase's result.
			listener.ProcessPurchase(new PurchaseEventArgs{ purchasedProduct=product });
		}

		public T GetExtension<T>() { return default(T); }	// no Apple store here
	}
}

// MyIAPManager names this namespace but calls nothing in it; a namespace exists only with a type in it
namespace UnityEngine.Purchasing.Security {
	public class IAPSecurityException : Exception {}
}
