/// <summary>
/// Picks the first scene of play, after the bootstrap or the main menu.
/// </summary>
public static class SceneLoadingUtils
{
    /// <summary>
    /// Loads the area holding the player's current level, or the world map for the device's
    /// orientation when that area is already completed and the world map is open to the player
    /// (the last area done, or an area finished without travelling on to the next island). From
    /// the bootstrap its splash stays up (no loading screen) and the load is marked as coming from
    /// the bootstrap.
    /// </summary>
    public static void LoadIntoFirstScene(bool fromMainMenu)
    {
        MapProgressController progress = SingletonBehaviour<MapProgressController>.Instance;
        string scene = progress.CurrentMapArea;
        if (progress.HasAccessToWorldMap && progress.AreaIsCompleted(scene))
        {
            scene = SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT ? "WorldMap_Portrait" : "WorldMap_Landscape";
        }

        SceneChangeData data = fromMainMenu ? null : new FromBootstrapExchangeData();
        SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.DownloadAndLoadScene(scene, data, fromMainMenu, () => { });
    }
}
