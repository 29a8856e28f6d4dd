/*
 * Provides JSON helpers built on JsonFx. Serialize writes any object to a string, indented by
 * default. CompareSerialized treats two objects as equal when their serialized text matches.
 * ForceBlockOnCoroutine runs an enumerator to its end synchronously.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using JsonFx.Json;

public class TweakDataUtil
{
    public static string Serialize(object data, bool prettyPrint = true)
    {
        JsonWriterSettings writerSettings = JsonDataWriter.CreateSettings(true);
        writerSettings.PrettyPrint = prettyPrint;

        StringBuilder builder = new StringBuilder();
        JsonWriter writer = new JsonWriter(builder) { Settings = writerSettings };

        writer.Write(data);

        return builder.ToString();
    }

    public static bool CompareSerialized(object newData, object existingData)
    {
        string newDataString = Serialize(newData);
        string existingDataString = Serialize(existingData);

        return newDataString.CompareTo(existingDataString) == 0;
    }

    public static void ForceBlockOnCoroutine(IEnumerator coroutine)
    {
        // Yielded values are discarded, so a yielded request is not waited on.
        while (coroutine.MoveNext()) { }
    }
}
