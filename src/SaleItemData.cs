/*
 * Holds one sale bundle's contents, price and expiry, with its fields marked by InspectorValue and
 * bound through a TweakAutoRegister under "SaleItems" and the bundle name. Read-only properties
 * expose the fields. Active and TimeRemaining combine the enabled flag with the expiry array.
 * ItemMap keeps only the positive counts for icon building. ToString and FromString carry only the
 * item counts and the name key through JSON, so a rebuilt instance keeps defaults for price,
 * currency, icon, expiry and the active flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;

public class SaleItemData : MonoBehaviour
{
	[InspectorValue("_active", "")]
	bool _active;

	[InspectorValue("_iconToUse", "")]
	string _iconToUse;
    
	[InspectorValue("_bundleNameKey", "")]
	string _bundleNameKey;

	[InspectorValue("_bundlePrice", "")]
	int _bundlePrice;

	[InspectorValue("_currencyType", "")]
	InGameCurrencyItemData.Type _currencyType;
    
	public enum RealCurrency
	{
		None,
		Sale1,
		Sale2,
		Sale3,
		Sale4,
		Sale5
	}

	/// <summary>
	/// Any value other than None makes UsesRealCurrency true, and SalesItemUI then shows a store
	/// price instead of Price and CurrencyType.
	/// </summary>
	[InspectorValue("_realCurrencyID", "Overrides in game currency and uses IAP settings")]
	RealCurrency _realCurrencyID = RealCurrency.None;

	/// <summary>
	/// Read as day, month, year: ExpiryDate passes index 2 as the year, 1 as the month and 0 as the
	/// day. The all-zero default is not a valid DateTime, so a real date must be set before Active,
	/// ExpiryDate or TimeRemaining is read.
	/// </summary>
	[InspectorValue("_expiryDate", "")]
	int[] _expiryDate = new int[3];
	
	[InspectorValue("_hammerBoosts", "")]
	int _hammerBoosts;

	[InspectorValue("_shuffleBoosts", "")]
	int _shuffleBoosts;

	[InspectorValue("_teleportBoosts", "")]
	int _teleportBoosts;

	[InspectorValue("_rainbowBoosts", "")]
	int _rainbowBoosts;
	
	[InspectorValue("_airDropBoosts", "")]
	int _airDropBoosts;

	[InspectorValue("_extraTurnBoosts", "")]
	int _extraTurnBoosts;

	[InspectorValue("_shieldBoosts", "")]
	int _shieldBoosts;

	[InspectorValue("_diamonds", "")]
	int _diamonds;

	public TweakAutoRegister _TweakAutoRegister;

	public SaleItemData()
	{
		
	}

	/// <summary>
	/// Only this constructor creates the TweakAutoRegister; the parameterless one used by
	/// FromString leaves it null.
	/// </summary>
	public SaleItemData(string bundleName)
	{
		_TweakAutoRegister = new TweakAutoRegister(this, "SaleItems", bundleName);
	}
	public bool Active
	{
		// The expiry is midnight at the start of the stored day, compared with local time, so a
		// bundle stops being active as soon as that day begins.
		get { return _active && ExpiryDate > DateTime.Now; }
	}

	public string Icon
	{
		get { return _iconToUse; }
	}

	public string NameKey
	{
		get { return _bundleNameKey; }
	}


	public DateTime ExpiryDate
	{
		get { return new DateTime(_expiryDate[2], _expiryDate[1], _expiryDate[0]); }
	}

	public TimeSpan TimeRemaining
	{
		// Same date as ExpiryDate; the span turns negative once that midnight has passed.
		get { return new DateTime(_expiryDate[2], _expiryDate[1], _expiryDate[0]) - DateTime.Now; }
	}

	public int Price
	{
		get { return _bundlePrice; }
	}

	public InGameCurrencyItemData.Type CurrencyType
	{
		get { return _currencyType; }
	}

	public bool UsesRealCurrency
	{
		get { return _realCurrencyID != RealCurrency.None; }
	}

	public RealCurrency RealCurrencyID
	{
		get { return _realCurrencyID; }
	}

	public int HammerBoosts
	{
		get { return _hammerBoosts; }
	}

	public int ShuffleBoosts
	{
		get { return _shuffleBoosts; }
	}

	public int TeleportBoosts
	{
		get { return _teleportBoosts; }
	}

	public int RainbowBoosts
	{
		get { return _rainbowBoosts; }
	}

	public int ExtraTurnBoosts
	{
		get { return _extraTurnBoosts; }
	}

	public int AirDropBoosts
	{
		get { return _airDropBoosts; }
	}

	public int ShieldBoosts
	{
		get { return _shieldBoosts; }
	}

	public int Diamonds
	{
		get { return _diamonds; }
	}

	public int NumberOfBoostsinPack
	{
		// Sums the seven boost counts; diamonds are not included.
		get { return _hammerBoosts + _shuffleBoosts + _teleportBoosts + _rainbowBoosts + _extraTurnBoosts + _airDropBoosts + _shieldBoosts; }
	}

	public Dictionary<string, int> ItemMap
	{
		get
		{
			Dictionary<string, int> customItems = new Dictionary<string, int>
			{
				{"_hammerBoosts", _hammerBoosts},
				{"_shuffleBoosts", _shuffleBoosts},
				{"_teleportBoosts", _teleportBoosts},
				{"_rainbowBoosts", _rainbowBoosts},
				{"_extraTurnBoosts", _extraTurnBoosts},
				{"_airDropBoosts", _airDropBoosts},
				{"_shieldBoosts", _shieldBoosts},
				{"_diamonds", _diamonds},
			};
			// Drops zero and negative counts and returns a new dictionary on each read. The keys
			// are the field names, and SalesItemUI passes them to BoostIcon as sprite names.
			return customItems.Where(kvp => kvp.Value > 0).ToDictionary(i => i.Key, i => i.Value);
		}
	}

	string AppendBoostDescription(string boostKey, int quantity, string seperator)
	{
		// Builds the localised boost name, the multiplier text, the quantity and the separator in
		// that order; a count of zero or below adds nothing.
		if (quantity > 0)
		{
			return SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey(boostKey) +
			       SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey(
				       "BOOST_BUNDLE_QUANTITY_MULTIPLIER") + quantity + seperator;
		}
		return string.Empty;
	}

	public override string ToString()
	{
		Dictionary<string, object> boosts = new Dictionary<string, object>();
		boosts["hammerBoosts"] = _hammerBoosts;
		boosts["shuffleBoosts"] = _shuffleBoosts;
		boosts["teleportBoosts"] = _teleportBoosts;
		boosts["rainbowBoosts"] = _rainbowBoosts;
		boosts["airDropBoosts"] = _airDropBoosts;
		boosts["extraTurnBoosts"] = _extraTurnBoosts;
		boosts["shieldBoosts"] = _shieldBoosts;
		boosts["diamonds"] = _diamonds;
		boosts["bundleNameKey"] = _bundleNameKey;

		return Json.Serialize(boosts);
	}

	public static SaleItemData FromString(string serialisedSaleItem)
	{
		// Parsing through ToString accepts whichever numeric type the JSON parser returns. A
		// missing key throws KeyNotFoundException, and JSON that is not an object leaves
		// dictionary null.
		object deserializedObject = Json.Deserialize(serialisedSaleItem);
		Dictionary<string, object> dictionary = deserializedObject as Dictionary<string, object>;
		return new SaleItemData
		{
			_hammerBoosts = int.Parse(dictionary["hammerBoosts"].ToString()),
			_shuffleBoosts = int.Parse(dictionary["shuffleBoosts"].ToString()),
			_teleportBoosts = int.Parse(dictionary["teleportBoosts"].ToString()),
			_rainbowBoosts = int.Parse(dictionary["rainbowBoosts"].ToString()),
			_airDropBoosts = int.Parse(dictionary["airDropBoosts"].ToString()),
			_extraTurnBoosts = int.Parse(dictionary["extraTurnBoosts"].ToString()),
			_shieldBoosts = int.Parse(dictionary["shieldBoosts"].ToString()),
			_diamonds = int.Parse(dictionary["diamonds"].ToString()),
			_bundleNameKey = dictionary["bundleNameKey"].ToString(),
		};
	}
}
