/*
 * Holds the minimum time between loading progress events, 4 seconds unless changed, and exposes it
 * read-only. When the singleton wakes, it registers itself with the tweak system.
 */
using UnityEngine;

public class AnalyticsConfig : SelfInstantiatingSingleton<AnalyticsConfig>, ISelfInstantiatingSingleton
{
    [InspectorValue("_loadingProgressMinTime", "The time between loading progress events when loading")]
    private float _loadingProgressMinTime = 4.0f;

    #region Tweakable Properties
    protected static TweakAutoRegister _tweakAutoRegister = null;
    #endregion

    #region SelfInstantiatingSingleton Functions
    public void OnAwake()
    {
        // The field is static, so each OnAwake replaces the registration held for the class.
        _tweakAutoRegister = new TweakAutoRegister(this, "Settings", "AnalyticsConfig");
    }
    public void OnDestroy()
    {
    }
    #endregion

    public float LoadingProgressMinTime { get { return _loadingProgressMinTime; } }
}
