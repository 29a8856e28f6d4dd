using System.Globalization;

public static class LocalisationUtils
{
    /// <summary>
    /// The culture of the device's locale, used to write numbers, prices and dates for the player.
    /// </summary>
    public static CultureInfo GetPlayerCulture()
    {
        return CultureInfo.CurrentCulture;
    }
}
