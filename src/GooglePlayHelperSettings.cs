using UnityEngine;

// Helper class  to handle the settings from the game editor
public class GooglePlayHelperSettings
{
    // Settings from the game editor
    public TweakAutoRegister _TweakAutoRegister;

    #region Constructor
    public GooglePlayHelperSettings() {
        // Useful settings that can be updated at runtime
        _TweakAutoRegister = new TweakAutoRegister(this, "Settings", "GooglePlayHelperSettings");
    }
    #endregion

    #region Properties
    /// <summary>
    /// Indexed by area index, as used by ShowAreaAchievement; it may be null until set.
    /// </summary>
    [InspectorValue( "AreaCompleteAchievements", "The Google Play Games achievement IDs for completing Areas" )]
    public string[] AreaCompleteAchievements { get; set; }
    #endregion
}
