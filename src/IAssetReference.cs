/// <summary>
/// The untyped face of AssetReference&lt;T&gt;, used by AssetBundleManager's fake download delay.
/// </summary>
public interface IAssetReference
{
    void FakeAssetDownloadComplete();
}
