/// <summary>
/// Empty SceneChangeData subtype with no members; only its type carries meaning.
/// </summary>
public class FromBootstrapExchangeData : SceneChangeData
{
}
