/// <summary>
/// Holds the tunable store settings read by IAPManager. They cover the boost pack quantities for
/// each boost kind, the emergency extra-turns grant, the store product IDs for five hard-currency
/// packs and five sales packs, and the fallback currency and locale codes for Facebook purchases.
/// The constructor registers the instance with a TweakAutoRegister under group "IAPManager" and
/// entry "IAPData", and the _TweakAutoRegister field keeps that registration referenced. Each
/// property carries an InspectorValue key, and nothing shown assigns them directly.
/// IAPManager.MapPurchaseTypeToID calls ToLower on every product ID string, so each must be set
/// before purchases or product requests happen.
/// </summary>
public class IAPManagerSettings
{
	public TweakAutoRegister _TweakAutoRegister;  // need to keep so inspector values work
	
	public IAPManagerSettings()
	{
		_TweakAutoRegister = new TweakAutoRegister( this, "IAPManager", "IAPData" );
	}
	
	[InspectorValue( "ExtraTimeBoostPackQuantity", "The amount of boosts received in the extra time boost pack" )]
	public int ExtraTimeBoostPackQuantity { get; set; }

	[InspectorValue( "ExtraTurnBoostPackQuantity", "The amount of boosts received in the extra turns boost pack" )]
	public int ExtraTurnBoostPackQuantity { get; set; }

	[InspectorValue( "EmergencyExtraTurnsQuantity", "The amount of turns the player is given if they run out of turns at the same time as losing the game some other way" )]
	public int EmergencyExtraTurnsQuantity { get; set; }

	[InspectorValue( "SuperGemsBoostPackQuantity", "The amount of boosts received in the super gems boost pack" )]
	public int SuperGemsBoostPackQuantity { get; set; }

	[InspectorValue( "ShieldBoostPackQuantity", "The amount of shield deflects received in the shield boost pack" )]
	public int ShieldBoostPackQuantity { get; set; }

	[InspectorValue( "LockTileBoostPackQuantity", "The amount of turns received in the lock tile boost pack" )]
	public int LockTileBoostPackQuantity { get; set; }
	
	[InspectorValue( "TeleportBoostPackQuantity", "The amount of boosts received in the teleport boost pack" )]
	public int TeleportBoostPackQuantity { get; set; }
	
	[InspectorValue( "ShuffleBoostPackQuantity", "The amount of boosts receved in the shuffle boost pack" )]
	public int ShuffleBoostPackQuantity { get; set; }

	[InspectorValue( "StopTimeBoostPackQuantity", "The amount of boosts received in the stop time boost pack" )]
	public int StopTimeBoostPackQuantity { get; set; }

	[InspectorValue( "HardCurrencyS", "The product ID for an small pack of Hard currency" )]
	public string HardCurrencyS { get; set; }

	[InspectorValue( "HardCurrencyM", "The product ID for an medium pack of Hard currency" )]
	public string HardCurrencyM { get; set; }

	[InspectorValue( "HardCurrencyL", "The product ID for an large pack of Hard currency" )]
	public string HardCurrencyL { get; set; }

	[InspectorValue( "HardCurrencyXL", "The product ID for an extra large pack of Hard currency" )]
	public string HardCurrencyXL { get; set; }

	[InspectorValue( "HardCurrencyXXL", "The product ID for an extra extra large pack of Hard currency" )]
	public string HardCurrencyXXL { get; set; }

	[InspectorValue( "SalesPack1", "" )]
	public string SalesPack1 { get; set; }

	[InspectorValue( "SalesPack2", "" )]
	public string SalesPack2 { get; set; }

	[InspectorValue( "SalesPack3", "" )]
	public string SalesPack3 { get; set; }

	[InspectorValue( "SalesPack4", "" )]
	public string SalesPack4 { get; set; }

	[InspectorValue( "SalesPack5", "" )]
	public string SalesPack5 { get; set; }

	[InspectorValue( "DefaultFaceBookCurrency", "The default currency code for the facebook purchases (used if they dont have the info in their me data)" )]
	public string DefaultFaceBookCurrency { get; set; }

	[InspectorValue( "DefaultFaceBookLocale", "The default locale code for the facebook purchases (used if they dont have the info in their me data)" )]
	public string DefaultFaceBookLocale { get; set; }
}
