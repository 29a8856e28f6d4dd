/*
 * A paused modal window that lets the player convert hard currency into four fixed sizes of
 * soft-currency pack. ShowFor opens it on the game window stack and hands SetupWith the mode, the
 * minimum soft amount needed and the callbacks. SetupWith sets the heading, builds the purchase
 * rates and disables packs that are too small. OnWindowOpen reads those rates to wire the buttons
 * and fill the labels, so SetupWith must have run first. The window saves Time.timeScale and sets
 * it to 0; closing or a successful purchase restores it and then runs the cancel or success
 * callback, and each step logs a payment-funnel analytics event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ScenePrefab]
public class BuySoftCurrencyUI : UIWindow<BuySoftCurrencyUI>
{
    public GameObject _AskFriendsButton;
    public GameObject _CloseButton;

    public GameObject _ConvertSButton;
    public GameObject _ConvertMButton;
    public GameObject _ConvertLButton;
    public GameObject _ConvertXLButton;

    public GameObject _JellyBeanSIcon;
    public GameObject _JellyBeanMIcon;
    public GameObject _JellyBeanLIcon;
    public GameObject _JellyBeanXLIcon;

    public UILabel _ConvertSSoftLabel;
    public UILabel _ConvertSHardLabel;
    public UILabel _ConvertMSoftLabel;
    public UILabel _ConvertMHardLabel;
    public UILabel _ConvertLSoftLabel;
    public UILabel _ConvertLHardLabel;
    public UILabel _ConvertXLSoftLabel;
    public UILabel _ConvertXLHardLabel;

    public UISprite _SmallButtonBackground;
    public UISprite _MediumButtonBackground;
    public UISprite _LargeButtonBackground;
    public UISprite _ExtraLargeButtonBackground;

    public UILabel _HeadingLabel;
    
    /// <summary>
    /// Created in SetupWith and read by OnWindowOpen, UpdateButtonColours and ConvertButtonPressed,
    /// so all of them depend on SetupWith having run.
    /// </summary>
    private SoftCurrencyPurchaseRates _purchaseRates;

    [SerializeField] private ScreenClippedDraggablePanel _screenClippedDraggablePanel;
    
    /// <summary>
    /// Holds the time scale from before the window paused the game. The close path and the
    /// purchase-success path both write it back.
    /// </summary>
    private float _previousTimescale = 1;
    
    public override bool ShouldUseBlur
    {
        // Blur is used only in landscape orientation, the same condition that ClipDraggablePanel
        // checks.
        get { return SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE; }
    }

    private System.Action _SuccessCallback;
    private System.Action _CancelCallback;

    public enum Mode { BuyCurrency, NotEnoughJellyBeans }

    protected override void Awake()
    {
        base.Awake();
    }

    public static void ShowFor(Mode mode, int minSoftCurrencyRequired, System.Action success, Action cancel = null)
    {
        // The setup lambda ignores its parameter and goes through the singleton instance; the
        // other two callbacks passed to OpenUIWindow do nothing.
        OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, (notEnoughHardCurrencyUI) => SingletonBehaviour<BuySoftCurrencyUI>.Instance.SetupWith(mode, minSoftCurrencyRequired, success, cancel), (a) => {}, () => {});
    }

    /// <summary>
    /// A disabled button loses its BoxCollider, so it takes no clicks, and its sprite is drawn at
    /// half alpha. A button with no BoxCollider changes only its colour.
    /// </summary>
    private void SetButtonEnabled(GameObject buttonOwner, UISprite buttonSprite, bool enabled)
    {
        BoxCollider buttonCollider = buttonOwner.GetComponent<BoxCollider>();
        if (buttonCollider != null)
        {
            buttonCollider.enabled = enabled;
        }
        if (!enabled)
        {
            Color newColor = new Color(1f, 1f, 1f, 0.5f);
            buttonSprite.color = newColor;
        }
        else
        {
            buttonSprite.color = Color.white;
        }
    }
    
    private void SetupWith(Mode mode, int minSoftCurrencyRequired, Action success, Action cancel)
    {
        var analyticAttributes = new Dictionary<string, object>();
        analyticAttributes.Add("type", "jellybean");
        analyticAttributes.Add("action", "view");

        SingletonBehaviour<AnalyticManager>.Instance.PublishEvent(
            AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.PAYMENT_FUNNEL), analyticAttributes);

        // Only NotEnoughJellyBeans puts the required amount into the heading; BuyCurrency uses a
        // plain body text.
        if (mode == Mode.BuyCurrency)
        {
            _HeadingLabel.locaKey = "BUY_JELLYBEANS_BODY";
        }
        else if (mode == Mode.NotEnoughJellyBeans)
        {
            _HeadingLabel.locaKey = "BUY_JELLYBEANS_NEED_X_GEMS_BODY";
            _HeadingLabel.FormatFromLocaKey(minSoftCurrencyRequired);
        }
        
        _purchaseRates = new SoftCurrencyPurchaseRates();
        
        // A pack is enabled only if it gives at least the required soft amount. For example, with
        // 30 required, a pack giving 20 is disabled (30 <= 20 is false), while a pack giving 50
        // stays enabled.
        SetButtonEnabled(_ConvertSButton,  _SmallButtonBackground,  minSoftCurrencyRequired <= _purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.Small).SoftCurrency);
        SetButtonEnabled(_ConvertMButton,  _MediumButtonBackground, minSoftCurrencyRequired <= _purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.Medium).SoftCurrency);
        SetButtonEnabled(_ConvertLButton,  _LargeButtonBackground,  minSoftCurrencyRequired <= _purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.Large).SoftCurrency);
        SetButtonEnabled(_ConvertXLButton, _ExtraLargeButtonBackground, minSoftCurrencyRequired <= _purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.ExtraLarge).SoftCurrency);

        // Stored after the buttons are set up; whichever callback applies is run later, by the
        // close or purchase path.
        _SuccessCallback = success;
        _CancelCallback = cancel;
    }
    
    /// <summary>
    /// A pack whose hard cost the player can afford gets the normal "CartButton" sprite, otherwise
    /// "CartButton_Yellow". For example, a balance of 10 against a cost of 15 shows yellow. This
    /// runs on each focus gain, so the colours follow balance changes.
    /// </summary>
    private void UpdateButtonColours()
    {
        var hardBalance = SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Amount; 
        
        _SmallButtonBackground.spriteName  = hardBalance >= _purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.Small).HardCurrency ? "CartButton" : "CartButton_Yellow";
        _MediumButtonBackground.spriteName = hardBalance >= _purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.Medium).HardCurrency ? "CartButton" : "CartButton_Yellow";
        _LargeButtonBackground.spriteName  = hardBalance >= _purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.Large).HardCurrency ? "CartButton" : "CartButton_Yellow";
        _ExtraLargeButtonBackground.spriteName = hardBalance >= _purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.ExtraLarge).HardCurrency ? "CartButton" : "CartButton_Yellow";
    }
    
    public override void OnWindowOpen()
    {
        base.OnWindowOpen();

        _previousTimescale = Time.timeScale;
        
        UIEventListener.Get(_CloseButton).onClick = (go) => CloseButtonPressed();
        
        UIEventListener.Get(_ConvertSButton).onClick = (go) => ConvertButtonPressed(SoftCurrencyPurchaseRates.ConvertSize.Small);
        UIEventListener.Get(_ConvertMButton).onClick = (go) => ConvertButtonPressed(SoftCurrencyPurchaseRates.ConvertSize.Medium);
        UIEventListener.Get(_ConvertLButton).onClick = (go) => ConvertButtonPressed(SoftCurrencyPurchaseRates.ConvertSize.Large);
        UIEventListener.Get(_ConvertXLButton).onClick = (go) => ConvertButtonPressed(SoftCurrencyPurchaseRates.ConvertSize.ExtraLarge);
        
        UIEventListener.Get(_AskFriendsButton).onClick = (go) => AskFriendsButtonPressed();
        
        // Each pack gets two labels, one formatted with its hard-currency cost and one with its
        // soft-currency amount, using each label's own localisation key.
        _ConvertSSoftLabel.FormatFromLocaKey(_purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.Small).HardCurrency);
        _ConvertSHardLabel.FormatFromLocaKey(_purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.Small).SoftCurrency);
        _ConvertMSoftLabel.FormatFromLocaKey(_purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.Medium).HardCurrency);
        _ConvertMHardLabel.FormatFromLocaKey(_purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.Medium).SoftCurrency);
        _ConvertLSoftLabel.FormatFromLocaKey(_purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.Large).HardCurrency);
        _ConvertLHardLabel.FormatFromLocaKey(_purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.Large).SoftCurrency);
        _ConvertXLSoftLabel.FormatFromLocaKey(_purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.ExtraLarge).HardCurrency);
        _ConvertXLHardLabel.FormatFromLocaKey(_purchaseRates.GetConversionRate(SoftCurrencyPurchaseRates.ConvertSize.ExtraLarge).SoftCurrency);
        
        Time.timeScale = 0;

        // PostOpenActions runs either when the transition-in animation finishes or, with no
        // transition, right away.
        if(_useTransition)
            SetupTransition(_TransitionInAnim, PostOpenActions);
        else
            PostOpenActions();
    }

    private void PostOpenActions()
    {
        ClipDraggablePanel();
        
        // OnWindowClose turns these cameras back on again.
        EnableOtherCameras(false);

    }
    
    private void ClipDraggablePanel()
    {
        // Clipping is skipped when no panel is assigned or when the device is not in landscape. It
        // uses the focused camera and the top bar's height.
        if (_screenClippedDraggablePanel != null && SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE )
        {
            _screenClippedDraggablePanel.AdjustDragpanelForCamera(SingletonBehaviour<WindowStackController>.Instance._FocusedCamera, TopBarWindow.GetBarHeight());
        }
    }
    
    void CloseButtonPressed()
    {
        var analyticAttributes = new Dictionary<string, object>();
        analyticAttributes.Add("type", "jellybean");
        analyticAttributes.Add("action", "close");

        SingletonBehaviour<AnalyticManager>.Instance.PublishEvent(
            AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.PAYMENT_FUNNEL), analyticAttributes);

        // The game resumes before the window closes, and the cancel callback runs last; it is
        // optional and skipped when null.
        Time.timeScale = _previousTimescale;
        
        CloseUIWindow();

        if (_CancelCallback != null)
        {
            _CancelCallback();
        }        
    }

    /// <summary>
    /// The Android back button takes the same path as the close button, including the analytics
    /// event and the cancel callback.
    /// </summary>
    public override void AndroidBackButtonPressed()
    {
        CloseButtonPressed();
    }

    public override void OnWindowClose()
    {
        base.OnWindowClose();
        
        EnableOtherCameras(true);
    }

    private void ConvertButtonPressed(SoftCurrencyPurchaseRates.ConvertSize size)
    {
        // Stays null if the size matches none of the cases, so no icon position is passed on.
        Vector3? iconPosition = null;

        switch(size)
        {
            case SoftCurrencyPurchaseRates.ConvertSize.Small:
                iconPosition = _JellyBeanSIcon.transform.position;
                break;
            case SoftCurrencyPurchaseRates.ConvertSize.Medium:
                iconPosition = _JellyBeanMIcon.transform.position;
                break;
            case SoftCurrencyPurchaseRates.ConvertSize.Large:
                iconPosition = _JellyBeanLIcon.transform.position;
                break;
            case SoftCurrencyPurchaseRates.ConvertSize.ExtraLarge:
                iconPosition = _JellyBeanXLIcon.transform.position;
                break;
        }

        // The lambda is the success path: it resumes time, closes the window and then invokes the
        // success callback.
        SelfInstantiatingSingleton<InGameCurrencyItemPurchaser>.Instance.BuyHardFromSoft(
            _purchaseRates.GetConversionRate(size).HardCurrency, 
            _purchaseRates.GetConversionRate(size).SoftCurrency, 
            () =>
            {
                Time.timeScale = _previousTimescale;

                CloseUIWindow();
                _SuccessCallback();
            }, iconPosition);

        // Published right after the purchase is started, without waiting for its result. A pack
        // giving 50 soft currency logs the action "selected-50".
        var analyticAttributes = new Dictionary<string, object>();
        analyticAttributes.Add("type", "jellybean");
        analyticAttributes.Add("action", "selected-" + _purchaseRates.GetConversionRate(size).SoftCurrency);

        SingletonBehaviour<AnalyticManager>.Instance.PublishEvent(
            AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.PAYMENT_FUNNEL),
            analyticAttributes);
    }
    
    void AskFriendsButtonPressed()
    {
        // The friend selector for currency requests is opened only through the login-required
        // gate, which is given a localised login prompt.
        LoginRequiredFeatureManager.TryToDoLoginRequiredAction( () => 
            MultiFriendSelector.ShowFor(MultiFriendSelector.Config.REQUEST_CURRENCY, "buy_soft_currency_ui", null), 
            SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey("FACEBOOK_SOFT_CURRENCY_ASK_LOGIN_PROMPT"), 
            true);
    }        
    
    public override void OnGainFocus()
    {
        base.OnGainFocus();

        UpdateButtonColours();
    }
}
