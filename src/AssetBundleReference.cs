/*
 * Counted hold on one bundle: constructing it adds a reference, which may start the bundle's
 * download and its dependencies', and Dispose removes it so the manager can later unload the
 * bundle.
 */
using UnityEngine;
using System;

public class AssetBundleReference : IDisposable {
	private string _bundleName = string.Empty;
    private bool _disposed = false;
	
	/// <summary>
	/// Throws for a name the manager does not know.
	/// </summary>
	public AssetBundleReference(string bundleName) {
		_bundleName = bundleName;
		
		AssetBundleInfo = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.GetBundleInfo(bundleName);	
		if (AssetBundleInfo == null) {
			throw new InvalidOperationException("Couldn't create a bundle reference to the bundle " + bundleName + " as it couldn't be found.");
		}
				
		AssetBundleInfo.AddReference(this);
	}
	
	public AssetBundleReference(AssetBundleInfo assetBundleInfo) {
		_bundleName = assetBundleInfo.Name;
		AssetBundleInfo = assetBundleInfo;
		AssetBundleInfo.AddReference(this);		
	}
	
	public AssetBundleInfo AssetBundleInfo { get; private set; }

    /// <summary>
    /// Logs when collected undisposed; it does not release the bundle.
    /// </summary>
    ~AssetBundleReference() {
        if (!_disposed) {
            Debug.LogError("AssetBundleReference to bundle " + _bundleName + " is being destroyed without it first being disposed of.");
        }
    }
	
    public void Dispose() {
		// A second Dispose throws, so each reference removes itself from the bundle once.
		if (_disposed) {
			throw new InvalidOperationException("AssetBundleReference has already been disposed of");
		}
		
        _disposed = true;
		if (AssetBundleInfo != null) {
        	AssetBundleInfo.RemoveReference(this);
		}
    }
	
	public void WhenReady(Action assetBundleReadyAction) {
		AssetBundleInfo.WhenReady(assetBundleReadyAction);
	}
	
	public float DownloadProgress {
		get { 
			return AssetBundleInfo == null ? 0 : AssetBundleInfo.DownloadProgress;
		}
	}
}
