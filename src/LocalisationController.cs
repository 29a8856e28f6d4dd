/*
 * Keeps a key-to-string dictionary for one language and serves lookups through a singleton
 * instance. ApplyTweakData picks the tweak data id to register under: the player's full locale,
 * then the language code, then any id starting with the language code, then "en". Get and Keys are
 * static shortcuts onto the instance, and HasLoaded follows OnAwake and OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LocalisationController : SelfInstantiatingSingleton<LocalisationController>, ISelfInstantiatingSingleton {
	
	public TweakAutoRegister _TweakAutoRegister;
	
	public static bool HasLoaded { get; set; }

	// a dictionary of all the localised strings we can return for the current language we are translating into
	[InspectorValue("LocalisedStrings", "Our Localisation Dictionary")]
	public Dictionary<string, string> LocalisedStrings { get; private set; }

	public LocalisationController() {
		LocalisedStrings = new Dictionary<string, string>();
        LocalisedStrings["EMPTY_STRING"] = string.Empty;
    }

	public void Clear() {
		LocalisedStrings.Clear();
		// Re-adds EMPTY_STRING after clearing so that key still resolves, just as it does after
		// construction.
		LocalisedStrings["EMPTY_STRING"] = string.Empty;
	}

	public void ApplyTweakData() {
		string languageCode = string.Empty;

		// Each candidate id is registered only if tweak data for "LocalisationController" exists,
		// so the first available one wins.
		if(Application.isPlaying && PlayerData.Instance != null) {
			// full locale
			if(TweakSystem.Instance.DataIsAvailableForObject(PlayerData.Instance.PlayerLocale, "LocalisationController")) {
				_TweakAutoRegister = new TweakAutoRegister(this, "LocalisationController", PlayerData.Instance.PlayerLocale);
			}
			// language code
			else if(TweakSystem.Instance.DataIsAvailableForObject(PlayerData.Instance.LanguageCode, "LocalisationController")) {
				_TweakAutoRegister = new TweakAutoRegister(this, "LocalisationController", PlayerData.Instance.LanguageCode);
			}
			// any id starting with the language code
			else {
				string matchedId;
				// The pattern is the language code plus "*", so "fr" gives "fr*", and it is used
				// only if TryGetUniqueIDMatching reports a match.
				if(TweakSystem.Instance.TryGetUniqueIDMatching(string.Format("{0}*", PlayerData.Instance.LanguageCode), "LocalisationController", out matchedId)) {
					_TweakAutoRegister = new TweakAutoRegister(this, "LocalisationController", matchedId);
				}
				else {
					// If the locale, the code and the prefix all fail, "en" is registered without
					// checking that its data exists.
					_TweakAutoRegister = new TweakAutoRegister(this, "LocalisationController", "en");
				}
			}
		}
		else if(!string.IsNullOrEmpty(languageCode)) {
			_TweakAutoRegister = new TweakAutoRegister(this, "LocalisationController", languageCode);
		}
	}

	public void OnAwake() {
		HasLoaded = true;
	}

	public void OnDestroy() {
		HasLoaded = false;
	}

    private void TweakRegister() {
    }

	public string GetStringForKey(string stringKey) {
		if (LocalisedStrings.ContainsKey(stringKey)) {
			return (string)LocalisedStrings[stringKey].Clone();
		}
		else {
			Debug.LogError("LocalisationLanguage ERROR - no localisation value for key " + stringKey);
			// A missing key logs an error and returns null instead of throwing, so callers of Get
			// must handle null.
			return null;
		}
	}

	public static List<string> Keys() {
		// ToList returns a new list, so callers can change it without altering the dictionary.
		return SelfInstantiatingSingleton<LocalisationController>.Instance.LocalisedStrings.Keys.ToList<string>();
	}

	public static string Get(string stringKey) {
		return SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey(stringKey);
	}
}
