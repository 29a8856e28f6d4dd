/*
 * Runs a modal window that offers one in-game item for in-game currency. ShowFor opens it only
 * when it is not already open, and its open callback runs Setup, which stores the purchase type
 * and success callback and fills in the texture, body text, award count and price. OnWindowOpen
 * subscribes the button handlers and pauses time, and OnWindowClose unsubscribes them and restores
 * time. A buy press delegates to InGameCurrencyItemPurchaser, and only its completion callback
 * closes the window and calls the success callback. Lives purchases also publish out-of-lives
 * analytics on view, buy and close.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[ScenePrefabAttribute]
[Dependency(typeof(IAPPurchaseData))]
public class BuyItemUI : UIWindow<BuyItemUI>
{
	public GameObject _BuyButton;
	public UISprite _BuyButtonBackground;
	public GameObject _CloseButton;

	public UITexture _ItemTexture;
	public UILabel _BuyLabel;
	public UILabel _BodyText;
	public UILabel _NumberIndicator;

    private Action _successCallback;
	/// <summary>
	/// Holds Count until Setup assigns the real purchase type.
	/// </summary>
	InGameCurrencyItemPurchaser.PurchaseType _purchaseType = InGameCurrencyItemPurchaser.PurchaseType.Count;
	float _previousTimescale = 1f;

	protected override void Awake()
	{
		base.Awake();
	}

    /// <summary>
    /// The open check stops a second call from rerunning Setup and replacing the stored callback
    /// and type.
    /// </summary>
    public static void ShowFor(InGameCurrencyItemPurchaser.PurchaseType purchaseType, Action success)
    {
        if (UIWindow<BuyItemUI>.IsUIWindowOpen() == false)
        {
            UIWindow<BuyItemUI>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, buyItemUI =>
                {
                    SingletonBehaviour<BuyItemUI>.Instance.Setup(purchaseType, success);
                },
                    a => 
                {
                },
                () =>
                {
                    SingletonBehaviour<BuyItemUI>.Instance.HandleWindowClose();
                });
        }
    }

	void Setup(InGameCurrencyItemPurchaser.PurchaseType purchaseType, Action success)
	{
        _successCallback = success;
		_purchaseType = purchaseType;
		// Reads the texture, cost and currency symbol for the type from the data and price
		// singletons.
		_ItemTexture.mainTexture = SingletonBehaviour<IAPPurchaseData>.Instance.GetTextureFor(_purchaseType);

		int cost = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemCost(purchaseType);
		// For lives this is the player's maximum lives. For every other type it is 1.
		int multiplier = GetAwardCount(purchaseType);
		int displayCost = cost;

		if (IsPurchasingLives())
		{
			PublishOutOfLivesAnalyticsEvent("view");
		}

        string bodyTextKey = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemDescriptionKey(purchaseType);
        string currencySymbol = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetCurrencySymbol(purchaseType);

		_BodyText.locaKey = bodyTextKey;
		_NumberIndicator.FormatFromLocaKey(multiplier);
		_BuyLabel.FormatFromLocaKey(currencySymbol, displayCost);
	}

	/// <summary>
	/// Closing and the success callback happen only inside the completion callback passed to
	/// TryPurchaseItem.
	/// </summary>
	void BuyButtonPressed(GameObject go)
	{
        SelfInstantiatingSingleton<InGameCurrencyItemPurchaser>.Instance.TryPurchaseItem(_purchaseType, () =>
            {
		        if (IsPurchasingLives())
		        {
			        PublishOutOfLivesAnalyticsEvent("buy");
		        }

		        Time.timeScale = _previousTimescale;

                UIWindow<BuyItemUI>.CloseUIWindow();

                _successCallback();
            });
	}

	public override void AndroidBackButtonPressed()
	{
		CloseButtonPressed(null);
	}

	void CloseButtonPressed(GameObject go)
	{
		if (IsPurchasingLives())
		{
			PublishOutOfLivesAnalyticsEvent("close");
		}

		Time.timeScale = _previousTimescale;

        UIWindow<BuyItemUI>.CloseUIWindow();
	}

	/// <summary>
	/// Refreshes the button colour every time the window regains focus, so it reflects any change
	/// in the player's balance.
	/// </summary>
	public override void OnGainFocus()
	{
		base.OnGainFocus();
		UpdateBuyButtonColour();
	}

	public override void OnWindowOpen()
	{
		// The += subscriptions here are paired with -= in OnWindowClose so that handlers do not
		// build up across opens.
		UIEventListener.Get(_BuyButton).onClick += BuyButtonPressed;
		UIEventListener.Get(_CloseButton).onClick += CloseButtonPressed;

		_previousTimescale = Time.timeScale;
		Time.timeScale = 0;

		base.OnWindowOpen();
	}

	public override void OnWindowClose()
	{
		UIEventListener.Get(_BuyButton).onClick -= BuyButtonPressed;
		UIEventListener.Get(_CloseButton).onClick -= CloseButtonPressed;

		base.OnWindowClose();

		Time.timeScale = _previousTimescale;
	}

    private void HandleWindowClose()
    {
		
    }

	void UpdateBuyButtonColour()
	{
        int cost = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemCost(_purchaseType);
        Currency currencyForCost = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemCurrencyToUse(_purchaseType);

		// Green when the balance covers the cost, so a cost of 5 with 5 in hand is green. Yellow
		// otherwise.
		_BuyButtonBackground.spriteName = (currencyForCost.Amount >= cost) ? "Button_Full_Green" : "Button_Full_Yellow";
	}

	static int GetAwardCount(InGameCurrencyItemPurchaser.PurchaseType purchaseType)
	{
		switch(purchaseType)
		{
			case InGameCurrencyItemPurchaser.PurchaseType.Lives:
            case InGameCurrencyItemPurchaser.PurchaseType.LivesNotLoggedIn:
				return SingletonBehaviour<PlayerData>.Instance.MaxLives;
			default:
				return 1;
		}
	}

	/// <summary>
	/// Writes only the numeric cost into the buy label, without a currency symbol.
	/// </summary>
	void UpdatePriceForPermaboost(InGameCurrencyItemPurchaser.PurchaseType purchaseType)
	{
        int cost = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemCost(purchaseType);

		_BuyLabel.FormatFromLocaKey(cost);
	}
    public override UIAnimation TransitionIn()
    {
        return SingletonBehaviour<WindowStackController>.Instance._DefaultLandscapeTransitionIn;
    }

    public override UIAnimation TransitionOut()
    {
        return SingletonBehaviour<WindowStackController>.Instance._DefaultLandscapeTransitionOut;
    }

	bool IsPurchasingLives()
	{
		return (_purchaseType == InGameCurrencyItemPurchaser.PurchaseType.Lives || _purchaseType == InGameCurrencyItemPurchaser.PurchaseType.LivesNotLoggedIn);
	}

	/// <summary>
	/// Adds level_id only when a Match3Controller instance exists. The remaining-lives count is
	/// always included.
	/// </summary>
	void PublishOutOfLivesAnalyticsEvent(string action)
	{
		Dictionary<string, object> eventParams = new Dictionary<string, object>();
		eventParams.Add("action", action);

		if(SingletonBehaviour<Match3Controller>.Instance != null)
		{
			eventParams.Add("level_id", SingletonBehaviour<Match3Controller>.Instance.LevelDescription.UniqueLevelName);
		}

		eventParams.Add( "lives", SingletonBehaviour<PlayerData>.Instance.NumberOfLives );
		SingletonBehaviour<AnalyticManager>.Instance.PublishEvent( "dialog_out_of_lives", eventParams );
	}
}
