/*
 * Runs a modal shop that sells five sizes of hard-currency pack through in-app purchases. ShowFor
 * opens the window, and its open callback calls SetupWith, which stores the success and cancel
 * callbacks, logs a view event and sets the heading. OnWindowOpen builds a
 * HardCurrencyPurchaseRates for the pack amounts and badges, pauses time, wires the buttons with
 * every buy button disabled, and requests product info from IAPManager. HardCurrencyInfoReceived
 * matches each returned product to a size, and RetrievedCurrencyInfo then enables that size's
 * button and shows its store price. A buy press starts a purchase whose result PurchaseComplete
 * handles: it reports failure, stores a delayed purchase, or credits the bank, closes the window
 * and calls the success callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ScenePrefabAttribute]
[Dependency(typeof(IAPManager))]
public class BuyHardCurrencyUI : UIWindow<BuyHardCurrencyUI>
{

    public GameObject _CloseButton;
    /// <summary>
    /// One button per pack size. OnWindowOpen disables all five, and RetrievedCurrencyInfo enables
    /// each one once its store product has arrived.
    /// </summary>
    public GameObject _BuySButton;
    public GameObject _BuyMButton;
    public GameObject _BuyLButton;
    public GameObject _BuyXLButton;
    public GameObject _BuyXXLButton;

    /// <summary>
    /// Badge roots that OnWindowOpen shows or hides from the matching BestValue flag of the
    /// purchase rates.
    /// </summary>
    public GameObject _BestValueSRoot;
    public GameObject _BestValueMRoot;
    public GameObject _BestValueLRoot;
    public GameObject _BestValueXLRoot;
    public GameObject _BestValueXXLRoot;

    /// <summary>
    /// Badge roots that OnWindowOpen shows or hides from the matching MostPopular flag of the
    /// purchase rates.
    /// </summary>
    public GameObject _MostPopularSRoot;
    public GameObject _MostPopularMRoot;
    public GameObject _MostPopularLRoot;
    public GameObject _MostPopularXLRoot;
    public GameObject _MostPopularXXLRoot;

    /// <summary>
    /// Labels showing the truncated hard-currency amount of each pack, formatted through the
    /// label's localisation key.
    /// </summary>
    public UILabel _BuySSoftLabel;
    public UILabel _BuyMSoftLabel;
    public UILabel _BuyLSoftLabel;
    public UILabel _BuyXLSoftLabel;
    public UILabel _BuyXXLSoftLabel;

    /// <summary>
    /// Labels filled with the store's formatted price once that pack's product info arrives.
    /// </summary>
    public UILabel _BuySSoftPriceLabel;
    public UILabel _BuyMSoftPriceLabel;
    public UILabel _BuyLSoftPriceLabel;
    public UILabel _BuyXLSoftPriceLabel;
    public UILabel _BuyXXLSoftPriceLabel;

    /// <summary>
    /// Spinners that run while product info is loading. SetupWith starts all five, and
    /// RetrievedCurrencyInfo stops each one as its product arrives.
    /// </summary>
    public SpinnerUI _SpinnerS;
    public SpinnerUI _SpinnerM;
    public SpinnerUI _SpinnerL;
    public SpinnerUI _SpinnerXL;
    public SpinnerUI _SpinnerXXL;

    /// <summary>
    /// Per-pack positions. The position of the pressed pack's object is passed to
    /// Bank.HardCurrency.Add when that purchase succeeds.
    /// </summary>
    public GameObject _CurrencyDooberStartS;
    public GameObject _CurrencyDooberStartM;
    public GameObject _CurrencyDooberStartL;
    public GameObject _CurrencyDooberStartXL;
    public GameObject _CurrencyDooberStartXXL;

    public GameObject _OfferwallButton;
    public GameObject _OfferwallSection;

    public UILabel _HeadingLabel;

    [SerializeField]
    private ScreenClippedDraggablePanel _screenClippedDraggablePanel;

    /// <summary>
    /// The five packs. Each one maps to a rate field, an IAPManager.PurchaseType and one set of
    /// widgets.
    /// </summary>
    private enum BuySize
    {
        Small,
        Medium,
        Large,
        ExtraLarge,
        ExtraExtraLarge
    }

    /// <summary>
    /// Only selects the heading text in SetupWith.
    /// </summary>
    public enum Mode
    {
        BuyCurrency,
        NotEnoughJellyBeans
    }

    /// <summary>
    /// BuyButtonPressed ignores every press while this is true. StopTransaction clears it.
    /// </summary>
    private bool _TransactionIsInProgress;

    /// <summary>
    /// Captured in OnWindowOpen before time is paused, and written back on close, cancel and
    /// successful purchase.
    /// </summary>
    private float _previousTimescale = 1.0f;
    private Action _SuccessCallback;
    /// <summary>
    /// Object of the most recently pressed pack. PurchaseComplete reads its position.
    /// </summary>
    private GameObject _PurchasedDooberStart;

    /// <summary>
    /// Created in OnWindowOpen and disposed in OnDestroy. GetNumHardCurrencies needs it to be set.
    /// </summary>
    private HardCurrencyPurchaseRates _purchaseRates;
    private Action _CancelCallback;
	    
	/// <summary>
	/// Reads the float rate for the size and truncates it toward zero, so a rate of 99.9 yields 99.
	/// Requires _purchaseRates, which OnWindowOpen creates.
	/// </summary>
	private int GetNumHardCurrencies( BuySize buySize )
	{
		float baseRate = 0f;
		
		switch(buySize)
		{	    
			case BuySize.Small:
				baseRate = _purchaseRates.Small;
				break;
			
			case BuySize.Medium:
				baseRate = _purchaseRates.Medium;
				break;
			
			case BuySize.Large:
				baseRate = _purchaseRates.Large;
				break;
			
			case BuySize.ExtraLarge:
				baseRate = _purchaseRates.ExtraLarge;
				break;
			
			case BuySize.ExtraExtraLarge:
				baseRate = _purchaseRates.ExtraExtraLarge;
				break;
		}
		
		return (int)baseRate;
	}
	
	/// <summary>
	/// Blur is requested only when the device is in landscape orientation.
	/// </summary>
	public override bool ShouldUseBlur
	{
		get
		{
			return (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE);
		}
	}  

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (_purchaseRates != null)
        {
            _purchaseRates.Dispose();
        }
    }

    /// <summary>
    /// Opens the window on the game window stack, and the open callback runs SetupWith on the
    /// singleton instance. cancel may be null because CloseButtonPressed checks it, but success is
    /// invoked unchecked in PurchaseComplete.
    /// </summary>
    public static void ShowFor(Mode mode, Action success, Action cancel = null)
    {
        UIWindow<BuyHardCurrencyUI>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, notEnoughHardCurrencyUI =>
            {
                SingletonBehaviour<BuyHardCurrencyUI>.Instance.SetupWith(mode, success, cancel);
            },
                a => 
            {
            },
            () =>
            {
            });
    }

	/// <summary>
	/// Logs a payment-funnel "view" event with the player's current currency. It then resets the
	/// transaction state and restarts all spinners to show that prices are loading.
	/// </summary>
	void SetupWith(Mode mode, Action success, Action cancel)
	{ 
		Dictionary<string, object> 	eventParams = new Dictionary<string, object>();
		eventParams.Add("type", "diamonds");
		eventParams.Add("action", "view");
		eventParams.Add("currency", SingletonBehaviour<PlayerData>.Instance.PlayerCurrency);
		SingletonBehaviour<AnalyticManager>.Instance.PublishEvent( AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.PAYMENT_FUNNEL), eventParams );

        // Clears the in-progress flag so presses are accepted again. The spinner stop inside it is
        // undone by the StartSpinning calls below.
        StopTransaction();

        _SuccessCallback = success;
        _CancelCallback = cancel;

        // A mode outside these two cases leaves the heading text unchanged.
        switch (mode)
        {
            case Mode.BuyCurrency:
                _HeadingLabel.text = SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey("BUY_GEMS_BODY");
                break;
            case Mode.NotEnoughJellyBeans:
                _HeadingLabel.text = SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey("BUY_GEMS_NOT_ENOUGH_GEMS_BODY");
                break;
        }
 
        _SpinnerS.StartSpinning();
        _SpinnerM.StartSpinning();
        _SpinnerL.StartSpinning();
        _SpinnerXL.StartSpinning();
        _SpinnerXXL.StartSpinning();
    }

    /// <summary>
    /// Each button object must carry a UIButton component, or GetComponent returns null and the
    /// assignment throws.
    /// </summary>
    private void DisableBuyButtons()
    {
        _BuySButton.GetComponent<UIButton>().isEnabled = false;
        _BuyMButton.GetComponent<UIButton>().isEnabled = false;
        _BuyLButton.GetComponent<UIButton>().isEnabled = false;
        _BuyXLButton.GetComponent<UIButton>().isEnabled = false;
        _BuyXXLButton.GetComponent<UIButton>().isEnabled = false;
    }

    /// <summary>
    /// Writes the truncated amount for buySize into the label's localised format.
    /// </summary>
    void UpdatePriceForPermaboost(UILabel label, BuySize buySize)
    {
		int numCurrencies = GetNumHardCurrencies(buySize);
		
		label.FormatFromLocaKey(numCurrencies);
    }

    public override void OnWindowOpen()
    {
        base.OnWindowOpen();

        // Keeps every buy button disabled until its product info arrives, so no purchase can start
        // before a price is shown.
        DisableBuyButtons();

        // The rates object is created anew on each open, so amounts and badges reflect its values
        // at that moment.
        _purchaseRates = new HardCurrencyPurchaseRates();

        // Saved before time is paused below so that the closing paths can restore it.
        _previousTimescale = Time.timeScale;

        // Assigning onClick with = replaces any earlier handler, so reopening the window does not
        // stack duplicate handlers.
        UIEventListener.Get(_CloseButton).onClick = (GameObject go) =>
        {
            CloseButtonPressed();
        };

        UIEventListener.Get(_BuySButton).onClick = (GameObject go) =>
        {
            BuyButtonPressed(BuySize.Small);
        };

        UIEventListener.Get(_BuyMButton).onClick = (GameObject go) =>
        {
            BuyButtonPressed(BuySize.Medium);
        };

        UIEventListener.Get(_BuyLButton).onClick = (GameObject go) =>
        {
            BuyButtonPressed(BuySize.Large);
        };

        UIEventListener.Get(_BuyXLButton).onClick = (GameObject go) =>
        {
            BuyButtonPressed(BuySize.ExtraLarge);
        };

        UIEventListener.Get(_BuyXXLButton).onClick = (GameObject go) =>
        {
            BuyButtonPressed(BuySize.ExtraExtraLarge);
        };

        UIEventListener.Get(_OfferwallButton).onClick = (GameObject go) =>
        {
            OfferwallButtonPressed();
        };

        // The offer wall is shown only when the rates allow it and the plugin instance exists and
        // has started. OfferwallButtonPressed depends on that instance being present.
        _OfferwallSection.SetActive(_purchaseRates.ShowOfferWall && SponsorPayPluginMonoBehaviour.PluginInstance != null && SponsorPayPluginMonoBehaviour.PluginInstance.StartHasBeenCalled);

		_BuySSoftLabel.FormatFromLocaKey(GetNumHardCurrencies(BuySize.Small));
		_BuyMSoftLabel.FormatFromLocaKey(GetNumHardCurrencies(BuySize.Medium));
		_BuyLSoftLabel.FormatFromLocaKey(GetNumHardCurrencies(BuySize.Large));
		_BuyXLSoftLabel.FormatFromLocaKey(GetNumHardCurrencies(BuySize.ExtraLarge));
		_BuyXXLSoftLabel.FormatFromLocaKey(GetNumHardCurrencies(BuySize.ExtraExtraLarge));

        // Each size has a best-value badge and a most-popular badge, and each badge is set
        // independently from its own flag.
        _BestValueSRoot.SetActive(_purchaseRates.Small_BestValue);
        _MostPopularSRoot.SetActive(_purchaseRates.Small_MostPopular);

        _BestValueMRoot.SetActive(_purchaseRates.Medium_BestValue);
        _MostPopularMRoot.SetActive(_purchaseRates.Medium_MostPopular);

        _BestValueLRoot.SetActive(_purchaseRates.Large_BestValue);
        _MostPopularLRoot.SetActive(_purchaseRates.Large_MostPopular);

        _BestValueXLRoot.SetActive(_purchaseRates.ExtraLarge_BestValue);
        _MostPopularXLRoot.SetActive(_purchaseRates.ExtraLarge_MostPopular);

        _BestValueXXLRoot.SetActive(_purchaseRates.ExtraExtraLarge_BestValue);
        _MostPopularXXLRoot.SetActive(_purchaseRates.ExtraExtraLarge_MostPopular);

        // Pauses game time while the shop is open. OnWindowClose, CloseButtonPressed and a
        // successful purchase restore it.
        Time.timeScale = 0;

        // The reply arrives through HardCurrencyInfoReceived, which fills in prices and enables
        // the buttons.
        SingletonBehaviour<IAPManager>.Instance.GetHardCurrencyProductInfo(HardCurrencyInfoReceived);

        // When a transition is used, panel clipping and disabling the other cameras wait until the
        // transition-in animation finishes.
        if ( _useTransition )
        {
            SetupTransition( _TransitionInAnim, OpenWindowActions );
        }
        else
        {
            OpenWindowActions();
        }
    }

    private void OfferwallButtonPressed()
    {
        SponsorPayPluginMonoBehaviour.PluginInstance.LaunchOfferWall(null);
    }

    /// <summary>
    /// Clips the scroll panel and then turns off the other cameras while this window is open.
    /// </summary>
    private void OpenWindowActions()
    {
        ClipDraggablePanel();
        UIWindow<BuyHardCurrencyUI>.EnableOtherCameras(false);
    }

    /// <summary>
    /// Restores time before the base close runs, then re-enables the cameras that OpenWindowActions
    /// turned off.
    /// </summary>
    public override void OnWindowClose()
    {
        Time.timeScale = _previousTimescale;
        
        base.OnWindowClose();

        UIWindow<BuyHardCurrencyUI>.EnableOtherCameras(true);
    }

    private void ClipDraggablePanel()
    {
        // Clipping applies only when a panel is assigned and the device is in landscape
        // orientation.
        if (_screenClippedDraggablePanel == null || SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation != DeviceManager.OrientationType.LANDSCAPE)
        {
            return;
        }
        // Fits the panel to the focused camera, leaving room for the top bar's height.
        _screenClippedDraggablePanel.AdjustDragpanelForCamera(SingletonBehaviour<WindowStackController>.Instance._FocusedCamera, TopBarWindow.GetBarHeight());
    }

    private void HardCurrencyInfoReceived(List<IAPProduct> products)
    {
        Debug.Log("HardCurrencyInfoReceived");

        // The product reply can arrive after the window has closed, in which case it is ignored.
        if (UIWindow<BuyHardCurrencyUI>.IsUIWindowOpen() == false)
        {
            return;
        }

        // A null or empty product list is treated as having no connection. The buttons stay
        // disabled, and the dialog's OK closes the shop.
        if (products == null || products.Count == 0)
        {
            // No connection!
            NetworkErrorDialog.ShowWithMessageKey(
                                "ERROR_NO_CONNECTION_PURCHASE",
                                "OK",
                                () => { UIWindow<BuyHardCurrencyUI>.CloseUIWindow(); });
            return;
        }


        // Each product is compared against all five mapped IDs. Products that match none are
        // skipped, and a size without a matching product keeps its spinner running and its button
        // disabled.
        foreach (IAPProduct product in products)
        {
            if (product.productId == SingletonBehaviour<IAPManager>.Instance.MapPurchaseTypeToID(IAPManager.PurchaseType.HardCurrencyS))
            {
                RetrievedCurrencyInfo(BuySize.Small, product);
            }

            if (product.productId == SingletonBehaviour<IAPManager>.Instance.MapPurchaseTypeToID(IAPManager.PurchaseType.HardCurrencyM))
            {
                RetrievedCurrencyInfo(BuySize.Medium, product);
            }

            if (product.productId == SingletonBehaviour<IAPManager>.Instance.MapPurchaseTypeToID(IAPManager.PurchaseType.HardCurrencyL))
            {
                RetrievedCurrencyInfo(BuySize.Large, product);
            }

            if (product.productId == SingletonBehaviour<IAPManager>.Instance.MapPurchaseTypeToID(IAPManager.PurchaseType.HardCurrencyXL))
            {
                RetrievedCurrencyInfo(BuySize.ExtraLarge, product);
            }

            if (product.productId == SingletonBehaviour<IAPManager>.Instance.MapPurchaseTypeToID(IAPManager.PurchaseType.HardCurrencyXXL))
            {
                RetrievedCurrencyInfo(BuySize.ExtraExtraLarge, product);
            }
        }
    }

    /// <summary>
    /// Logs a "close" event, restores time, closes the window and only then invokes the cancel
    /// callback if one was supplied.
    /// </summary>
    void CloseButtonPressed()
    {
		Dictionary<string, object> 	eventParams = new Dictionary<string, object>();
		eventParams.Add("type", "diamonds");
		eventParams.Add("action", "close");
		eventParams.Add("currency", SingletonBehaviour<PlayerData>.Instance.PlayerCurrency);
		SingletonBehaviour<AnalyticManager>.Instance.PublishEvent( AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.PAYMENT_FUNNEL), eventParams );

        Time.timeScale = _previousTimescale;

        UIWindow<BuyHardCurrencyUI>.CloseUIWindow();

        if (_CancelCallback != null)
        {
            _CancelCallback();
        }
    }

    /// <summary>
    /// The Android back button behaves exactly like the close button.
    /// </summary>
    public override void AndroidBackButtonPressed()
    {
        CloseButtonPressed();
    }

    void RetrievedCurrencyInfo(BuySize size, IAPProduct product)
    {
        // Checks again, through the singleton, that the window is still open before touching its
        // widgets.
        if (SingletonBehaviour<BuyHardCurrencyUI>.Instance == null || SingletonBehaviour<BuyHardCurrencyUI>.Instance.IsOpen() == false)
        {
            return;
        }

        switch (size)
        {
            case BuySize.Small:
                _SpinnerS.StopSpinning();
                _BuySButton.GetComponent<UIButton>().isEnabled = true;
                _BuySSoftPriceLabel.FormatFromLocaKey(product.formattedPrice);
                break;

            case BuySize.Medium:
                _SpinnerM.StopSpinning();
                _BuyMButton.GetComponent<UIButton>().isEnabled = true;
                _BuyMSoftPriceLabel.FormatFromLocaKey(product.formattedPrice);
                break;

            case BuySize.Large:
                _SpinnerL.StopSpinning();
                _BuyLButton.GetComponent<UIButton>().isEnabled = true;
                _BuyLSoftPriceLabel.FormatFromLocaKey(product.formattedPrice);
                break;

            case BuySize.ExtraLarge:
                _SpinnerXL.StopSpinning();
                _BuyXLButton.GetComponent<UIButton>().isEnabled = true;
                _BuyXLSoftPriceLabel.FormatFromLocaKey(product.formattedPrice);
                break;

            case BuySize.ExtraExtraLarge:
                _SpinnerXXL.StopSpinning();
                _BuyXXLButton.GetComponent<UIButton>().isEnabled = true;
                _BuyXXLSoftPriceLabel.FormatFromLocaKey(product.formattedPrice);
                break;
        }
    }

    void BuyButtonPressed(BuySize size)
    {
        // Presses are dropped while a transaction is flagged as in progress.
        if (_TransactionIsInProgress)
        {
            return;
        }

        // Shows the waiting popup unless it is already open. PurchaseComplete closes it.
        if (UIWindow<PurchasingWaitPopup>.IsUIWindowOpen() == false)
        {
            PurchasingWaitPopup.Show();
        }

        switch (size)
        {
            case BuySize.Small:
                // The amount is computed at press time and captured by the callback, so the credit
                // uses the rates in force when the button was pressed.
                int numCurrencies = GetNumHardCurrencies( BuySize.Small );
                _PurchasedDooberStart = _CurrencyDooberStartS;
                SingletonBehaviour<IAPManager>.Instance.MakePurchase(IAPManager.PurchaseType.HardCurrencyS, 
                    (purchaseType, productID, purchaseResult, paymentID) => { PurchaseComplete( numCurrencies, purchaseResult, productID, paymentID); } );
             
            	break;

            case BuySize.Medium:
                int numCurrencies2 = GetNumHardCurrencies( BuySize.Medium );
                _PurchasedDooberStart = _CurrencyDooberStartM;
                SingletonBehaviour<IAPManager>.Instance.MakePurchase(IAPManager.PurchaseType.HardCurrencyM, 
                    (purchaseType, productID, purchaseResult, paymentID) => { PurchaseComplete( numCurrencies2, purchaseResult, productID, paymentID); } );
                    
                break;

            case BuySize.Large:
                int numCurrencies3 = GetNumHardCurrencies( BuySize.Large );
                _PurchasedDooberStart = _CurrencyDooberStartL;
               SingletonBehaviour<IAPManager>.Instance.MakePurchase(IAPManager.PurchaseType.HardCurrencyL, 
                    (purchaseType, productID, purchaseResult, paymentID) => { PurchaseComplete( numCurrencies3, purchaseResult, productID, paymentID); } );
            
                break;

            case BuySize.ExtraLarge:
                int numCurrencies4 = GetNumHardCurrencies( BuySize.ExtraLarge );
                _PurchasedDooberStart = _CurrencyDooberStartXL;
                SingletonBehaviour<IAPManager>.Instance.MakePurchase(IAPManager.PurchaseType.HardCurrencyXL, 
                    (purchaseType, productID, purchaseResult, paymentID) => { PurchaseComplete( numCurrencies4, purchaseResult, productID, paymentID); } );
                
                break;


            case BuySize.ExtraExtraLarge:
                int numCurrencies5 = GetNumHardCurrencies( BuySize.ExtraExtraLarge );
                _PurchasedDooberStart = _CurrencyDooberStartXXL;
                SingletonBehaviour<IAPManager>.Instance.MakePurchase(IAPManager.PurchaseType.HardCurrencyXXL, 
                    (purchaseType, productID, purchaseResult, paymentID) => { PurchaseComplete( numCurrencies5, purchaseResult, productID, paymentID); } );
                
                break;
        }

        // Logged after MakePurchase is called. With a rate of 100 the action string is
        // "selected-100".
        Dictionary<string, object> eventParams = new Dictionary<string, object>();
        eventParams.Add("type", "diamonds");
        eventParams.Add("action", "selected-" + GetNumHardCurrencies(size));
        eventParams.Add("currency", SingletonBehaviour<PlayerData>.Instance.PlayerCurrency);
        SingletonBehaviour<AnalyticManager>.Instance.PublishEvent( AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.PAYMENT_FUNNEL), eventParams );
    }

	/// <summary>
	/// Sets the in-progress flag so that buy presses are ignored, and shows the loading spinners.
	/// </summary>
	void StartTransaction()
	{
		_TransactionIsInProgress = true;

		_SpinnerS.StartSpinning();
		_SpinnerM.StartSpinning();
		_SpinnerL.StartSpinning();
		_SpinnerXL.StartSpinning();
	    _SpinnerXXL.StartSpinning();
	}

	/// <summary>
	/// Clears the in-progress flag and stops all five spinners.
	/// </summary>
	void StopTransaction()
	{
		_TransactionIsInProgress = false;
		
		_SpinnerS.StopSpinning();
		_SpinnerM.StopSpinning();
		_SpinnerL.StopSpinning();
		_SpinnerXL.StopSpinning();
	    _SpinnerXXL.StopSpinning();
	}

    void PurchaseComplete(int amount, IAPManager.PurchaseResult purchaseResult, string productID, string paymentID)
    {
 		// Closes the waiting popup first, whatever the purchase result.
 		if (SingletonBehaviour<PurchasingWaitPopup>.Instance != null && UIWindow<PurchasingWaitPopup>.IsUIWindowOpen())
 		{
			UIWindow<PurchasingWaitPopup>.CloseUIWindow();
        }

        switch (purchaseResult)
        {
            case IAPManager.PurchaseResult.FAIL:
                IAPFailedPopup.Show();
                break;

            case IAPManager.PurchaseResult.DELAYED_RESULT:
                // Stores the payment ID with the captured amount so the purchase can be settled
                // later. The shop stays open.
                DelayedPurchaseManager.StoreDelayedPurchase(paymentID, amount);
                break;

            // A cancelled purchase does nothing, which leaves the shop open for another choice.
            case IAPManager.PurchaseResult.CANCELLED:
                break;

            // Every other result counts as success: the captured amount is credited, tagged with
            // the product ID or an empty string when that ID is null.
            default:

				SingletonBehaviour<SoundManager>.Instance.PlaySound( SoundManager.SoundType.ADD_DIAMONDS );
                var id = string.Empty;
                if (productID != null)
                {
                    id = productID;
                }

                SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Add(amount, "inAppPurchase", id, _PurchasedDooberStart.transform.position);
            
                // Restores time and closes the window before the success callback runs.
                Time.timeScale = _previousTimescale;

                UIWindow<BuyHardCurrencyUI>.CloseUIWindow();

                _SuccessCallback();
                break;
        }
    }
}
