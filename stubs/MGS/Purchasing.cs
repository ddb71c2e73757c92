// Stand-in for the maker's in-app purchase framework: an unpaid store whose catalogue the host gives.
using System;
using System.Collections.Generic;
using MGS.Debugging;

namespace MGS.Purchasing
{
    public class ProductMetadata
    {
        public string product_id;
        public string price;

        public ProductMetadata() { }
        public ProductMetadata(string productId, string price) { product_id = productId; this.price = price; }
    }

    /// <summary>Nothing is owned and no purchase completes unless the host approves it.</summary>
    public class IAPController : Singleton<IAPController>
    {
        /// <summary>A product became owned; the flag is true when found by a startup check.</summary>
        public event Action<ProductMetadata, bool> OnPurchaseSucceeded;

        /// <summary>The listed product with that id, or null.</summary>
        public ProductMetadata GetProductMetadata(string productId)
        {
            ProductMetadata meta;
            return productId != null && StoreHost.Catalogue.TryGetValue(productId, out meta) ? meta : null;
        }

        public bool IsOwned(ProductMetadata meta) { return meta != null && StoreHost.Owned.Contains(meta.product_id); }

        public string GetLocalizedPriceString(ProductMetadata meta) { return meta != null && meta.price != null ? meta.price : string.Empty; }

        public void Purchase(string productId) { M.LogWarning("IAP", "purchase not completed: " + productId); }

        /// <summary>Answers at once: false, as no purchase is found to restore.</summary>
        public void RestorePurchases(Action<bool> callback)
        {
            M.Log("IAP", "restore found no purchases");
            if(callback != null) callback(false);
        }

        internal void RaisePurchaseSucceeded(ProductMetadata meta, bool isStartupCheck)
        {
            if(OnPurchaseSucceeded != null) OnPurchaseSucceeded(meta, isStartupCheck);
        }
    }

    /// <summary>Host side of the store: the catalogue, and purchases that a test approves.</summary>
    public static class StoreHost
    {
        internal static readonly Dictionary<string, ProductMetadata> Catalogue = new Dictionary<string, ProductMetadata>();
        internal static readonly HashSet<string> Owned = new HashSet<string>();

        /// <summary>Replaces the listed products.</summary>
        public static void SetCatalogue(params ProductMetadata[] products)
        {
            Catalogue.Clear();
            foreach(ProductMetadata p in products) Catalogue[p.product_id] = p;
        }

        /// <summary>Marks a listed product owned and raises OnPurchaseSucceeded(meta, false); false if not listed.</summary>
        public static bool ApprovePurchase(string productId)
        {
            ProductMetadata meta = IAPController.Instance.GetProductMetadata(productId);
            if(meta == null) return false;
            Owned.Add(productId);
            IAPController.Instance.RaisePurchaseSucceeded(meta, false);
            return true;
        }

        public static void Reset() { Catalogue.Clear(); Owned.Clear(); }
    }
}
