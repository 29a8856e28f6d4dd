/*
 * Opens once on the game window stack. Setup then fills the labels from the boost settings that
 * IAPManager returns for the boost type and assigns the button handlers. BuyPressed picks the
 * pack's quantity and price and asks the currency purchaser to charge diamonds or jellybeans. The
 * purchaser runs the paid callback, which closes the window and then reports the quantity.
 * OnWindowOpen and OnWindowClose save, zero and restore Time.timeScale around the window's
 * lifetime.
 */
using System;
using Match3;
using UnityEngine;

/// <summary>
/// Sells one boost in three pack sizes (small, medium, large) at the prices and quantities of its
/// boost pack settings, paid with diamonds or jellybeans. A paid pack closes the window and hands
/// the quantity to the purchase action; the game is paused while the window is up.
/// </summary>
[ScenePrefab]
public class MultipleBoostPurchaseUI : UIWindow<MultipleBoostPurchaseUI>
{
    private enum PackSize
    {
        Small,
        Medium,
        Large
    }

    public GameObject buyButtonSmall;
    public GameObject buyButtonMedium;
    public GameObject buyButtonLarge;
    public GameObject _CloseButton;

    public UILabel _NameLabel;
    public UILabel _DescriptionLabel;
    public UILabel _SmallQuantityLabel;
    public UILabel _MediumQuantityLabel;
    public UILabel _LargeQuantityLabel;
    public UILabel _SmallPriceLabel;
    public UILabel _MediumPriceLabel;
    public UILabel _LargePriceLabel;
    public UILabel _MediumDiscountLabel;
    public UILabel _LargeDiscountLabel;

    private BoostType _boostType;
    private IAPBoostSettings _settings;
    private Action<int> _purchaseComplete;
    /// <summary>
    /// Holds 1 until the first OnWindowOpen overwrites it, so a close without an earlier open
    /// restores normal speed.
    /// </summary>
    private float _previousTimescale = 1f;

    /// <summary>
    /// A call made while the window is already open is dropped, and its purchaseComplete never
    /// runs. Setup runs in the first callback, while the open and close callbacks do nothing, so
    /// closing without buying reports nothing.
    /// </summary>
    public static void SetupAndOpen(BoostType boostType, Action<int> purchaseComplete)
    {
        if (UIWindow<MultipleBoostPurchaseUI>.IsUIWindowOpen())
        {
            return;
        }
        UIWindow<MultipleBoostPurchaseUI>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, delegate(object window)
        {
            ((MultipleBoostPurchaseUI)window).Setup(boostType, purchaseComplete);
        }, delegate(object window)
        {
        }, delegate()
        {
        });
    }

    private void Setup(BoostType boostType, Action<int> purchaseComplete)
    {
        _boostType = boostType;
        _purchaseComplete = purchaseComplete;
        _settings = SingletonBehaviour<IAPManager>.Instance.GetBoostSettings(boostType);

        // Any currency other than DIAMONDS shows the bean token, matching BuyPressed, which
        // charges soft currency in every non-diamond case.
        string symbol = _settings.CurrencyToUse == IAPBoostSettings.CurrencyType.DIAMONDS ? "[gem]" : "[bean]";
        _NameLabel.locaKey = _settings.NameKey;
        _DescriptionLabel.locaKey = _settings.DescriptionKey;
        _SmallQuantityLabel.FormatFromLocaKey(_settings.SmallPackQuantity);
        _MediumQuantityLabel.FormatFromLocaKey(_settings.MediumPackQuantity);
        _LargeQuantityLabel.FormatFromLocaKey(_settings.LargePackQuantity);
        _SmallPriceLabel.FormatFromLocaKey(symbol, _settings.SmallPackPrice);
        _MediumPriceLabel.FormatFromLocaKey(symbol, _settings.MediumPackPrice);
        _LargePriceLabel.FormatFromLocaKey(symbol, _settings.LargePackPrice);
        _MediumDiscountLabel.FormatFromLocaKey(_settings.MediumDiscountPercent);
        _LargeDiscountLabel.FormatFromLocaKey(_settings.LargeDiscountPercent);

        // Assigned rather than added, so reopening does not stack handlers.
        UIEventListener.Get(buyButtonSmall).onClick = delegate(GameObject go) { BuyPressed(PackSize.Small); };
        UIEventListener.Get(buyButtonMedium).onClick = delegate(GameObject go) { BuyPressed(PackSize.Medium); };
        UIEventListener.Get(buyButtonLarge).onClick = delegate(GameObject go) { BuyPressed(PackSize.Large); };
        UIEventListener.Get(_CloseButton).onClick = delegate(GameObject go) { CloseButtonPressed(); };
    }

    private void BuyPressed(PackSize size)
    {
        // Any size that is neither Small nor Medium takes the Large values, in both this line and
        // the price line.
        int quantity = size == PackSize.Small ? _settings.SmallPackQuantity : (size == PackSize.Medium ? _settings.MediumPackQuantity : _settings.LargePackQuantity);
        int price = size == PackSize.Small ? _settings.SmallPackPrice : (size == PackSize.Medium ? _settings.MediumPackPrice : _settings.LargePackPrice);
        // For a boost type whose enum name is Shield and a quantity of 3, the name is
        // boost_shield_3.
        string purchaseName = "boost_" + _boostType.ToString().ToLowerInvariant() + "_" + quantity;
        // Copied at press time, so the paid callback keeps this handler even if a later Setup
        // replaces _purchaseComplete before payment completes.
        Action<int> purchaseComplete = _purchaseComplete;

        // The purchaser checks the wallet and offers the shop when it is short; success runs only
        // once the price is paid.
        Action paid = delegate()
        {
            // The window closes before the handler runs, so OnWindowClose has already restored the
            // time scale when the quantity is reported.
            UIWindow<MultipleBoostPurchaseUI>.CloseUIWindow();
            if (purchaseComplete != null)
            {
                purchaseComplete(quantity);
            }
        };
        if (_settings.CurrencyToUse == IAPBoostSettings.CurrencyType.DIAMONDS)
        {
            SelfInstantiatingSingleton<InGameCurrencyItemPurchaser>.Instance.TryPurchaseItemWithHardCurrency(price, purchaseName, paid);
        }
        else
        {
            SelfInstantiatingSingleton<InGameCurrencyItemPurchaser>.Instance.TryPurchaseItemWithSoftCurrency(price, purchaseName, paid);
        }
    }

    private void CloseButtonPressed()
    {
        UIWindow<MultipleBoostPurchaseUI>.CloseUIWindow();
    }

    public override void AndroidBackButtonPressed()
    {
        CloseButtonPressed();
    }

    public override void OnWindowOpen()
    {
        // The current scale is saved rather than assumed to be 1, so a game that was already
        // slowed or paused returns to that same value on close.
        _previousTimescale = Time.timeScale;
        Time.timeScale = 0f;
        base.OnWindowOpen();
    }

    // However the window closes, the game's time scale comes back.
    public override void OnWindowClose()
    {
        Time.timeScale = _previousTimescale;
        base.OnWindowClose();
    }
}
