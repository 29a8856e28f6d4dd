/*
 * Tracks one manifest bundle: its dependencies, its holders, its download and the loaded
 * AssetBundle. The first reference added takes references on the dependency bundles and queues a
 * BundleDownload, which reports back through BundleDownloadComplete. The bundle is ready once it
 * and every dependency it holds a reference to are loaded; queued WhenReady actions and the loaded
 * event then fire. PostDeserailization must run after all bundles are registered, and unloading
 * waits for the manager's per-frame UnloadIfUnreferenced call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

public class AssetBundleInfo {
	public event Action _BundleLoadedCallback = () => {};
	public event Action _BundleUnloadedCallback = () => {};
	
	private string _name = null;
	private string[] _dependencyNames = null;
	private int _size;
	/// <summary>
	/// Resolved from _dependencyNames by PostDeserailization; stays null until that runs, and names
	/// that did not resolve are left out.
	/// </summary>
	private List<AssetBundleInfo> _dependecies;
	private BundleDownload _bundleDownloadTask = null;
	
	/// <summary>
	/// References this bundle holds on its dependencies while loaded; only these are waited on by
	/// IsReady and released on unload.
	/// </summary>
	private List<AssetBundleReference> _dependencyReferences = new List<AssetBundleReference>();
	/// <summary>
	/// Outside holders of this bundle: the first one triggers the download, and an empty list lets
	/// UnloadIfUnreferenced free it.
	/// </summary>
	private List<AssetBundleReference> _references = new List<AssetBundleReference>();
	
	private readonly List<Action> _bundleReadyActions = new List<Action>();
	private readonly List<Action> _bundleUnloadedActions = new List<Action>();
	
	
	public AssetBundleInfo(string name, string bundleContentHash, string type, int size, string[] dependencies) {
		_name = name;
		_size = size;
		BundleContentHash = bundleContentHash;
		Type = type;
		_dependencyNames = dependencies;
	}
	
	public string Name {
		get { return _name; }
	}
	
	public string BundleContentHash { get; private set; }
	
	public long Size {
		get { return _size; }
	}
	
	public string Type { get; private set; }
	
	public string CachedAssetBundlePath {
		get { return string.Format("{0}/AssetBundles/{1}.unity3d", Application.persistentDataPath, BundleContentHash); }
	}
	
	private AssetBundle AssetBundle { get; set; }
	
	public bool FailedToDownload { get; private set; }

	public bool IsDownloaded {
		get { return AssetBundle != null; }
	}
	
	/// <summary>
	/// Recursive: if this bundle depends on A and A depends on B, this bundle is ready only once
	/// it, A and B are all loaded.
	/// </summary>
	public bool IsReady {
		get {
			if (!IsDownloaded) {
				return false;
			}
			
			return _dependencyReferences.All(dependency => dependency.AssetBundleInfo.IsReady);
		}
	}
	
	public bool IsQueuedForDownload {
		get { return _bundleDownloadTask != null; }
	}
	
	public bool IsDownloadedOrQueued {
		get { return IsDownloaded || IsQueuedForDownload; }
	}
	
	public float DownloadProgress {
		get {
			if (IsDownloaded) {
				return 1;
			}
			else if (_bundleDownloadTask != null) {
				return _bundleDownloadTask.Progress;
			}
			else {
				return 0;
			}
		}
	}
	
	/// <summary>
	/// Needs every bundle already in the manager's lookup, since a dependency may be listed after
	/// this bundle; missing names are logged and skipped.
	/// </summary>
	public void PostDeserailization() {
		_dependecies = new List<AssetBundleInfo>();
		foreach(string dependencyName in _dependencyNames) {
			AssetBundleInfo dependency = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.GetBundleInfo(dependencyName);
			if (dependency == null) {
				Debug.LogError("Couldn't find bundle " + dependencyName + " that " + Name + " depends upon - ignoring it.");
			}
			else {
				_dependecies.Add(dependency);
			}
		}
	}
	
	private void EnqueueDownload() {
		if (!AssetBundleManager.UsingAssetBundles && !AssetBundleManager.UsingCustomAssetBundles) {
			throw new InvalidOperationException("Asset bundles are disabled, so you cannot use EnqueueDownload");
		}
		
		if (AssetBundle != null) {
			throw new InvalidOperationException("The asset bundle " + Name + " can't be downloaded as it's already been downloaded");
		}
		
		FailedToDownload = false;
		
		_bundleDownloadTask = new BundleDownload(this);
		SelfInstantiatingSingletonBehaviour<ProgressMonitor>.Instance.EnqueueProgressTask(_bundleDownloadTask);
	}
	
	public UnityEngine.Object Load(string filename) {
		return Load<UnityEngine.Object>(filename);
	}
		
	/// <summary>
	/// Searches this bundle, then each dependency in order, recursing through theirs; with
	/// dependencies B and C, a name found only in C returns C's asset.
	/// </summary>
	public T Load<T>(string filename) where T : UnityEngine.Object {
		if (!IsDownloaded) {
			throw new InvalidOperationException("Couldn't load " + filename + " from asset bundle " + Name + " as it isn't loaded");
		}
		
		if (filename.Contains("/")) {
			throw new InvalidOperationException("Invalid filename specified. Bundles don't store path information, so please don't include it.");
		}

		UnityEngine.Object asset = AssetBundle.Load(filename);
		if (asset != null) {
			return (T)asset;
		}

		//if it wasn't in the bundle, check the dependencies
		foreach(AssetBundleInfo dependency in _dependecies) {
			T dependentAsset = null;
			try {
				// Dependencies throw rather than return null when they lack the file or are not
				// loaded, hence the catch.
				dependentAsset = dependency.Load<T>(filename);
			}
			catch (InvalidOperationException) {
				// not in this dependency (or not loaded) - keep searching the others
			}
			if (dependentAsset != null) {
				return dependentAsset;
			}
		}
		
		throw new InvalidOperationException("AssetBundle " + Name + " does not contain file " + filename + " but we are trying to load it");
	}
	
	public void BundleDownloadComplete(AssetBundle bundle) {
		_bundleDownloadTask = null;

		// A null bundle marks failure; WhenReady then runs later callers at once instead of
		// queueing them.
		FailedToDownload = bundle == null;
		AssetBundle = bundle;
		
		CheckToSeeIfBundleIsReady();
	}
	
	/// <summary>
	/// Returns true when nothing is queued. Queued actions are dropped only when the cancel
	/// succeeds, so a failed cancel leaves them waiting for the download.
	/// </summary>
	public bool CancelDownload() {
		if (_bundleDownloadTask == null) {
			return true;
		}
		else {
			//try to cancel the task, and return if we succeeded
			bool cancelSucceeded = _bundleDownloadTask.Cancel();
			if (cancelSucceeded) {
				_bundleDownloadTask = null;
				_bundleReadyActions.Clear();
			}
			return cancelSucceeded;
		}
	}
	
	public void AddReference(AssetBundleReference reference) {
		_references.Add(reference);
		
		//if this is the first reference to the bundle, load it 
		if (_references.Count == 1 && !IsDownloadedOrQueued) {
			
			//load the references to the dependencies
			foreach(AssetBundleInfo dependency in _dependecies) {
				// A dependency whose name maps to a dependable singleton type lacking
				// ScenePrefabAttribute is counted with the manager, and ShouldDownloadAssetBundle
				// then lets only the first counted referencer load it.
				Type dependencyType = Assembly.GetCallingAssembly().GetType(dependency.Name);
				if (DependableSingleton.SingletonBaseOf(dependencyType) != null) {
					ScenePrefabAttribute[] sceneAttributes = (ScenePrefabAttribute[])dependencyType.GetCustomAttributes(typeof(ScenePrefabAttribute), true);
					if (sceneAttributes.Length == 0) {
						SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.DependableSingletonReferenced(dependency.Name);
					}
				}				
				
				if (!SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.ShouldDownloadAssetBundle(dependency.Name)) {
					continue;
				}
				
				AssetBundleReference dependentBundleReference = new AssetBundleReference(dependency);
				// Each dependency re-runs the readiness check when it finishes, so this bundle's
				// actions fire once the last piece, its own or a dependency's, arrives.
				dependentBundleReference.WhenReady(CheckToSeeIfBundleIsReady);
				
				_dependencyReferences.Add(dependentBundleReference);
			}
			
			// Dependencies are referenced first, so their downloads are queued ahead of this
			// bundle's.
			EnqueueDownload();
		}
	}
	
	private void CheckToSeeIfBundleIsReady() {
		if (!IsReady) {
			return;
		}
		
		foreach(Action whenReady in _bundleReadyActions) {
			whenReady.Invoke();
		}
		
		_bundleReadyActions.Clear();
		
		if (_BundleLoadedCallback != null) {
			_BundleLoadedCallback();
		}
	}
	
	/// <summary>
	/// Does not unload; the manager's per-frame pass does that once the count reaches zero.
	/// </summary>
	public void RemoveReference(AssetBundleReference reference) {
		if (!_references.Remove(reference)) {
			throw new InvalidOperationException("Invalid call to RemoveReference - the bundle didn't have that reference in the first place");
		}
	}
	
	public int ReferenceCount() {
		return _references.Count;
	}

	public void UnloadIfUnreferenced() {
		if (!IsDownloaded) {
			return;
		}
		
		if (_references.Count == 0) {
			UnloadBundle();	
			
			// Disposing each dependency reference lowers its count, letting the manager unload the
			// dependencies on a later pass.
			_dependencyReferences.RemoveAll(dependencyReference => {
				dependencyReference.Dispose();
				return true;
			});
		}
	}
	
	private void UnloadBundle() {
		AssetBundle.Unload(false);
		
		foreach(Action whenUnloaded in _bundleUnloadedActions) {
			whenUnloaded.Invoke();
		}
		
		_bundleUnloadedActions.Clear();
		
		if (_BundleUnloadedCallback != null) {
			_BundleUnloadedCallback();
		}
	}
	
	public void WhenReady(Action bundleReadyAction) {
		if (IsReady || FailedToDownload) {
			bundleReadyAction.Invoke();
		}
		else {
			// Duplicate delegates are queued once, so the same method registered twice runs once.
			if (!_bundleReadyActions.Contains(bundleReadyAction)) {
				_bundleReadyActions.Add(bundleReadyAction);
			}
		}
	}
}
