// Stand-in for Unity IAP (UnityEngine.Purchasing): a billing service that always answers unpaid. Initialize hands the
// listener a store that holds the builder's products, none with a receipt; RestoreTransactions succeeds with nothing
// restored; every purchase fails.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType { NonConsumable }

    public enum InitializationFailureReason { }

    public enum PurchaseFailureReason { PaymentDeclined }

    public enum PurchaseProcessingResult { Complete }

    public class Product
    {
        public bool hasReceipt { get; }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; }
    }

    public class ProductCollection
    {
        internal readonly Dictionary<string, Product> Products = new Dictionary<string, Product>();

        public Product WithID(string id)
        {
            Products.TryGetValue(id, out var product);
            return product;
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IGooglePlayStoreExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IGooglePlayConfiguration
    {
        void SetServiceDisconnectAtInitializeListener(Action listener);
    }

    public class StandardPurchasingModule
    {
        public string appStore { get { return "stand-in"; } }

        public static StandardPurchasingModule Instance()
        {
            return new StandardPurchasingModule();
        }
    }

    public class ConfigurationBuilder : IGooglePlayConfiguration
    {
        internal readonly ProductCollection Products = new ProductCollection();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            // The module argument is ignored here; Unity builds the configuration from the module
            // it is given.
            return new ConfigurationBuilder();
        }

        public T Configure<T>()
        {
            return (T)(object)this;
        }

        public void AddProduct(string id, ProductType type)
        {
            Products.Products[id] = new Product();
        }

        // The stand-in's service never disconnects, so the listener is never called.
        public void SetServiceDisconnectAtInitializeListener(Action listener)
        {
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StandInStore(listener, builder.Products);
            // Unity IAP initializes asynchronously and may report a failure; this stub calls
            // OnInitialized before Initialize returns, so initialization always succeeds.
            listener.OnInitialized(store, store);
        }
    }

    internal class StandInStore : IStoreController, IExtensionProvider, IGooglePlayStoreExtensions
    {
        private readonly IStoreListener Listener;

        public ProductCollection products { get; }

        public StandInStore(IStoreListener listener, ProductCollection products)
        {
            Listener = listener;
            this.products = products;
        }

        public T GetExtension<T>()
        {
            return (T)(object)this;
        }

        public void RestoreTransactions(Action<bool> callback)
        {
            callback(true);
        }

        public void InitiatePurchase(Product product)
        {
            Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
        }
    }
}
