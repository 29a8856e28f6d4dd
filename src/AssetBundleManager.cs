/*
 * Holds the bundle table built from a JSON manifest and is the entry point for loading assets.
 * LoadDependencyHierarchy fills the table, LoadAsset resolves bundle:asset paths through Resources
 * or a downloaded bundle, and Update asks each bundle to unload if unreferenced. Downloads run as
 * coroutines so completion lands on the main thread, the platform picks each bundle's source, and
 * per-name counts decide which referencer downloads a dependable singleton bundle.
 */
using UnityEngine;
using Opencoding.CommandHandlerSystem;
using System;
using System.Collections;
using System.Collections.Generic;

public class AssetBundleManager : SelfInstantiatingSingletonBehaviour<AssetBundleManager>, IEnumerable<AssetBundleInfo> {
	/// <summary>
	/// With this false, UsingAssetBundles is false on every platform, so LoadAsset goes through
	/// Resources and AssetReference takes the delayed-coroutine path.
	/// </summary>
	private const bool USE_ASSET_BUNDLES_IN_EDITOR = false;
	private const bool USE_RESOURCE_LOAD_WHEN_BUILT = false;
	
	private ThreadPriority _decompressionThreadPriority = ThreadPriority.Normal;
	
	private Dictionary<string, AssetBundleInfo> _assetBundleLookup = new Dictionary<string, AssetBundleInfo>();
	private Dictionary<string, int> _dependableSingletonReferenceCount = new Dictionary<string, int>();
	
	IEnumerator System.Collections.IEnumerable.GetEnumerator() {
		return GetEnumerator();
	}
			
	public static bool UsingAssetBundles {
		get {
			return USE_ASSET_BUNDLES_IN_EDITOR && !Application.isEditor;
		}
	}
	
	public static bool UsingCustomAssetBundles {
		get { return true; }
	}
	
	
	public bool IsAssetBundle(string assetName) {
		return _assetBundleLookup.ContainsKey(assetName);
	}
	
	public bool AllowDynamicLoading {
		get { return !UsingAssetBundles; }
	}
	
	public AssetBundleInfo GetBundleInfo(string bundleName) {
		AssetBundleInfo findResult = null;
		_assetBundleLookup.TryGetValue(bundleName, out findResult);
		return findResult;
	}
	
	public IEnumerable<AssetBundleInfo> Bundles {
		get { return _assetBundleLookup.Values; }
	}

	protected override void Awake() {
		base.Awake();
		CommandHandlers.RegisterCommandHandlers(this);
		// Kept across scene loads so the lookup and running download coroutines survive.
		DontDestroyOnLoad(gameObject);
	}
	
	/// <summary>
	/// A bundle whose last reference was removed is unloaded by the next Update rather than at the
	/// moment of removal.
	/// </summary>
	private void Update() {
		foreach(AssetBundleInfo bundleInfo in _assetBundleLookup.Values) {
			bundleInfo.UnloadIfUnreferenced();
		}
	}
	
	/// <summary>
	/// Expects a JSON object whose values are objects with name, size, contentHash, type and
	/// optional dependencies; the outer keys are ignored and a repeated name overwrites the earlier
	/// entry.
	/// </summary>
	public void LoadDependencyHierarchy(string jsonText) {
		var jsonBundleDependencies = (Dictionary<string, object>)MiniJSON.Json.Deserialize(jsonText);
		
		foreach(var jsonBundle in jsonBundleDependencies) {
			var jsonBundleInfo = (Dictionary<string, object>)jsonBundle.Value;
			
			string name = (string)jsonBundleInfo["name"];
			// MiniJSON produces long for integers, so the value is converted rather than
			// unboxed.
			int size = Convert.ToInt32(jsonBundleInfo["size"]);
			string bundleContentHash = (string)jsonBundleInfo["contentHash"];
			string type = (string)jsonBundleInfo["type"];
			
			string[] dependencies = new string[]{};
			if (jsonBundleInfo.ContainsKey("dependencies")) {
				var jsonBundleDependencyList = (List<object>)jsonBundleInfo["dependencies"];
				int i = 0;
				dependencies = new string[jsonBundleDependencyList.Count];
				// Each entry is cast to string, so a non-string dependency throws
				// InvalidCastException.
				foreach(string jsonBundleDependency in jsonBundleDependencyList) {
					dependencies[i] = jsonBundleDependency;
					++i;
				}
			}
			
			_assetBundleLookup[name] = new AssetBundleInfo(name, bundleContentHash, type, size, dependencies);
		}

		// Second pass, because a bundle may depend on one listed after it.
		foreach(AssetBundleInfo bundleInfo in _assetBundleLookup.Values) {
			bundleInfo.PostDeserailization();
		}
	}
	
	/// <summary>
	/// "ui:menus/Main" splits into bundle "ui" and asset "menus/Main"; Resources.Load gets the
	/// whole asset path, while a bundle gets only "Main" since bundles store no paths. A path with
	/// no colon or more than one throws.
	/// </summary>
	public T LoadAsset<T>(string assetPath) where T : UnityEngine.Object {
		var assetPathParts = assetPath.Split(':');
		if (assetPathParts.Length != 2) {
			throw new InvalidOperationException("Invalid asset path specified " + assetPath + ". You should specify a path in the form bundle_name:path/to/resource/directory/asset.");
		}
		
		string bundleName = assetPathParts[0];
		string assetName = assetPathParts[1];
		
		if (!UsingAssetBundles) {
			var resourceLoadObject = Resources.Load(assetName, typeof(T)) as T;
			if (resourceLoadObject == null) {
				Debug.LogWarning("The file " + assetName + " was not found in the Resources folder when using Resources.Load");
			}
			return resourceLoadObject;
		}
		
		string fileName = System.IO.Path.GetFileName(assetName);
		AssetBundleInfo bundleObjectIsFoundIn = null;
		// An unknown bundle yields null, whereas a known but undownloaded one throws.
		if (!_assetBundleLookup.TryGetValue(bundleName, out bundleObjectIsFoundIn)) {
			return null;
		}
		
		if (!bundleObjectIsFoundIn.IsDownloaded) {
			throw new InvalidOperationException("Trying to load " + fileName + " from the asset bundle " + bundleName + " which isn't downloaded");
		}
		
		return bundleObjectIsFoundIn.Load<T>(fileName);
	}
	
	public void BeginAsynchronousDownload(WWW www, Action<WWW> downloadCompleteAction) {
		if (downloadCompleteAction == null) {
			throw new InvalidOperationException("downloadCompleteAction shouldn't be null");
		}
		
		DownloadCoroutineData downloadCoroutineData = new DownloadCoroutineData {
			_DownloadCompleteAction = downloadCompleteAction,
			_www = www
		};
		
		// Started by name so StopAsynchronousDownload can stop it; the string form takes one
		// argument, hence DownloadCoroutineData.
		StartCoroutine("AsynchronousDownloadCoroutine", downloadCoroutineData);
	}
	
	public void StopAsynchronousDownload() {
		// Stops every coroutine started here under that name, so all downloads in flight stop and
		// none of their completion actions run.
		StopCoroutine("AsynchronousDownloadCoroutine");
	}
	
	[CommandHandler(Name = "DownloadPriority", Description = "Set Download Thread Priority (low, normal, high)")]
	private void SetDecompressionThreadPriority(string priority = "normal") {
		// Matching is case-insensitive and any unrecognised text falls back to Normal; the value
		// applies to downloads whose coroutine starts afterwards.
		switch (priority.ToLower()) {
			case "low":
				_decompressionThreadPriority = ThreadPriority.Low;
			break;
			
			case "high":
				_decompressionThreadPriority = ThreadPriority.High;
			break;
			
			default:
				_decompressionThreadPriority = ThreadPriority.Normal;
			break;
		}
	}
	
	private class DownloadCoroutineData {
		public WWW _www;
		public Action<WWW> _DownloadCompleteAction;
	}
	
	private IEnumerator AsynchronousDownloadCoroutine(DownloadCoroutineData downloadCoroutineData) {
		WWW www = downloadCoroutineData._www;
		www.threadPriority = _decompressionThreadPriority;
		
		// Yielding the WWW resumes once the request is done, so the completion action runs on the
		// main thread.
		yield return www;
		
		downloadCoroutineData._DownloadCompleteAction(www);
	}
	
	public static WWW GetBundleDownloaderForPlatform(AssetBundleInfo assetBundleInfo) {
		string fileName = string.Format("{0}.unity3d", assetBundleInfo.BundleContentHash);
		
		switch(Application.platform) {
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				string unifiedAssetBundlePath = string.Format("{0}/AssetBundles/{1}", Application.dataPath, fileName);
				string shardedPath = GetShardedUrl(unifiedAssetBundlePath);
				// The build ID is the cache version, so a new build fetches again while the same
				// build reuses the cached copy.
				return WWW.LoadFromCacheOrDownload(shardedPath, SelfInstantiatingSingletonBehaviour<VersionNumber>.Instance.VersionInfo.BuildID);
				
			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.WindowsEditor:
				return new WWW("file://" + Application.dataPath + "/../Builds/WebPlayer/" + fileName);

			case RuntimePlatform.OSXPlayer:
				return new WWW("file://" + Application.dataPath + "/../" + fileName);
			
			case RuntimePlatform.IPhonePlayer:
				// A cached file of the right size is read locally; otherwise the bundle comes from
				// the configured remote URL.
				if (IsCachedAssetBundleValid(assetBundleInfo)) {
					return new WWW("file://" + assetBundleInfo.CachedAssetBundlePath);
				}
				else {
					return new WWW(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetAssetBundleURL() + fileName);
				}
			
			case RuntimePlatform.PS3:
			case RuntimePlatform.XBOX360:
			case RuntimePlatform.Android:
			default:
				throw new UnityException("Unhandled runtime platform " + Application.platform);
		}
	}
	
	private static string GetShardedUrl(string url) {
		string[] defaultHosts = new string[]{
			"https://cdn-a.example",
			"https://cdn-b.example",
			"https://cdn-c.example"
		};
		
		string[] cloudfrontHosts = new string[]{
			"https://cdn-d.example",
			"https://cdn-e.example",
			"https://cdn-f.example",
			"https://cdn-g.example",
			"https://cdn-h.example",
			"https://cdn-i.example"
		};

		Dictionary<string, string[]> urlToHosts = new Dictionary<string, string[]>() {
			{ "https://bundle-origin.example/canvas", defaultHosts },
			{ cloudfrontHosts[0], cloudfrontHosts }
		};
		
		foreach (KeyValuePair<string, string[]> urlToHost in urlToHosts) {
			string hostToReplace = urlToHost.Key;
			if (!url.StartsWith(hostToReplace)) {
				continue;
			}
			string[] availableHosts = urlToHost.Value;
			// The URL's hash modulo the host count picks the mirror, so one URL maps to one host
			// within a run. The second entry's key is its own first host, so URLs already there
			// are spread across that set.
			string replaceHost = availableHosts[Math.Abs(url.GetHashCode()) % availableHosts.Length];
			return url.Replace(hostToReplace, replaceHost);
		}
		
		return url;
	}
	
	public static bool IsCachedAssetBundleValid(AssetBundleInfo assetBundleInfo) {
		string bundlePath = assetBundleInfo.CachedAssetBundlePath;
		// Only existence and byte length against the manifest size are checked, not content.
		return System.IO.File.Exists(bundlePath) && new System.IO.FileInfo(bundlePath).Length == assetBundleInfo.Size;
	}

	public IEnumerator<AssetBundleInfo> GetEnumerator() {
		return _assetBundleLookup.Values.GetEnumerator();
	}
	
	public void StartFakeDownloadDelay(IAssetReference assetReference, float time) {
		StartCoroutine(FakeDownloadDelay(assetReference, time));
	}
	
	/// <summary>
	/// Waits the given seconds, then has the reference load its asset, giving the Resources path
	/// the same deferred completion as a download.
	/// </summary>
	private IEnumerator FakeDownloadDelay(IAssetReference assetReference, float time) {
		yield return new WaitForSeconds(time);
		
		assetReference.FakeAssetDownloadComplete();
	}
	
	public bool ShouldDownloadAssetBundle(string bundleName) {
		// True for names never counted or counted exactly once. The first dependable-singleton
		// referencer raises the count to 1 and downloads; a second raises it to 2 and skips.
		return !_dependableSingletonReferenceCount.ContainsKey(bundleName) || _dependableSingletonReferenceCount[bundleName] == 1;
	}
	
	public void DependableSingletonReferenced(string name) {
		if (!_dependableSingletonReferenceCount.ContainsKey(name)) {
			_dependableSingletonReferenceCount.Add(name, 0);
		}
		
		_dependableSingletonReferenceCount[name]++;
	}
	
	public void DependableSingletonUnreferenced(string name) {
		// Throws when the name is absent or already at zero, keeping counts from going negative.
		if (!_dependableSingletonReferenceCount.ContainsKey(name) || _dependableSingletonReferenceCount[name] == 0) {
			throw new InvalidOperationException(string.Format("Trying to unreference a dependable singleton {0} but it has no references", name));
		}

		_dependableSingletonReferenceCount[name]--;
	}
}
