/*
 * Coroutine that fetches Config/LoadingText.txt from the streaming assets folder with WWW and
 * parses it as a JSON object of arrays. It then hands OnComplete a map from each key to its
 * strings. OnComplete starts as a no-op, so callers can attach handlers with +=.
 */
using MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LoadingTextLoader
{
  public Action<Dictionary<string, List<string>>> OnComplete = (Action<Dictionary<string, List<string>>>) (a => {});

  public IEnumerator Process()
  {
    Dictionary<string, List<string>> loadingMessages = new Dictionary<string, List<string>>();
    string configFile = string.Format("{0}/Config/LoadingText.txt", this.ConfigPath());
    Debug.LogFormat("Config Path : {0}", Debug.Color.cyan, new object[1]{ configFile });
    WWW www = new WWW(configFile);
    yield return www;
    string json = www.text;
    // The top level must be a JSON object, and each value must be an array (cast below). Otherwise
    // the casts throw and OnComplete is never invoked.
    Dictionary<string, object> deserializedData = (Dictionary<string, object>) Json.Deserialize(json);
    using (Dictionary<string, object>.Enumerator enumerator = deserializedData.GetEnumerator())
    {
      while (enumerator.MoveNext())
      {
        KeyValuePair<string, object> current = enumerator.Current;
        List<object> objectList = (List<object>) current.Value;
        // OfType keeps only string entries, e.g. {"en":["Tip",3]} yields en → ["Tip"].
        loadingMessages.Add(current.Key, Enumerable.ToList<string>(Enumerable.OfType<string>((IEnumerable) objectList)));
      }
    }
    OnComplete.Invoke(loadingMessages);
  }

  private string ConfigPath()
  {
    return Application.streamingAssetsPath;
  }
}
