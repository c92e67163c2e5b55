// Stand-in for the Prime31 Google Play billing plug-in. It answers unpaid: purchaseProduct raises the
// failure event unless a test's own call has set PaysForTests. A paid purchase stays owned, and comes
// back from queryInventory, until it is consumed. No store is reached.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
    public class GooglePurchase
    {
        public string orderId;
        public string productId;
        public string originalJson;
        public string signature;
    }

    public class GoogleSkuInfo
    {
        public string productId;
        public string title;
    }

    public static class GoogleIABManager
    {
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;

        internal static void Clear()
        {
            queryInventorySucceededEvent = null;
            purchaseSucceededEvent = null;
            purchaseFailedEvent = null;
            consumePurchaseSucceededEvent = null;
        }

        internal static void InventoryFound(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }
        internal static void Purchased(GooglePurchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
        internal static void PurchaseFailed(string reason) { purchaseFailedEvent?.Invoke(reason); }
        internal static void Consumed(GooglePurchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
    }

    public static class GoogleIAB
    {
        static readonly List<GooglePurchase> s_owned = new List<GooglePurchase>();

        /// <summary>Set by a test alone: purchases are paid while it is true.</summary>
        internal static bool PaysForTests;

        /// <summary>The SKU infos are made from the requested ids.</summary>
        public static void queryInventory(string[] skus)
        {
            List<GooglePurchase> owned;
            lock (s_owned) owned = s_owned.Where(p => skus.Contains(p.productId)).ToList();
            // Each SKU's title is its own id here, whereas the real plug-in fills the SKU details
            // from the product listing in the Play store.
            GoogleIABManager.InventoryFound(owned, skus.Select(id => new GoogleSkuInfo { productId = id, title = id }).ToList());
        }

        public static void purchaseProduct(string sku)
        {
            if (!PaysForTests)
            {
                GoogleIABManager.PurchaseFailed("Payment declined: no billing service on this device");
                return;
            }
            string orderId = "GPA." + Guid.NewGuid().ToString("N");
            // The signature stays empty in this stub, whereas a purchase from Google Play carries
            // the store's signature over originalJson.
            var purchase = new GooglePurchase
            {
                orderId = orderId,
                productId = sku,
                originalJson = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + sku + "\"}",
                signature = string.Empty,
            };
            lock (s_owned) s_owned.Add(purchase);
            GoogleIABManager.Purchased(purchase);
        }

        public static void consumeProduct(string sku)
        {
            GooglePurchase purchase;
            lock (s_owned)
            {
                purchase = s_owned.FirstOrDefault(p => p.productId == sku);
                s_owned.Remove(purchase);
            }
            if (purchase != null) GoogleIABManager.Consumed(purchase);
        }
    }
}
