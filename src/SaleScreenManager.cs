/*
 * Singleton owning the five sale bundles, each built with its own bundle name, plus a SaleInfo and
 * a flag recording whether the sale screen was shown this session. SaleItemDataList sorts the
 * bundles lazily on its first read, and HasSales reports whether any bundle is currently active.
 */
using System.Collections.Generic;
using System.Linq;

public class SaleScreenManager : SelfInstantiatingSingleton<SaleScreenManager>, ISelfInstantiatingSingleton
{
	SaleInfo _saleInfo;

	readonly List<SaleItemData> _saleItemDataList;

	public List<SaleItemData> SaleItemDataList
	{
		get
		{
			if (!_sorted)
			{
				// Puts active bundles first, with the least time remaining first. Inactive bundles
				// compare equal, and List.Sort does not keep the order of ties.
				_saleItemDataList.Sort((a, b) =>
				{
					double ms1 = a.TimeRemaining.TotalMilliseconds;
					double ms2 = b.TimeRemaining.TotalMilliseconds;

					if (!a.Active && !b.Active)
					{
						return 0;
					}
					if (!b.Active)
					{
						return -1;
					}
					if (!a.Active)
					{
						return 1;
					}
					if (ms1 < ms2)
					{
						return -1;
					}
					if (ms1 > ms2)
					{
						return 1;
					}
					return 0;
				});
				// Nothing in this class clears _sorted, so later reads return the order computed
				// on the first read, even after bundles expire.
				_sorted = true;
			}
			return _saleItemDataList;
		}
	}

	public SaleInfo SaleInfo
	{
		get { return _saleInfo; }
	}

	public bool ShownThisSession
	{
		get { return _autoShownThisSession; }
		set { _autoShownThisSession = value; }
	}

	bool _autoShownThisSession;

	public SaleScreenManager()
	{
		_saleItemDataList = new List<SaleItemData>
		{
			new SaleItemData("FeaturedBundle"),
			new SaleItemData("TopLeftBundle"),
			new SaleItemData("TopRightBundle"),
			new SaleItemData("BottomLeftBundle"),
			new SaleItemData("BottomRightBundle")
		};
		_saleInfo = new SaleInfo();
	}

	bool _sorted;

	public bool HasSales
	{
		get { return _saleItemDataList.Any(bundle => bundle.Active); }
	}

	public void OnAwake() {}

	public void OnDestroy() {}
}
