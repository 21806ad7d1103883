// Stand-in for Unity IAP (UnityEngine.Purchasing): a local store that answers unpaid. Initialization offers the
// configured products; every purchase fails with PaymentDeclined unless a test's own call
// StandInStore.PayNextPurchase(productId) lets the next purchase of that product succeed. Prices are what the
// store's own catalogue says: the host setting store.prices ("id:price;id:price", in store.currency), or
// StandInStore.SetPrice; else unknown (empty). Callbacks come synchronously from the calls that cause them.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
    /// <summary>
    /// Builds an in-memory store for Unity IAP callers: UnityPurchasing.Initialize turns the
    /// builder's definitions into Products priced by StandInStore, then gives the listener one
    /// StandInController as both controller and extension provider. Each InitiatePurchase checks
    /// availability, a held pending purchase, ownership and payment in that order, and only a paid
    /// product reaches ProcessPurchase, where a Pending answer holds its id until
    /// ConfirmPendingPurchase.
    /// </summary>
    public interface IPurchasingModule { }
}

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public static class StandInStore
    {
        internal const string StoreName = "StandInStore";
        static readonly HashSet<string> s_payNext = new HashSet<string>();
        static readonly Dictionary<string, ProductMetadata> s_prices = new Dictionary<string, ProductMetadata>();

        // The next purchase of this product (only the next one) is paid.
        public static void PayNextPurchase(string productId)
        {
            s_payNext.Add(productId);
        }

        public static void SetPrice(string productId, decimal price, string isoCurrencyCode, string localizedPriceString = null)
        {
            s_prices[productId] = new ProductMetadata(localizedPriceString ?? price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " " + isoCurrencyCode,
                string.Empty, string.Empty, isoCurrencyCode, price);
        }

        public static void Reset()
        {
            s_payNext.Clear();
            s_prices.Clear();
        }

        internal static bool takePayment(string productId)
        {
            return s_payNext.Remove(productId);
        }

        internal static ProductMetadata metadataFor(string productId)
        {
            ProductMetadata m;
            if (s_prices.TryGetValue(productId, out m))
                return m;
            string currency = HostSettings.Get("store.currency", "USD");
            foreach (string entry in HostSettings.Get("store.prices", string.Empty).Split(';'))
            {
                string[] idPrice = entry.Split(':');
                decimal price;
                if (idPrice.Length == 2 && idPrice[0].Trim() == productId &&
                    decimal.TryParse(idPrice[1].Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out price))
                    return new ProductMetadata(price.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture) + " " + currency,
                        string.Empty, string.Empty, currency, price);
            }
            // A product with no set price and no parseable store.prices entry gets empty strings
            // and a price of 0, and on every path the title and description are empty.
            return new ProductMetadata(string.Empty, string.Empty, string.Empty, string.Empty, 0m);
        }
    }

    public class StandardPurchasingModule : IPurchasingModule
    {
        static StandardPurchasingModule s_instance;
        public static StandardPurchasingModule Instance() { return s_instance ?? (s_instance = new StandardPurchasingModule()); }
    }

    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        readonly Dictionary<string, string> m_ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
                m_ids[store] = id;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() { return m_ids.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ProductDefinition
    {
        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
        public bool enabled { get; private set; }

        public ProductDefinition(string id, string storeSpecificId, ProductType type, bool enabled = true)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId ?? id;
            this.type = type;
            this.enabled = enabled;
        }

        public ProductDefinition(string id, ProductType type) : this(id, null, type) { }

        public override bool Equals(object obj) { return obj is ProductDefinition other && other.id == id; }
        public override int GetHashCode() { return id.GetHashCode(); }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
        public string localizedTitle { get; internal set; }
        public string localizedDescription { get; internal set; }
        public string isoCurrencyCode { get; internal set; }
        public decimal localizedPrice { get; internal set; }

        public ProductMetadata(string priceString, string title, string description, string currencyCode, decimal localizedPrice)
        {
            localizedPriceString = priceString;
            localizedTitle = title;
            localizedDescription = description;
            isoCurrencyCode = currencyCode;
            this.localizedPrice = localizedPrice;
        }
    }

    public class Product
    {
        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; internal set; }
        public bool availableToPurchase { get; internal set; }
        public string transactionID { get; internal set; }
        public string receipt { get; internal set; }
        public bool hasReceipt { get { return !string.IsNullOrEmpty(receipt); } }

        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
            availableToPurchase = definition.enabled;
        }
    }

    public class ProductCollection
    {
        readonly List<Product> m_products;

        internal ProductCollection(List<Product> products) { m_products = products; }

        public HashSet<Product> set { get { return new HashSet<Product>(m_products); } }
        public Product[] all { get { return m_products.ToArray(); } }

        public Product WithID(string id) { return m_products.Find(p => p.definition.id == id); }
        public Product WithStoreSpecificID(string id) { return m_products.Find(p => p.definition.storeSpecificId == id); }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; private set; }
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
    }

    public class ConfigurationBuilder
    {
        readonly HashSet<ProductDefinition> m_products = new HashSet<ProductDefinition>();
        public HashSet<ProductDefinition> products { get { return m_products; } }

        ConfigurationBuilder() { }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            // The modules are ignored, so every builder starts empty.
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            return AddProduct(id, type, null);
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = id;
            // Only the id from the last pair enumerated is kept, whichever store it names, so a
            // definition carries a single store-specific id.
            if (storeIDs != null)
                foreach (KeyValuePair<string, string> kv in storeIDs)
                    storeId = kv.Value;
            m_products.Add(new ProductDefinition(id, storeId, type));
            return this;
        }

        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> definitions)
        {
            foreach (ProductDefinition d in definitions)
                m_products.Add(d);
            return this;
        }
    }

    public interface IStoreListener
    {
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product, string payload);
        void InitiatePurchase(string productId, string payload);
        void InitiatePurchase(Product product);
        void InitiatePurchase(string productId);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreExtension { }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            List<Product> products = new List<Product>();
            foreach (ProductDefinition d in builder.products)
                products.Add(new Product(d, StandInStore.metadataFor(d.id)));
            if (products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            StandInController controller = new StandInController(listener, new ProductCollection(products));
            listener.OnInitialized(controller, controller);
        }

        /// <summary>
        /// Does nothing in this stub.
        /// </summary>
        public static void ClearTransactionLog() { }
    }

    class StandInController : IStoreController, IExtensionProvider, IAppleExtensions
    {
        readonly IStoreListener m_listener;
        readonly ProductCollection m_products;
        readonly HashSet<string> m_pending = new HashSet<string>();
        readonly HashSet<string> m_owned = new HashSet<string>();

        public StandInController(IStoreListener listener, ProductCollection products)
        {
            m_listener = listener;
            m_products = products;
        }

        public ProductCollection products { get { return m_products; } }

        public void InitiatePurchase(string productId) { InitiatePurchase(m_products.WithID(productId), string.Empty); }
        public void InitiatePurchase(string productId, string payload) { InitiatePurchase(m_products.WithID(productId), payload); }
        public void InitiatePurchase(Product product) { InitiatePurchase(product, string.Empty); }

        public void InitiatePurchase(Product product, string payload)
        {
            if (product == null || !product.availableToPurchase)
            {
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
                return;
            }
            string id = product.definition.id;
            if (m_pending.Contains(id))
            {
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
                return;
            }
            if (product.definition.type != ProductType.Consumable && m_owned.Contains(id))
            {
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.DuplicateTransaction);
                return;
            }
            if (!StandInStore.takePayment(id))
            {
                m_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            product.transactionID = Guid.NewGuid().ToString("N");
            // The receipt is a small JSON object with the store name, a fresh transaction id and
            // the payload as a JSON string, with a null payload read as empty.
            product.receipt = "{\"Store\":\"" + StandInStore.StoreName + "\",\"TransactionID\":\"" + product.transactionID +
                "\",\"Payload\":" + Newtonsoft.Json.JsonConvert.ToString(payload ?? string.Empty) + "}";
            if (product.definition.type != ProductType.Consumable)
                m_owned.Add(id);
            deliver(product);
        }

        void deliver(Product product)
        {
            if (m_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
                m_pending.Add(product.definition.id);
        }

        public void ConfirmPendingPurchase(Product product)
        {
            if (product != null)
                m_pending.Remove(product.definition.id);
        }

        public T GetExtension<T>() where T : IStoreExtension
        {
            return this is T ext ? ext : default(T);
        }

        // Hands the paid non-consumables of this session to ProcessPurchase again.
        public void RestoreTransactions(Action<bool> callback)
        {
            // Re-delivers every owned id, including ones still held pending, and always reports
            // success; with nothing owned it only calls back true.
            foreach (string id in m_owned)
                deliver(m_products.WithID(id));
            if (callback != null)
                callback(true);
        }
    }
}
