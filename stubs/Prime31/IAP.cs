// Stand-in for the Prime31 in-app purchase plugin's IAP and IAPProduct (plugin not available here): no purchase is ever paid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// One product of the store, as the store describes it.
/// </summary>
public class IAPProduct {
    public string productId;
    public string title;
    public string price;
    public string formattedPrice;
    public string description;
    public string currencyCode;

    public IAPProduct(string productId, string title, string price, string formattedPrice, string description, string currencyCode) {
        this.productId = productId;
        this.title = title;
        this.price = price;
        this.formattedPrice = formattedPrice;
        this.description = description;
        this.currencyCode = currencyCode;
    }

    public override string ToString() {
        return string.Format("<IAPProduct> {0}: {1} {2}", productId, formattedPrice, currencyCode);
    }
}

/// <summary>
/// The device's billing: product data comes from Assets/StreamingAssets/Stubs/iap_products.json
/// ({"products": [{productId, title, price, formattedPrice, description, currencyCode}]}); every
/// purchase answers unpaid (FailReason.BILLING_UNAVAILABLE). Only a test's own call to
/// TestMakeNextPurchasePaid makes the next purchase of that product answer paid.
/// Answers come on a later frame, as the store's do.
/// </summary>
public static class IAP {
    public enum FailReason {
        NONE,
        ERROR,
        ALREADY_OWNED,
        BILLING_UNAVAILABLE
    }

    static Dictionary<string, GooglePurchase> _paidNext = new Dictionary<string, GooglePurchase>();

    public static string ProductsFilePath {
        get { return Path.Combine(Application.streamingAssetsPath, "Stubs", "iap_products.json"); }
    }

    public static void init(string publicKey) {
        Debug.Log("[IAP stand-in] IAP.init: billing has no payment method on this device");
    }

    public static void requestProductData(string[] productIdentifiers, Action<List<IAPProduct>> completionHandler) {
        List<IAPProduct> known = LoadProducts();
        List<IAPProduct> products = known.Where(p => productIdentifiers != null && productIdentifiers.Contains(p.productId)).ToList();
        Debug.Log("[IAP stand-in] requestProductData: " + products.Count + " of " + (productIdentifiers == null ? 0 : productIdentifiers.Length) + " products known");
        if (completionHandler != null) {
            SdkCallbacks.Post(() => completionHandler(products));
        }
    }

    public static void purchaseConsumableProduct(string productId, Action<bool, FailReason, string> completionHandler) {
        GooglePurchase purchase;
        if (productId != null && _paidNext.TryGetValue(productId, out purchase)) {
            _paidNext.Remove(productId);
            Debug.Log("[IAP stand-in] purchase of " + productId + " paid (set by a test), order " + purchase.orderId);
            SdkCallbacks.Post(() => {
                GoogleIABManager.RaisePurchaseSucceeded(purchase);
                if (completionHandler != null) {
                    completionHandler(true, FailReason.NONE, null);
                }
            });
            return;
        }
        const string message = "Billing unavailable: the purchase was not paid";
        Debug.Log("[IAP stand-in] purchase of " + productId + " failed: " + message);
        if (completionHandler != null) {
            SdkCallbacks.Post(() => completionHandler(false, FailReason.BILLING_UNAVAILABLE, message));
        }
    }

    /// <summary>
    /// For tests only: the next purchase of productId answers paid, and GoogleIABManager reports
    /// the returned purchase (its orderId and purchaseToken are what the receipt carries).
    /// </summary>
    public static GooglePurchase TestMakeNextPurchasePaid(string productId) {
        string order = "TEST." + Guid.NewGuid().ToString("N");
        GooglePurchase purchase = new GooglePurchase {
            orderId = order,
            productId = productId,
            packageName = "local.test.app",
            purchaseToken = "token." + order,
            developerPayload = "",
            purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
        };
        _paidNext[productId] = purchase;
        return purchase;
    }

    static List<IAPProduct> LoadProducts() {
        string path = ProductsFilePath;
        List<IAPProduct> products = new List<IAPProduct>();
        if (!File.Exists(path)) {
            Debug.LogWarning("[IAP stand-in] product file not found: " + path);
            return products;
        }
        Dictionary<string, object> root = MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
        List<object> list = root != null && root.ContainsKey("products") ? root["products"] as List<object> : null;
        if (list == null) {
            Debug.LogWarning("[IAP stand-in] product file has no \"products\" list: " + path);
            return products;
        }
        foreach (Dictionary<string, object> p in list.OfType<Dictionary<string, object>>()) {
            products.Add(new IAPProduct(Str(p, "productId"), Str(p, "title"), Str(p, "price"), Str(p, "formattedPrice"), Str(p, "description"), Str(p, "currencyCode")));
        }
        return products;
    }

    static string Str(Dictionary<string, object> p, string key) {
        object value;
        return p.TryGetValue(key, out value) && value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : "";
    }
}
