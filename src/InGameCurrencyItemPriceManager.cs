/*
 * Looks up the currency price data of in-game items by purchase type. The constructor builds one
 * InGameCurrencyItemData for each entry the tweak system lists under "CurrencyPurchaseData", keyed
 * by entry name. Every getter turns the PurchaseType into its enum name and looks that up, so enum
 * names must match entry names exactly.
 */
using System;
using System.Collections.Generic;

public class InGameCurrencyItemPriceManager : SelfInstantiatingSingleton<InGameCurrencyItemPriceManager>, ISelfInstantiatingSingleton
{
	private Dictionary<string, InGameCurrencyItemData> _itemData = new Dictionary<string, InGameCurrencyItemData>();

	public InGameCurrencyItemPriceManager ()
	{
		var tweakEntries = TweakSystem.Instance.TweakTypeMap["CurrencyPurchaseData"];

		foreach (string entry in tweakEntries)
		{
			// Dictionary.Add throws on a duplicate entry name.
			_itemData.Add(entry, new InGameCurrencyItemData(entry));
		}
	}

	public void OnAwake()
	{
	}

	public void OnDestroy()
	{
	}

	private InGameCurrencyItemData GetItemDataByName(string name)
	{
		InGameCurrencyItemData itemData;
		if (!_itemData.TryGetValue(name, out itemData))
		{
			// A purchase type with no matching entry throws rather than returning a default.
			throw new InvalidOperationException("Couldn't find item " + name + " in the InGameCurrencyItemPriceManager");
		}

		return itemData;
	}

	public int GetRawItemCost(InGameCurrencyItemPurchaser.PurchaseType type)
	{
		var data = GetItemDataByName(type.ToString());
		return data.Amount;
	}

	public int GetItemCost(InGameCurrencyItemPurchaser.PurchaseType type)
	{
		var data = GetItemDataByName(type.ToString());
		return data.Amount;
	}

	public Currency GetItemCurrencyToUse(InGameCurrencyItemPurchaser.PurchaseType type)
	{
		var data = GetItemDataByName(type.ToString());
		return data.CurrencyToUse;
	}

	public InGameCurrencyItemData.Type GetItemCurrencyType(InGameCurrencyItemPurchaser.PurchaseType type)
	{
		var data = GetItemDataByName(type.ToString());
		return data.CurrencyType;
	}

	public string GetItemDescriptionKey(InGameCurrencyItemPurchaser.PurchaseType type)
	{
		var data = GetItemDataByName(type.ToString());
		return data.DescriptionKey;
	}

	public string GetCurrencySymbol(InGameCurrencyItemPurchaser.PurchaseType purchaseType)
	{
		// Soft maps to the bean tag; every other currency type gets the gem tag.
		var type = GetItemCurrencyType(purchaseType);
		return (type == InGameCurrencyItemData.Type.Soft) ? "[bean]" : "[gem]";
	}
}
