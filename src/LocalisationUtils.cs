using System.Globalization;

public static class LocalisationUtils
{
    /// <summary>
    /// The culture of the device's locale (e.g. "en_GB"), used to write numbers, prices and dates
    /// for the player. A new instance each call, so a caller may change its number format.
    /// </summary>
    public static CultureInfo GetPlayerCulture()
    {
        return new CultureInfo(PlayerData.Instance.PlayerLocale.Replace('_', '-'));
    }
}
