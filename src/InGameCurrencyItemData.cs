/// <summary>
/// Tunable price data for one in-game item bought with game currency, registered under group
/// "CurrencyPurchaseData" with the item's name. CurrencyToUse picks the player's soft-currency bank
/// only for Soft; Hard and Count both resolve to the hard-currency bank.
/// </summary>
public class InGameCurrencyItemData
{
	public TweakAutoRegister _tweakAutoRegister;
	public InGameCurrencyItemData( string item )
	{
		_tweakAutoRegister = new TweakAutoRegister( this, "CurrencyPurchaseData", item );
	}

	[InspectorValue( "Currency", "Currency" )]
	public Type CurrencyType { get; set; }

	[InspectorValue( "Amount", "Amount" )]
	public int Amount { get; private set; }

	[InspectorValue( "DescriptionKey", "Description localisation key" )]
	public string DescriptionKey { get; private set; }

	public Currency CurrencyToUse
	{
		get
		{
			return CurrencyType == Type.Soft ? SingletonBehaviour<PlayerData>.Instance.Bank.SoftCurrency : SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency;
		}
	}

	public enum Type
	{
		Soft,
		Hard,
		Count
	}
}
