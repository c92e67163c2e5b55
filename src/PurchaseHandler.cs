using System.Collections.Generic;
using UnityEngine;
using Prime31;

/// <summary>
/// Google Play billing for the token packs (each id ends in its token count) and the premium upgrade;
/// the purchases themselves are checked and credited by the account server through Account.boughtTokens.
/// </summary>
public class PurchaseHandler : MonoBehaviour
{
    public const string PREMIUM_PRODUCT = "premium_upgrade";
    public static readonly string[] PRODUCTS = { "tokens_20", "tokens_50", "tokens_100", PREMIUM_PRODUCT };

    public Account m_account;
    public Controller m_controller;

    List<GoogleSkuInfo> m_skus = new List<GoogleSkuInfo>();
    Queue<string> m_consumeQueue = new Queue<string>();

    void Start()
    {
        GoogleIABManager.queryInventorySucceededEvent += inventoryReceived;
        GoogleIABManager.purchaseSucceededEvent += purchaseSucceeded;
        GoogleIABManager.purchaseFailedEvent += purchaseFailed;
    }

    void Update()
    {
        // Consumption is asked for from web callbacks on pool threads and carried out here.
        lock (m_consumeQueue)
        {
            while (m_consumeQueue.Count > 0)
            {
                GoogleIAB.consumeProduct(m_consumeQueue.Dequeue());
            }
        }
    }

    public void RequestBillingProducts()
    {
        GoogleIAB.queryInventory(PRODUCTS);
    }

    void inventoryReceived(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        m_skus = skus;
        // Token purchases still owned were not credited yet: send them to the server again.
        foreach (GooglePurchase p in purchases)
        {
            if (p.productId != PREMIUM_PRODUCT)
            {
                m_account.boughtTokens(p, false, false, null, null);
            }
        }
    }

    public GoogleSkuInfo getProduct(string productId)
    {
        return m_skus.Find(s => s.productId == productId);
    }

    public void purchase(string productId)
    {
        GoogleIAB.purchaseProduct(productId);
    }

    void purchaseSucceeded(GooglePurchase p)
    {
        m_account.boughtTokens(p, true, p.productId == PREMIUM_PRODUCT, null, null);
    }

    void purchaseFailed(string reason)
    {
        m_controller.createMsgBox("Purchase Failed", reason);
    }

    public void enqueueConsumption(string productId)
    {
        lock (m_consumeQueue)
        {
            m_consumeQueue.Enqueue(productId);
        }
    }
}
