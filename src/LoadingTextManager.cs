/*
 * Singleton that holds loading tips per language. Load runs the loader coroutine on
 * DefferredCallbackManager, which stores the result and then calls the caller's callback.
 * ApplyLoadingTextForLanguage copies one language's tips into LocalisationController's strings
 * under numbered keys. It needs Load to have completed first, because the dictionary is null until
 * then.
 */
using System;
using System.Collections.Generic;

public class LoadingTextManager : SelfInstantiatingSingleton<LoadingTextManager>, ISelfInstantiatingSingleton
{
  private Dictionary<string, List<string>> _localisedLoadingText;

  public void OnAwake()
  {
  }

  public void OnDestroy()
  {
  }

  public void Load(Action onComplete)
  {
    LoadingTextLoader loader = new LoadingTextLoader();
    loader.OnComplete += new Action<Dictionary<string, List<string>>>(this.LoadingTextLoaded);
    // Handlers run in the order they were added, so the text is stored before onComplete fires.
    loader.OnComplete += (Action<Dictionary<string, List<string>>>) (o => onComplete());
    SingletonBehaviour<DefferredCallbackManager>.Instance.StartCoroutine(loader.Process());
  }

  private void LoadingTextLoaded(Dictionary<string, List<string>> loadingText)
  {
    this._localisedLoadingText = loadingText;
  }

  public void ApplyLoadingTextForLanguage(string languageCode)
  {
    // An empty code, or a language with no entry, falls back to "en".
    if (string.IsNullOrEmpty(languageCode) || !this._localisedLoadingText.ContainsKey(languageCode))
      languageCode = "en";
    int tipIndex = 0;
    foreach (string tip in this._localisedLoadingText[languageCode])
    {
      // Keys are two-digit indexes: the first tip becomes LOADING_SCREEN_RANDOM_TEXT_00 and the
      // eleventh becomes _10.
      SelfInstantiatingSingleton<LocalisationController>.Instance.LocalisedStrings[string.Format("LOADING_SCREEN_RANDOM_TEXT_{0:00}", tipIndex++)] = tip;
    }
  }
}
