/// <summary>
/// Holds the tunable currency constants: the hard-to-soft exchange rate and each currency's
/// starting balance. They are registered under group "CurrencyPurchaseData" as entry "Constants",
/// and nothing shown assigns them directly.
/// </summary>
public class Numeric
{
	public TweakAutoRegister _tweakAutoRegister;
	public Numeric()
	{
		_tweakAutoRegister = new TweakAutoRegister( this, "CurrencyPurchaseData", "Constants" );
	}

	[InspectorValue( "HardCurrencyToSoftCurrencyRate", "Hard Currency To Soft Currency Rate" )]
	public float HardCurrencyToSoftCurrencyRate { get; private set; }

	[InspectorValue( "InitialHardCurrency", "Initial Hard Currency" )]
	public int InitialHardCurrency { get; private set; }

	[InspectorValue( "InitialSoftCurrency", "Initial Soft Currency" )]
	public int InitialSoftCurrency { get; private set; }
}
