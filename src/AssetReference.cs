/*
 * Gives typed access to one asset named as bundle:path. With bundles on, it holds a reference to
 * the bundle and, once the bundle is ready, loads the asset by file name; otherwise a delayed
 * coroutine loads it through the manager from Resources. Either way queued WhenReady actions run
 * when loading ends, and Dispose releases the bundle and drops pending actions.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class AssetReference<T> : IAssetReference, IDisposable where T : UnityEngine.Object {
	private const float FAKE_ASSET_LOADING_DELAY_MIN = 0;
	/// <summary>
	/// Both bounds are 0, so the delay is 0 seconds, yet loading still happens in the coroutine
	/// rather than in the constructor.
	/// </summary>
	private const float FAKE_ASSET_LOADING_DELAY_MAX = 0;
	
	private string _assetPath;
	private AssetBundleReference _assetBundleReference;
	private T _asset;
	
	private bool _disposed;
	
	private readonly List<Action> _assetReadyActions = new List<Action>();
	
	public AssetReference(string assetPath) {
		var pathParts = assetPath.Split(':');
		if (pathParts.Length != 2) {
			throw new InvalidOperationException("Invalid asset path specified " + assetPath + ". You should specify a path in the form bundle_name:path/to/resource/directory/asset.");
		}
		
		_assetPath = assetPath;
		
		if (!AssetBundleManager.UsingAssetBundles) {
			SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.StartFakeDownloadDelay(this, UnityEngine.Random.Range(FAKE_ASSET_LOADING_DELAY_MIN, FAKE_ASSET_LOADING_DELAY_MAX));
			return;
		}
		else {
			string assetBundleName = pathParts[0];
			_assetBundleReference = new AssetBundleReference(assetBundleName);		
			_assetBundleReference.WhenReady(BundleReady);
		}
	}
	
	~AssetReference() {
        if (!_disposed) {
            Debug.LogError("AssetReference to asset " + _assetPath + " is being destroyed without it first being disposed of.");
        }
	}
	
	public string AssetPath {
		get { return _assetPath; }
	}
	
	/// <summary>
	/// Throws unless the asset has loaded; the message depends on failure versus not yet loaded,
	/// and bundle versus Resources.
	/// </summary>
	public T Asset {
		get {
			if (FailedToLoad) {
				if (_assetBundleReference != null) {
					throw new InvalidOperationException("The asset " + _assetPath + " in the bundle " + _assetBundleReference.AssetBundleInfo.Name + " failed to download.");				
				}
				else {
					throw new InvalidOperationException("The asset " + _assetPath + " in failed to load from Resources.");				
				}
			}
			if (_asset == null) {
				if (_assetBundleReference != null) {
					throw new InvalidOperationException("The asset " + _assetPath + " in the bundle " + _assetBundleReference.AssetBundleInfo.Name + " hasn't been loaded.");
				}
				else {
					throw new InvalidOperationException("The asset " + _assetPath + " in failed to load from Resources.");
				}
			}				
			
			return _asset;
		}
	}
	
	public bool IsLoaded {
		get { return _asset != null; }
	}
	
	public bool FailedToLoad { get; private set; }
	
	public void Instantiate(Action<T> whenInstantiated) {
		WhenReady(() => PostInstantiated(whenInstantiated));
	}
	
	/// <summary>
	/// Dispose inside the queued action makes AssetReady stop, so actions queued after this one are
	/// skipped.
	/// </summary>
	public void InstantiateAndDispose(Action<T> whenInstantiated) {
		WhenReady(() => {
			PostInstantiated(whenInstantiated);
			Dispose();
		});
	}
	
	private void PostInstantiated(Action<T> callback) {
		UnityEngine.Object newObject = GameObject.Instantiate(_asset);
		callback.Invoke((T)newObject);
	}
	
	/// <summary>
	/// A null action is allowed and ignored.
	/// </summary>
	public void WhenReady(Action assetReadyAction = null) {
		if (_asset != null) {
			if (assetReadyAction != null) {
				assetReadyAction.Invoke();
			}
		}
		else {
			if (assetReadyAction != null) {
				_assetReadyActions.Add(assetReadyAction);
			}
		}
	}
	
	private void BundleReady() {
		// this object could have been disposed of before the bundle downloaded, so just return and forget about it
		if (_disposed) {
			return;
		}
		
		AssetBundleInfo assetBundleInfo = _assetBundleReference.AssetBundleInfo;
		
		// On failure queued actions still run, and reading Asset there throws the download-failed
		// message.
		if (assetBundleInfo.FailedToDownload) {
			FailedToLoad = true;
		}
		else {
			// Load throws if neither the bundle nor its dependencies hold the file.
			_asset = assetBundleInfo.Load<T>(Path.GetFileName(_assetPath));
		}
		
		AssetReady();
	}
	
	
	private void AssetReady() {
		foreach(Action assetReadyAction in _assetReadyActions) {
			assetReadyAction.Invoke();
			// An action may Dispose this reference, which clears the list; breaking avoids
			// continuing to enumerate a modified list, which would throw.
			if (_disposed) {
				break;
			}
		}
		
		_assetReadyActions.Clear();
	}
	
	public void Dispose() {
		if (_disposed) {
			throw new InvalidOperationException("AssetReference has already been disposed of");
		}
		
		if (_assetBundleReference != null) {
			_assetBundleReference.Dispose();
		}
		
		_assetReadyActions.Clear();
		
		_disposed = true;
		// Clearing the asset makes IsLoaded false; copies already made by Instantiate are
		// unaffected.
		_asset = null;
	}
	
	public void FakeAssetDownloadComplete() {
		if (_disposed) {
			return;
		}
		
		// LoadAsset may return null when Resources lacks the file; FailedToLoad stays false, and
		// reading Asset then throws.
		_asset = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<T>(_assetPath);
		AssetReady();
	}
	
	public float DownloadProgress {
		get {
			if (_asset != null) {
				return 1;
			}
			else if (_assetBundleReference != null) {
				return _assetBundleReference.DownloadProgress;
			}
			else {
				return 0;
			}
		}
	}
}
