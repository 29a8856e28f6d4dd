/*
 * Fills one sale bundle tile from a SaleItemData: its icon, name, time left, item icons and price.
 * It also wires the buy button to the caller's callback. Bundles priced in game currency show
 * their price at once. Real-money bundles disable the button and show a spinner until
 * UpdatePriceInfo receives store products, indexed by the RealCurrency value. UpdateButtonColours
 * and UpdatePriceInfo depend on Setup having stored the data first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class SalesItemUI : MonoBehaviour
{
	private const int MAX_ITEMS_PER_BUNDLE = 5;
	
	public GameObject buyButton;
	public UISprite iconTexture;
	public UISprite buyButtonBackground;
	public UILabel bundleNameLabel;
	public UILabel hoursRemainingLabel;
	public UILabel priceLabel;

	public UIGrid iconGrid;
	public GameObject boostIconPrefab;

	public SpinnerUI spinnerUi;

	SaleItemData _itemData;
	Dictionary<string, int> _items = new Dictionary<string, int>();

	List<GameObject> _boostIconClones = new List<GameObject>();
	
	public void Setup(SaleItemData itemData, Action<SaleItemData, Transform> onBuyPressed)
	{
		// Hides the tile but still runs the rest of the setup.
		if (!itemData.Active)
		{
			gameObject.SetActive(false);
		}
		
		_itemData = itemData;
		iconTexture.spriteName = itemData.Icon;
		bundleNameLabel.locaKey = itemData.NameKey;
		
		CreateBundleIcons(itemData);
		
		TimeSpan timeRemaining = itemData.TimeRemaining;

		// Shows whole days while at least one remains, otherwise hours. E.g. 1 day 5 h shows 1
		// with the singular day key, and 0 days 5 h shows 5 with the plural hour key. Under an
		// hour shows 0 hours.
		if (timeRemaining.Days > 0)
		{
			hoursRemainingLabel.locaKey = timeRemaining.Days == 1 ? "SALES_DAY_REMAINING" : "SALES_DAYS_REMAINING";
			hoursRemainingLabel.FormatFromLocaKey(timeRemaining.Days);
		}
		else
		{
			hoursRemainingLabel.locaKey = timeRemaining.Hours == 1 ? "SALES_HOUR_REMAINING" : "SALES_HOURS_REMAINING";
			hoursRemainingLabel.FormatFromLocaKey(timeRemaining.Hours);
		}
		
		if (!itemData.UsesRealCurrency)
		{
			spinnerUi.StopSpinning();
			// "[gem]" for Hard currency, "[bean]" for any other type.
			priceLabel.FormatFromLocaKey(itemData.CurrencyType == InGameCurrencyItemData.Type.Hard ? "[gem]" : "[bean]", itemData.Price);
		}
		else
		{
			buyButton.GetComponent<UIButton>().isEnabled = false;
			spinnerUi.StartSpinning();
			priceLabel.gameObject.SetActive(false);
		}
	
		// Assigns rather than adds, so calling Setup again replaces the previous click handler.
		UIEventListener.Get(buyButton).onClick = (go) => onBuyPressed(itemData, buyButton.transform);   
	}

	void CreateBundleIcons(SaleItemData itemData)
	{
		// No changes, skip.
		if (_items.SequenceEqual(itemData.ItemMap))
		{
			return;
		}

		_items = itemData.ItemMap;
		// ItemMap can hold up to eight entries, but a tile allows only five.
		if (_items.Count > MAX_ITEMS_PER_BUNDLE)
		{
			throw new Exception(string.Format("Sale bundle {0} contains {1} items, but is allowed a maximum of {2}", itemData.NameKey, _items.Count, MAX_ITEMS_PER_BUNDLE));
		}

		for (var i = 0; i < _boostIconClones.Count; i++)
		{
			var iconClone = _boostIconClones[i];
			// Destroys at once, so the old children are gone before Reposition lays out the grid.
			DestroyImmediate(iconClone);
		}
		_boostIconClones.Clear();

		iconGrid.Reposition();

		foreach (var item in itemData.ItemMap)
		{
			var sprite = item.Key;
			var quantity = item.Value;
			if (quantity == 0)
			{
				continue;
			}

			var clone = NGUITools.AddChild(iconGrid.gameObject, boostIconPrefab);
			clone.SetActive(true);
			BoostIcon boostIcon = clone.GetComponent<BoostIcon>();
			boostIcon.Setup(sprite, quantity);
			_boostIconClones.Add(clone);
		}

		iconGrid.Reposition();
	}

	private string GetRealCurrencyAmount(SaleItemData.RealCurrency realCurrencyID, IAPProduct[] saleProducts)
	{
		string priceString = string.Empty;
		// Sale1 to Sale5 read indices 0 to 4, so the array needs an entry for the chosen slot.
		// None yields an empty string.
		switch (realCurrencyID)
		{
			case SaleItemData.RealCurrency.Sale1:
			{
				priceString = saleProducts[0].formattedPrice;
				break;
			}
			case SaleItemData.RealCurrency.Sale2:
			{
				priceString = saleProducts[1].formattedPrice;
				break;
			}
			case SaleItemData.RealCurrency.Sale3:
			{
				priceString = saleProducts[2].formattedPrice;
				break;
			}
			case SaleItemData.RealCurrency.Sale4:
			{
				priceString = saleProducts[3].formattedPrice;
				break;
			}
			case SaleItemData.RealCurrency.Sale5:
			{
				priceString = saleProducts[4].formattedPrice;
				break;
			}
		}
		return priceString;
	}

	public void UpdatePriceInfo(IAPProduct[] saleProducts)
	{
		// In-game prices were already shown by Setup. _itemData must be set by Setup before this
		// runs.
		if (!_itemData.UsesRealCurrency)
		{
			return;
		}

		buyButton.GetComponent<UIButton>().isEnabled = true;
		spinnerUi.StopSpinning();
		priceLabel.gameObject.SetActive(true);
		priceLabel.FormatFromLocaKey(string.Empty, GetRealCurrencyAmount(_itemData.RealCurrencyID, saleProducts));
	}
	
	public void UpdateButtonColours()
	{
		if (_itemData == null)
		{
			return;
		}
		
		if (_itemData.UsesRealCurrency)
		{
			buyButtonBackground.spriteName = "Button_Full_Green";
		}
		else
		{
			int price = _itemData.Price;
			Currency currency = _itemData.CurrencyType == InGameCurrencyItemData.Type.Soft
				? SingletonBehaviour<PlayerData>.Instance.Bank.SoftCurrency
				: SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency;

			// Green when the player's balance covers the price, yellow otherwise; e.g. a balance
			// of 50 against a price of 40 is green, and 30 is yellow.
			buyButtonBackground.spriteName = currency.Amount >= price ? "Button_Full_Green" : "Button_Full_Yellow";
		}
	}

	public void ToggleEnabled(bool enabled)
	{
		buyButton.GetComponent<UIButton>().isEnabled = enabled;
	}
}
