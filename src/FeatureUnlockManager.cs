using System.Collections.Generic;
using Match3;

/// <summary>
/// Tweakable unlock data (tweak data "Settings" / "FeatureUnlock"): how far the map is open, the
/// hard currency rewards, and the level whose completion unlocks each boost.
/// </summary>
public class FeatureUnlockManager : SelfInstantiatingSingleton<FeatureUnlockManager>, ISelfInstantiatingSingleton
{
	[InspectorValue("HighestUnlockedMapArea", "Index of the last map area players can reach")]
	public int HighestUnlockedMapArea { get; private set; } = 0;

	[InspectorValue("RewardHardCurrencyAmount", "Hard currency given for connecting to Facebook")]
	public int RewardHardCurrencyAmount { get; private set; } = 0;

	[InspectorValue("RewardHardCurrencyForInvitesAmount", "Hard currency given per accepted invite")]
	public int RewardHardCurrencyForInvitesAmount { get; private set; } = 0;

	[InspectorValue("ShowShieldPurchaseBeforeBoss", "Offer the shield before a boss level")]
	public bool ShowShieldPurchaseBeforeBoss { get; private set; } = false;

	[InspectorValue("BoostUnlockLevels", "Boost to the level whose completion unlocks it")]
	public Dictionary<BoostType, string> BoostUnlockLevels { get; private set; } = new Dictionary<BoostType, string>();

	protected TweakAutoRegister _tweakAutoRegister;

	public void OnAwake()
	{
		_tweakAutoRegister = new TweakAutoRegister(this, "Settings", "FeatureUnlock");
	}

	public void OnDestroy()
	{
		if (_tweakAutoRegister != null)
		{
			_tweakAutoRegister.Dispose();
		}
	}
}
