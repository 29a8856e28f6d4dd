using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public static class CurrencyUtils {

    /// <summary>
    /// Holds only successful lookups, so a code with no match rescans every culture on each call.
    /// </summary>
    private static Dictionary<string, CultureInfo> _isoSymbolToACultureInfo = new Dictionary<string, CultureInfo>();

    /// <summary>
    /// FormatCurrency formats a number into a currency.
    /// 
    ///    Unity has a limited knowledge of different cultures. This will help not only pick up different countries' 
    ///    formats, but also different languages that cover several different countries. For example we have
    ///    localized PT, but both Portugal and Brazil use PT.
    /// 
    /// https://msdn.microsoft.com/en-us/library/8kb3ddd4(v=vs.110).aspx
    /// 
    /// https://developer.apple.com/library/mac/documentation/WinDevices/Conceptual/BPInternational/InternationalizingYourCode/InternationalizingYourCode.html#//apple_ref/doc/uid/20000224-DontLinkElementID_8
    /// </summary>
    public static string FormatCurrency(double price, string isoCurrencySymbol){

        // Pick the player's culture so we are formatting currency appropriately
        CultureInfo culture = LocalisationUtils.GetPlayerCulture();

        // Only the symbol is borrowed; separators and placement stay the player's, e.g. 1234.5 in
        // USD for a de-DE player gives "1.234,50 $".
        CultureInfo thisCulturesProviderOfCurrency = GetCultureFromCurrency(isoCurrencySymbol);

        // An unknown code is shown as-is, e.g. "XYZ" in place of a symbol.
        if (thisCulturesProviderOfCurrency == null)
        {
            // We don't know how to provide this currency symbol, and so 
            // we'll rely on Unity's internal culture to create the correct format.
            culture.NumberFormat.CurrencySymbol = isoCurrencySymbol;
        }
        else
        {
            // Apply that culture's currency symbol.
            culture.NumberFormat.CurrencySymbol = thisCulturesProviderOfCurrency.NumberFormat.CurrencySymbol;
        }

        // {0:C} is the format code for currency.
        string cultureApplied = string.Format(culture, "{0:C}", price);

        return cultureApplied;
    }

    private static CultureInfo GetCultureFromCurrency(string isoCurrencySymbol) {

        // Check if we've already got it in our cache.
        if (_isoSymbolToACultureInfo.ContainsKey(isoCurrencySymbol)) {
            return _isoSymbolToACultureInfo[isoCurrencySymbol];
        }

        CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
        foreach (CultureInfo ci in cultures) {

            // RegionInfo cannot be built from neutral cultures or from the invariant culture,
            // whose name is empty.
            if (ci.IsNeutralCulture || string.IsNullOrEmpty(ci.Name))
                continue;

            RegionInfo ri = new RegionInfo(ci.Name);

            // The first match in enumeration order wins, so a currency shared by several regions
            // uses that culture's symbol.
            if (ri.ISOCurrencySymbol == isoCurrencySymbol) {

                _isoSymbolToACultureInfo.Add(isoCurrencySymbol, ci);

                return ci;
            }
        }

        return null;
    }
}
