/// <summary>
/// Data handed from one scene to the next through SceneLoader.DownloadAndLoadScene; the new scene
/// reads it from SceneLoader.LastLoadedSceneChangeData. Subclasses carry the payload.
/// </summary>
public abstract class SceneChangeData
{
}
