/*
 * Persists BaseServiceRequest's cookies in PlayerPrefs under "cookies" as a JSON array of
 * per-domain records. Awake loads the stored set first and only then subscribes SaveCookies to
 * CookiesModified, so loading does not trigger a save; Ready is signalled last. Saves are deferred
 * through DefferredCallbackManager, which the Dependency attribute requires to exist.
 */
using System;
using System.Collections.Generic;
using System.Net;
using JsonFx.Json;

[Dependency(typeof(DefferredCallbackManager))]
public class CookieLoader : DependableSingleton<CookieLoader> {

	protected override void Awake() {
		base.Awake();
		LoadCookies();
		BaseServiceRequest.CookiesModified += SaveCookies;
		Ready();
	}
	
	private void LoadCookies() {
		if (!UnityEngine.PlayerPrefs.HasKey("cookies")) return;
        var json = UnityEngine.PlayerPrefs.GetString("cookies");
		DomainCookies[] loadedCookies = JsonReader.Deserialize<DomainCookies[]>(json);
		Dictionary<string, List<Cookie>> cookies = new Dictionary<string, List<Cookie>>();
		// Each cookie is rebuilt with its name taken from the dictionary key and its domain from
		// the record. The saved per-cookie name and domain fields are not used.
		foreach (var domainsCookies in loadedCookies) {
			var domain = domainsCookies.domain;
			cookies[domain] = new List<Cookie>();
			foreach (var cookDetailPair in domainsCookies.cookies) {
				var valu = cookDetailPair.Value.cookieValue;
				var path = cookDetailPair.Value.path;
				var port = cookDetailPair.Value.port;
				var version = cookDetailPair.Value.version;
				var netCookie = new Cookie(cookDetailPair.Key, valu, path, domain);
				netCookie.Port = port;
				netCookie.Version = version;
				cookies[domainsCookies.domain].Add(netCookie);
			}
		}
		BaseServiceRequest.SetCookies(cookies);
	}

	private void DoSaveCookies() {
		// An empty cookie set returns early, so the value already saved stays in place. Cookies
		// are keyed by name within each domain, so two cookies with the same name on one host make
		// Dictionary.Add throw.
		if (BaseServiceRequest.Cookies.Count == 0) return;
		DomainCookies[] cookiesToSave = new DomainCookies[BaseServiceRequest.Cookies.Count];
		int i = 0;
		foreach (var cookieDomain in BaseServiceRequest.Cookies) {
			cookiesToSave[i] = new DomainCookies();
			cookiesToSave[i].domain = cookieDomain.Key;
			cookiesToSave[i].cookies = new Dictionary<string, DomainCookie>();
			foreach (var cookieDomain2 in cookieDomain.Value) {
				var cookie = new CookieLoader.DomainCookie();
				cookie.name = cookieDomain2.Name;
				cookie.cookieValue = cookieDomain2.Value;
				cookie.port = cookieDomain2.Port;
				cookie.version = cookieDomain2.Version;
				cookie.domain = cookieDomain2.Domain;
				cookie.path = cookieDomain2.Path;
				cookiesToSave[i].cookies.Add(cookieDomain2.Name, cookie);
			}
			i++;
		}

        var set = JsonWriter.Serialize(cookiesToSave);
		UnityEngine.PlayerPrefs.SetString("cookies", set);
		UnityEngine.PlayerPrefs.Save();
	}

	private void SaveCookies() {
		SingletonBehaviour<DefferredCallbackManager>.Instance.AddCallback(() => DoSaveCookies());
	}
	
	[Serializable]
	private class DomainCookies {
		public string domain;
		public Dictionary<string, DomainCookie> cookies;
	}

	[Serializable]
	private class DomainCookie {
		public string name;
		public string cookieValue;
		public string path;
		public int version;
		public string port;
		public string domain;
	}
}
