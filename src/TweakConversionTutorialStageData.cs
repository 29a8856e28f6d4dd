/*
 * Turns an inspector value, expected to be a Dictionary<string, object>, into a TutorialStageData
 * by passing it to the constructor.
 */
using System.Collections.Generic;

using UnityEngine;

[InspectorConversionClass (typeof(TutorialStageData))]
public class TweakConversionTutorialStageData
{

    public static object Convert (object value, System.Type type)
    {
        return new TutorialStageData ((Dictionary <string, object>)value);
    }
}
