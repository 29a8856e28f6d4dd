/// <summary>
/// Where a profile picture is fetched from: the network or the local file cache.
/// </summary>
public enum FetchImageLocation
{
	INTERNET,
	LOCAL
}
