using Fabric.Core;
using SimpleJSON;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class TweakService
{
    public static Dictionary<string, object> _NewABData = null;

    public static bool ReceivedABData(object newObj, string gameVersion, string outputPath)
    {
        return WriteABDataToDisc(newObj, gameVersion, outputPath);
    }

    /// <summary>
    /// Returns true only when a file was written.
    /// </summary>
    static bool WriteABDataToDisc(object newObj, string gameVersion, string outputPath)
    {
        // If the new response has the same state key as the old, do nothing since the data will be effectively the same
        var existingState = string.Empty as object;
        
        // AB Data is moved to ZipFile by installer, so the old file might not exist.
        if(File.Exists(TweakSystem.Instance.ABDataFile(gameVersion)))
        {
            var existingData = File.ReadAllText(TweakSystem.Instance.ABDataFile(gameVersion));
            var existingParsed = MiniJSON.Json.Deserialize(existingData);
            var existingMap = existingParsed as Dictionary<string, object>;
            // If the key is absent, TryGetValue sets existingState to null.
            if (existingMap != null)
                existingMap.TryGetValue("stateKey", out existingState);          
        }


        var newState = string.Empty as object;

        var newMap = newObj as Dictionary<string, object>;
        // newObj must be a string-keyed dictionary, or newMap is null and this throws.
        newMap.TryGetValue("stateKey", out newState);
        // String equality compares values. A missing key on both sides counts as equal, so nothing
        // is written.
        if ((string)newState == (string)existingState)
        {
            return false;
        }
        
        string abData = MiniJSON.Json.Serialize(newMap);
        // Make sure folder exists
        if (!Directory.Exists(Path.GetDirectoryName(outputPath)))
            Directory.CreateDirectory(Path.GetDirectoryName(outputPath));

        // Overwrite old file
        File.WriteAllText(outputPath, abData);
        return true;
    }
}
