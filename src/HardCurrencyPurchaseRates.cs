/*
 * Holds the hard-currency amounts of the five store packs, from Small up to ExtraExtraLarge, with
 * a best-value and a most-popular flag for each and a switch for the offer wall. Every value sits
 * in a property with a private setter, so other classes only read it. Construction ties the object
 * to its tweak entry, and Dispose lets that tie go.
 */
using System;

/// <summary>
/// How much hard currency each store pack gives, and which packs are flagged best value or most
/// popular (tweak data "Settings" / "HardCurrencyPurchaseRates"). Dispose when the shop closes.
/// </summary>
public class HardCurrencyPurchaseRates : IDisposable
{
	[InspectorValue("Small", "Hard currency in the small pack")]
	public float Small { get; private set; } = 50f;

	[InspectorValue("Medium", "Hard currency in the medium pack")]
	public float Medium { get; private set; } = 110f;

	[InspectorValue("Large", "Hard currency in the large pack")]
	public float Large { get; private set; } = 240f;

	[InspectorValue("ExtraLarge", "Hard currency in the extra large pack")]
	public float ExtraLarge { get; private set; } = 650f;

	[InspectorValue("ExtraExtraLarge", "Hard currency in the extra extra large pack")]
	public float ExtraExtraLarge { get; private set; } = 1400f;

	/// <summary>
	/// These flags and ShowOfferWall have no initialiser, so they start false.
	/// </summary>
	[InspectorValue("Small_BestValue", "")] public bool Small_BestValue { get; private set; }
	[InspectorValue("Medium_BestValue", "")] public bool Medium_BestValue { get; private set; }
	[InspectorValue("Large_BestValue", "")] public bool Large_BestValue { get; private set; }
	[InspectorValue("ExtraLarge_BestValue", "")] public bool ExtraLarge_BestValue { get; private set; }
	[InspectorValue("ExtraExtraLarge_BestValue", "")] public bool ExtraExtraLarge_BestValue { get; private set; }

	[InspectorValue("Small_MostPopular", "")] public bool Small_MostPopular { get; private set; }
	[InspectorValue("Medium_MostPopular", "")] public bool Medium_MostPopular { get; private set; }
	[InspectorValue("Large_MostPopular", "")] public bool Large_MostPopular { get; private set; }
	[InspectorValue("ExtraLarge_MostPopular", "")] public bool ExtraLarge_MostPopular { get; private set; }
	[InspectorValue("ExtraExtraLarge_MostPopular", "")] public bool ExtraExtraLarge_MostPopular { get; private set; }

	[InspectorValue("ShowOfferWall", "Offer the free-currency offer wall in the shop")]
	public bool ShowOfferWall { get; private set; }

	private TweakAutoRegister _tweakAutoRegister;

	public HardCurrencyPurchaseRates()
	{
		// Property initialisers run before this body, so the defaults above are in place before
		// the register is created with this object.
		_tweakAutoRegister = new TweakAutoRegister(this, "Settings", "HardCurrencyPurchaseRates");
	}

	public void Dispose()
	{
		// The null check and the reset of the field make a second Dispose do nothing.
		if (_tweakAutoRegister != null)
		{
			_tweakAutoRegister.Dispose();
			_tweakAutoRegister = null;
		}
	}
}
