using System;
using System.Collections.Generic;

/// <summary>
/// What each soft currency pack costs in hard currency (tweak data "Settings" /
/// "SoftCurrencyPurchaseRates", member "_rates": {"Small": {"HardCurrency": n, "SoftCurrency": n},
/// ...}). A size missing from the data costs nothing and gives nothing.
/// </summary>
public class SoftCurrencyPurchaseRates : IDisposable
{
	public enum ConvertSize
	{
		Small,
		Medium,
		Large,
		ExtraLarge
	}

	public class ConversionRate
	{
		public int HardCurrency;
		public int SoftCurrency;
	}

	[InspectorValue("Rates", "Hard currency price and soft currency amount of each pack")]
	private Dictionary<ConvertSize, ConversionRate> _rates = new Dictionary<ConvertSize, ConversionRate>();

	private TweakAutoRegister _tweakAutoRegister;

	public SoftCurrencyPurchaseRates()
	{
		_tweakAutoRegister = new TweakAutoRegister(this, "Settings", "SoftCurrencyPurchaseRates");
	}

	public ConversionRate GetConversionRate(ConvertSize size)
	{
		ConversionRate rate;
		if (_rates != null && _rates.TryGetValue(size, out rate) && rate != null)
		{
			return rate;
		}
		return new ConversionRate();
	}

	public void Dispose()
	{
		if (_tweakAutoRegister != null)
		{
			_tweakAutoRegister.Dispose();
			_tweakAutoRegister = null;
		}
	}
}
