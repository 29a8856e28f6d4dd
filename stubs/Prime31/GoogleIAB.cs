// Stand-in for the Prime31 Google Play billing plugin: GoogleIAB, GoogleIABManager, GooglePurchase (plugin not available here).
using System;
using UnityEngine;

/// <summary>A purchase as Google Play reports it.</summary>
public class GooglePurchase {
    public string packageName;
    public string orderId;
    public string productId;
    public string developerPayload;
    public long purchaseTime;
    public string purchaseToken;

    public override string ToString() {
        return string.Format("<GooglePurchase> {0} order {1}", productId, orderId);
    }
}

public static class GoogleIAB {
    public static void consumeProduct(string sku) {
        Debug.Log("[IAP stand-in] GoogleIAB.consumeProduct " + sku);
    }
}

/// <summary>Billing events: raised only for a purchase that a test made paid (see IAP).</summary>
public static class GoogleIABManager {
    public static event Action<GooglePurchase> purchaseSucceededEvent;

    internal static void RaisePurchaseSucceeded(GooglePurchase purchase) {
        if (purchaseSucceededEvent != null) {
            purchaseSucceededEvent(purchase);
        }
    }
}
