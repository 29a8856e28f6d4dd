/// <summary>
/// Creates the IDataCache used by DataCacheManager, always a new MobileDataCache.
/// </summary>
public class DataCacheFactory {
    public static IDataCache NewDataCache() {
        return new MobileDataCache();
    }
}
