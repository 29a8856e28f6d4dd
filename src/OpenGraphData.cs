/*
 * Maps asset names to ids held in a dictionary that TweakAutoRegister fills. GetOpenGraphID
 * returns an empty string for unknown names.
 */
using UnityEngine;
using System.Collections.Generic;

public class OpenGraphData
{
    public TweakAutoRegister _tweakAutoRegister;

    [InspectorValue("_openGraphData", "Dictionary of asset names to Facebook object URL IDs")]
    Dictionary<string, string> _openGraphData;

    public OpenGraphData()
    {
        _tweakAutoRegister = new TweakAutoRegister(this, "OpenGraphData", "Data");
    }

    public string GetOpenGraphID(string openGraphObject)
    {
        if (!_openGraphData.ContainsKey(openGraphObject))
        {
            return string.Empty;
        }

        return _openGraphData[openGraphObject];
    }
}
