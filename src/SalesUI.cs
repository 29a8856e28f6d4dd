/*
 * Drives the sales shop. SetupAndShow opens the window once; its first callback lays out a reused
 * SalesItemUI per bundle, and its second fetches prices for the five sale packs and hands them, in
 * pack order, to the visible items. BuyPressed routes each bundle to MakePurchase or to the wallet
 * purchaser, and any successful payment runs AwardBundle, which refreshes every item's buttons.
 */
using System;
using System.Collections.Generic;
using Match3;
using UnityEngine;

/// <summary>
/// The sales shop window: one SalesItemUI per sale bundle of the SaleScreenManager (inactive bundles
/// hide themselves). Bundles priced in the store wait for the store's prices and are bought through
/// the billing service; the others are paid from the wallet. A paid bundle awards its boosts and
/// diamonds.
/// </summary>
public class SalesUI : UIWindow<SalesUI>
{
    /// <summary>
    /// Indexed by pack number minus one: RequestStorePrices asks for these IDs in this order, and
    /// BuyPressed picks an entry by a bundle's distance from Sale1.
    /// </summary>
    private static readonly IAPManager.PurchaseType[] SalePurchaseTypes =
    {
        IAPManager.PurchaseType.SalesPack1,
        IAPManager.PurchaseType.SalesPack2,
        IAPManager.PurchaseType.SalesPack3,
        IAPManager.PurchaseType.SalesPack4,
        IAPManager.PurchaseType.SalesPack5
    };

    public GameObject _CloseButton;
    public UIGrid _ItemGrid;
    public SalesItemUI _SalesItemPrefab;

    private readonly List<SalesItemUI> _items = new List<SalesItemUI>();
    /// <summary>
    /// Set while a store purchase awaits its callback, so further Buy presses are ignored; Setup
    /// clears it each time it runs.
    /// </summary>
    private bool _purchaseInProgress;

    public static void SetupAndShow(string source)
    {
        // Only one sales window at a time; a second request while it is open does nothing.
        if (UIWindow<SalesUI>.IsUIWindowOpen())
        {
            return;
        }
        Debug.Log("SalesUI: opened from " + source);
        // The first callback builds the items and the second requests prices; the close callback
        // does nothing.
        UIWindow<SalesUI>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, delegate(object salesUI)
        {
            ((SalesUI)salesUI).Setup();
        }, delegate(object salesUI)
        {
            ((SalesUI)salesUI).RequestStorePrices();
        }, delegate()
        {
        });
    }

    private void Setup()
    {
        _purchaseInProgress = false;
        // Assigned with = rather than +=, so reopening the window replaces the handler instead of
        // adding another close call.
        UIEventListener.Get(_CloseButton).onClick = delegate(GameObject go)
        {
            CloseButtonPressed();
        };

        List<SaleItemData> bundles = SelfInstantiatingSingleton<SaleScreenManager>.Instance.SaleItemDataList;
        // The item pool only grows: earlier items are reused, and any beyond the bundle count are
        // hidden below.
        while (_items.Count < bundles.Count)
        {
            GameObject entry = NGUITools.AddChild(_ItemGrid.gameObject, _SalesItemPrefab.gameObject);
            entry.name = "SalesItem" + _items.Count;
            _items.Add(entry.GetComponent<SalesItemUI>());
        }
        for (int i = 0; i < _items.Count; i++)
        {
            bool used = i < bundles.Count;
            _items[i].gameObject.SetActive(used);
            if (used)
            {
                _items[i].Setup(bundles[i], BuyPressed);
            }
        }
        _ItemGrid.Reposition();
        UpdateButtonColours();
    }

    private void RequestStorePrices()
    {
        // One ID per pack, in the same order as SalePurchaseTypes, so index i stands for
        // SalesPack(i+1).
        string[] productIDs = new string[SalePurchaseTypes.Length];
        for (int i = 0; i < productIDs.Length; i++)
        {
            productIDs[i] = SingletonBehaviour<IAPManager>.Instance.MapPurchaseTypeToID(SalePurchaseTypes[i]);
        }
        SingletonBehaviour<IAPManager>.Instance.GetProductInfo(productIDs, delegate(List<IAPProduct> products)
        {
            if (!UIWindow<SalesUI>.IsUIWindowOpen() || products == null)
            {
                return;
            }
            // The bundles read the products by pack number, so they are put in pack order; without
            // all five the store-priced bundles keep waiting.
            IAPProduct[] ordered = new IAPProduct[productIDs.Length];
            foreach (IAPProduct product in products)
            {
                // Store IDs are matched without regard to case; a product with no matching ID is
                // dropped.
                int index = Array.FindIndex(productIDs, id => string.Equals(id, product.productId, StringComparison.OrdinalIgnoreCase));
                if (index >= 0)
                {
                    ordered[index] = product;
                }
            }
            if (Array.IndexOf(ordered, null) >= 0)
            {
                return;
            }
            foreach (SalesItemUI item in _items)
            {
                if (item.gameObject.activeSelf)
                {
                    item.UpdatePriceInfo(ordered);
                }
            }
        });
    }

    private void BuyPressed(SaleItemData bundle, Transform button)
    {
        // This also blocks wallet purchases while a store purchase is pending.
        if (_purchaseInProgress)
        {
            return;
        }

        if (bundle.UsesRealCurrency)
        {
            _purchaseInProgress = true;
            // Sale1 gives index 0, which is SalesPack1; each later id maps by its distance from
            // Sale1.
            IAPManager.PurchaseType purchaseType = SalePurchaseTypes[(int)bundle.RealCurrencyID - (int)SaleItemData.RealCurrency.Sale1];
            SingletonBehaviour<IAPManager>.Instance.MakePurchase(purchaseType, delegate(IAPManager.PurchaseType type, string productID, IAPManager.PurchaseResult result, string paymentID)
            {
                // Cleared before the result is handled, so a cancel, a failure or a delay all let
                // the player try again.
                _purchaseInProgress = false;
                switch (result)
                {
                    case IAPManager.PurchaseResult.SUCCESS:
                        AwardBundle(bundle);
                        break;
                    case IAPManager.PurchaseResult.DELAYED_RESULT:
                        // A delayed payment awards nothing now; the payment ID and bundle are
                        // handed to DelayedPurchaseManager.
                        DelayedPurchaseManager.StoreDelayedSalesPurchase(paymentID, bundle);
                        break;
                    case IAPManager.PurchaseResult.CANCELLED:
                        break;
                    default:
                        IAPFailedPopup.Show();
                        break;
                }
            });
            return;
        }

        // Wallet purchases go out under "sale_" plus the bundle's name key; paid runs only if the
        // purchaser calls it back.
        string purchaseName = "sale_" + bundle.NameKey;
        Action paid = delegate()
        {
            AwardBundle(bundle);
        };
        if (bundle.CurrencyType == InGameCurrencyItemData.Type.Hard)
        {
            SelfInstantiatingSingleton<InGameCurrencyItemPurchaser>.Instance.TryPurchaseItemWithHardCurrency(bundle.Price, purchaseName, paid);
        }
        else
        {
            SelfInstantiatingSingleton<InGameCurrencyItemPurchaser>.Instance.TryPurchaseItemWithSoftCurrency(bundle.Price, purchaseName, paid);
        }
    }

    // The same award as a settled delayed sale purchase.
    private void AwardBundle(SaleItemData bundle)
    {
        DelayedPurchaseManager.AwardPostponedSalesPurchase(bundle);
        // Every item is refreshed, not just the one that was bought.
        UpdateButtonColours();
    }

    private void UpdateButtonColours()
    {
        foreach (SalesItemUI item in _items)
        {
            item.UpdateButtonColours();
        }
    }

    public override void OnGainFocus()
    {
        base.OnGainFocus();
        // The wallet may have changed in a shop opened over this window.
        UpdateButtonColours();
    }

    private void CloseButtonPressed()
    {
        UIWindow<SalesUI>.CloseUIWindow();
    }

    public override void AndroidBackButtonPressed()
    {
        CloseButtonPressed();
    }
}
