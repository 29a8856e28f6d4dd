/// <summary>
/// Holds the tunable purchase options for one boost type: three pack sizes with their prices and
/// discount percentages, which currency pays for them, and the localisation keys for its name and
/// description. The constructor passes the instance to a TweakAutoRegister under group
/// "BoostPacks", with the boost's name as the entry. Each property carries an InspectorValue key.
/// Nothing here assigns the properties, so they keep their defaults unless filled through that
/// registration.
/// </summary>
public class IAPBoostSettings
{
	public TweakAutoRegister _TweakAutoRegister; // needed for inspector value

	public IAPBoostSettings(string boostName)
	{
		_TweakAutoRegister = new TweakAutoRegister( this, "BoostPacks", boostName );
	}

	public enum CurrencyType
	{
		DIAMONDS,
		BEANS
	}

	[InspectorValue( "smallPackQuantity", "The amount of boosts bought in the smallest pack" )]
	public int SmallPackQuantity { get; set; }

	[InspectorValue( "mediumPackQuantity", "The amount of boosts bought in the medium pack" )]
	public int MediumPackQuantity { get; set; }

	[InspectorValue( "largePackQuantity", "The amount of boosts bought in the medium pack" )]
	public int LargePackQuantity { get; set; }

	[InspectorValue( "currencyToUse", "Whether to use diamonds or jellybeans" )]
	public CurrencyType CurrencyToUse { get; set; }
	
	[InspectorValue( "smallPackPrice", "The price of the smallest pack" )]
	public int SmallPackPrice { get; set; }

	[InspectorValue( "mediumPackPrice", "The price of the medium pack" )]
	public int MediumPackPrice { get; set; }

	[InspectorValue( "largePackPrice", "The price of the medium pack" )]
	public int LargePackPrice { get; set; }
	
	[InspectorValue( "mediumDiscountPercent", "The % discount of the medium pack" )]
	public int MediumDiscountPercent { get; set; }

	[InspectorValue( "largeDiscountPercent", "The % discount of the large pack" )]
	public int LargeDiscountPercent { get; set; }
	
	[InspectorValue( "descriptionKey", "The boosts description key" )]
	public string DescriptionKey { get; set; }

	[InspectorValue( "nameKey", "The boosts name key" )]
	public string NameKey { get; set; }
}
