using UnityEngine;

public class InGameCurrencyItemPurchaser : SelfInstantiatingSingleton<InGameCurrencyItemPurchaser>, ISelfInstantiatingSingleton
{
//==============================================================================
#region Fields

	private Numeric _numeric;
	
//==============================================================================
#endregion // Fields




//==============================================================================
#region Structors
	
	public InGameCurrencyItemPurchaser()
		: base()
	{
		_numeric = new Numeric();
	}
	
	
	public void OnAwake()
	{
	}
	
	
	public void OnDestroy()
	{
	}
	
	
//==============================================================================
#endregion // Structors

	/// <summary>
	/// Different types of item's that can be purchased in game with jellybeans, diamonds or real money.
	/// </summary>
	public enum PurchaseType
	{
		Lives = 0,
		LivesNotLoggedIn,
		
		ExtraTime,
		Freezer,
		InGameExtraMoves,
		
		PlayOnTime,
		PlayOnTurns,

		Deglump,
		DesludgeMoshling,
		DesludgeJellybeno,
		DesludgeDroppable,

		Count
	}

	public static PurchaseType GetLifePurchaseType()
	{
		return (SingletonBehaviour<PlayerData>.Instance.HasEverLoggedInToFacebook ?
			PurchaseType.Lives :
			PurchaseType.LivesNotLoggedIn);
	}


	/// <summary>
	/// Tries to purchase the item.
	/// </summary>
	/// <param name="purchaseType">Purchase type.</param>
	/// <param name="success">Delegate called if the user has either paid or has enough currency to pay for the item.</param>
	public void TryPurchaseItem(PurchaseType purchaseType, System.Action success)
	{
		// Price, wallet and currency type are read before the lives check, but the lives path
		// reads them again itself, so only non-life items use these values.
		int itemCost = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemCost(purchaseType);
		Currency wallet = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemCurrencyToUse(purchaseType);
		InGameCurrencyItemData.Type currencyType = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemCurrencyType(purchaseType);

		// Both life purchase types take the lives route, which lets the player through free when
		// lives are already full.
		if (purchaseType == PurchaseType.Lives || purchaseType == PurchaseType.LivesNotLoggedIn)
		{
			TryLivesPurchase(purchaseType, success);
			return;
		}

		// The lower-cased enum name is passed on as the purchase label given to Currency.Subtract,
		// so renaming an enum member changes that label.
		StartTryPurchase(itemCost, wallet, currencyType, purchaseType.ToString().ToLower(), success);
	}


	/// <summary>
	/// Tries the lives purchase.
	/// </summary>
	private void TryLivesPurchase(PurchaseType purchaseType, System.Action success)
	{
		int itemCost = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemCost(purchaseType);
		Currency wallet = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemCurrencyToUse(purchaseType);
		InGameCurrencyItemData.Type currencyType = SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>.Instance.GetItemCurrencyType(purchaseType);

		// Lives are a special case because if the user has full lives it doesn't cost a thing
		// and because we want to make sure that there are lives available before they are allowed to play a
		// level.
		if (SingletonBehaviour<PlayerData>.Instance.AreLivesFull)
		{
			success();
			return;
		}

		StartTryPurchase(itemCost, wallet, currencyType, purchaseType.ToString().ToLower(), success);

	}


	/// <summary>
	/// Tries to purchase the item with the hard currency; ie, diamonds.
	/// </summary>
	/// <param name="itemCost">Item cost.</param>
	/// <param name="purchaseName">Purchase name.</param>
	/// <param name="success">Delegate called if the user has either paid or has enough currency to pay for the item.</param>
	/// <param name="cancel">Delegate called if the user decides not to purchase an item that they do not have enough of the currency for.</param>
	public void TryPurchaseItemWithHardCurrency(int itemCost, string purchaseName, System.Action success, System.Action cancel = null)
	{
		Currency currencyToUse = SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency;
		InGameCurrencyItemData.Type currencyType = InGameCurrencyItemData.Type.Hard;
		StartTryPurchase(itemCost, currencyToUse, currencyType, purchaseName, success, cancel);
	}


	/// <summary>
	/// Tries to purchase the item with an in game currency; ie, jellybeans.
	/// </summary>
	/// <param name="itemCost">Item cost.</param>
	/// <param name="purchaseName">Purchase name.</param>
	/// <param name="success">Delegate called if the user has either paid or has enough currency to pay for the item.</param>
	/// <param name="cancel">Delegate called if the user decides not to purchase an item that they do not have enough of the currency for.</param>
	public void TryPurchaseItemWithSoftCurrency(int itemCost, string purchaseName, System.Action success, System.Action cancel = null)
	{
		Currency currencyToUse = SingletonBehaviour<PlayerData>.Instance.Bank.SoftCurrency;
		InGameCurrencyItemData.Type currencyType = InGameCurrencyItemData.Type.Soft;
		StartTryPurchase(itemCost, currencyToUse, currencyType, purchaseName, success, cancel);
	}


	/// <summary>
	/// Tries the purchase.
	/// </summary>
	private void StartTryPurchase(int itemCost,
		Currency currencyToUse,
		InGameCurrencyItemData.Type currencyType,
		string purchaseType,
		System.Action success,
		System.Action cancel = null)
	{
		// An exact balance counts as enough, so a cost equal to the amount succeeds and leaves
		// zero.
		if (currencyToUse.Amount >= itemCost)
		{
			SpendCurrencyFor(itemCost, currencyToUse, currencyType, purchaseType);
			success();
			return;
		}

		// Don't have enough jellybeans, and the item costs jellybeans.
		if ((currencyType == InGameCurrencyItemData.Type.Soft) &&
			(currencyToUse.Amount < itemCost) &&
			ConvertHardToSoft(SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Amount) >= itemCost)
		{
			BuySoftCurrencyUI.ShowFor(BuySoftCurrencyUI.Mode.NotEnoughJellyBeans,
				itemCost - currencyToUse.Amount,
				() => { },
				cancel);
		}
		// Don't have enough diamonds and the item cost diamonds.
		else if ((currencyType == InGameCurrencyItemData.Type.Hard) &&
			(currencyToUse.Amount < itemCost))
		{
			BuyHardCurrencyUI.ShowFor(BuyHardCurrencyUI.Mode.NotEnoughJellyBeans,
				() => { },
				cancel);
		}
		// Have diamonds but not enough jellybeans; loading ui off of having diamonds and not enough
		// jellybeans.
		else if ((currencyType == InGameCurrencyItemData.Type.Soft) &&
			(ConvertHardToSoft(SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Amount) < itemCost))
		{
			BuySoftCurrencyUI.ShowFor(BuySoftCurrencyUI.Mode.NotEnoughJellyBeans,
				itemCost - currencyToUse.Amount,
				() => { },
				cancel);
		}
	}


	/// <summary>
	/// Opens the purchase more soft currency menu
	/// </summary>
	public void PurchaseMoreSoftCurrency()
	{
		// Zero shortfall with BuyCurrency mode opens the shop for a plain top-up rather than a
		// missing amount.
		BuySoftCurrencyUI.ShowFor(BuySoftCurrencyUI.Mode.BuyCurrency, 0, () => { }, null);
	}


	/// <summary>
	/// Action that occurs when the user has completed a purchase delegate.
	/// </summary>
	private void OnPurchaseComplete(PurchaseType purchaseType, System.Action success)
	{
		// Not called within this class; it would re-run the whole price lookup for the item.
		TryPurchaseItem(purchaseType, success);
	}


	/// <summary>
	/// Spend the currency for a cash amount costing the item specified by the item cost. This assumes that the
	/// user has the required amount of money to perform the transaction.
	/// </summary>
	/// <param name="itemCost">Item cost.</param>
	public void SpendCurrencyFor(int itemCost, Currency currencyToUse, InGameCurrencyItemData.Type currencyType, string purchaseType)
	{
		// No balance check happens here; callers must make sure the amount covers the cost, as
		// StartTryPurchase does.
		currencyToUse.Subtract(itemCost, "purchase", purchaseType);

		if (currencyType == InGameCurrencyItemData.Type.Soft)
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.SPEND_JELLYBEANS);
		}
		else
		{
			SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.SPEND_DIAMONDS);
		}
	}


	/// <summary>
	/// Buys soft currency with hard currency.
	/// </summary>
	/// <param name="hard">Hard.</param>
	/// <param name="soft">Soft.</param>
	/// <param name="successCallback">Success callback.</param>
	public void BuyHardFromSoft(int hard, int soft, System.Action successCallback, Vector3? purchaseWorldPosition)
	{
		int hardAmount = SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Amount;

		// The soft currency amount is added as given and is not checked against the conversion
		// rate.
		if (hardAmount >= hard)
		{
			// The sound plays before the balances change, and only when the conversion goes ahead.
			SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.ADD_JELLYBEANS);

			SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Subtract(hard, "conversion", string.Empty);
			SingletonBehaviour<PlayerData>.Instance.Bank.SoftCurrency.Add(soft, "conversion", string.Empty, purchaseWorldPosition);

			successCallback();
		}
		else
		{
			BuyHardCurrencyUI.ShowFor(BuyHardCurrencyUI.Mode.NotEnoughJellyBeans,
				() => { },
				null);
		}
	}


	/// <summary>
	/// Convert the hard amount to soft
	/// </summary>
	private int ConvertHardToSoft(int hard)
	{
		// Rounding up favours the player: with a rate of 2.5, 3 diamonds count as 8 jellybeans,
		// not 7.5.
		return (int)Mathf.Ceil(hard * _numeric.HardCurrencyToSoftCurrencyRate);
	}


	/// <summary>
	/// Convert the soft amount to hard
	/// </summary>
	public int ConvertSoftToHard(int soft)
	{
		// Also rounds up, so 7 jellybeans at a rate of 2.5 cost 3 diamonds (2.8 rounded up). The
		// result is infinite or invalid if the rate is zero.
		return (int)Mathf.Ceil(soft * (1f / _numeric.HardCurrencyToSoftCurrencyRate));
	}
}
