using System.Linq;

/// <summary>
/// The current sale (tweak data "SaleItems" / "SaleInfo"): its id, the level that opens the sales
/// shop, and how many of its bundles are on offer.
/// </summary>
public class SaleInfo
{
	[InspectorValue("_saleId", "Id of the current sale, prefixed to its purchases' transaction ids")]
	private string _saleId = string.Empty;

	[InspectorValue("_levelToUnlockSalesShop", "Level whose completion opens the sales shop")]
	private string _levelToUnlockSalesShop = string.Empty;

	protected TweakAutoRegister _tweakAutoRegister;

	public SaleInfo()
	{
		_tweakAutoRegister = new TweakAutoRegister(this, "SaleItems", "SaleInfo");
	}

	public string SaleId
	{
		get { return _saleId; }
	}

	public string LevelToUnlockSalesShop
	{
		get { return _levelToUnlockSalesShop; }
	}

	/// <summary>
	/// Bundles of the sale that are on offer now.
	/// </summary>
	public int NumberOfUnseenSales
	{
		get { return SelfInstantiatingSingleton<SaleScreenManager>.Instance.SaleItemDataList.Count(bundle => bundle.Active); }
	}

	public bool HasNewSales
	{
		get { return NumberOfUnseenSales > 0; }
	}
}
