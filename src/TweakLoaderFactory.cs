/*
 * Both overloads return a TweakAndroidLoader. The second one pre-fills its TweakData and ABData
 * with the given dictionaries.
 */
using System.Collections.Generic;

public static class TweakLoaderFactory
{
    public static TweakDataLoader NewLoader( )
    {
        return new TweakAndroidLoader();
    }

    public static TweakDataLoader NewLoader( Dictionary<string,object> originalData, Dictionary <string,object> abData )
    {
        return new TweakAndroidLoader
        {
            TweakData = originalData,
            ABData = abData
        };
    }
}
