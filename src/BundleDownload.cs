/*
 * Progress task for downloading one bundle. The progress monitor calls Start, which gets a
 * platform-specific WWW and runs it through the manager's coroutine; OnDownloadComplete then
 * caches remote bytes and hands the bundle, or null on error, to
 * AssetBundleInfo.BundleDownloadComplete.
 */
using UnityEngine;
using System;

internal class BundleDownload : IProgressTask {
	private WWW _www = null;
	
	private float _endTime = 0;
	
	public BundleDownload(AssetBundleInfo assetBundleInfo){
		IsWaitingToStart = true;
		
		AssetBundleInfo = assetBundleInfo;
		
		InitializationTime = Time.realtimeSinceStartup;
	}
	
	public Color LabelColor {
		// Red once nothing references the bundle any more.
		get { return AssetBundleInfo != null && AssetBundleInfo.ReferenceCount() > 0 ? Color.white : Color.red; }
	}
	
	public AssetBundleInfo AssetBundleInfo { get; private set; }
	
	public float Progress {
		get { 
			if (IsComplete) {
				return 1;
			}
			else if (_www == null) {
				return 0;
			}
			else {
				return _www.progress;
			}
		}
	}

    /// <summary>
    /// Size over a fixed divisor: a size of twice the divisor estimates 2.
    /// </summary>
    public float EstimatedTotalTime { get { return AssetBundleInfo.Size / 4194304f; }}
	
	public bool IsComplete { get; private set; }
	public bool IsWaitingToStart { get; private set; }
	public bool Failed { get; private set; }
	public bool CanRunInParallel { get { return true; } }
	
	public float EndTime {
		// Zero means not finished, so the current time is returned and elapsed time keeps growing.
		get { return _endTime == 0 ? Time.realtimeSinceStartup : _endTime ; }
	}
	
	public float StartTime { get; private set; }
	public float InitializationTime { get; private set; }
	
	public string Name { 
		get { return AssetBundleInfo.Name; }
	}
	
	public bool IsSortable {
		get { return true; }
	}
	
	public override string ToString() {
		return AssetBundleInfo.Name + " (" + Progress * 100 + "%)";
	}
	
	public void Start() {
		IsWaitingToStart = false;
		
		StartTime = Time.realtimeSinceStartup;
		
		WWW www = AssetBundleManager.GetBundleDownloaderForPlatform(AssetBundleInfo);
				
		//since we're using multithreaded download callback, we need to attach our bundle loading callback to be executed on the main thread
		SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.BeginAsynchronousDownload(www, OnDownloadComplete);
			
		// Setting _www after starting works because the coroutine yields on the request before
		// calling back.
		_www = www;
	}
	
	public bool Cancel() {
		bool cancelSucceeded = false;
		// Returns false before Start, when no request exists, and after the request has finished.
		if (_www != null && !_www.isDone) {
			SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.StopAsynchronousDownload();
			_www.Dispose();
			_www = null;
			
			cancelSucceeded = true;
			IsComplete = true;
		}

		return cancelSucceeded;
	}
		
	private void OnDownloadComplete(WWW www) {
		_endTime = Time.realtimeSinceStartup;
		IsComplete = true;
		
		string error = www.error;
		if (!string.IsNullOrEmpty(error)) {
			_www = null;
			Failed = true;
			AssetBundleInfo.BundleDownloadComplete(null);
			return;
		}

		AssetBundle assetBundle = www.assetBundle;	
		_www = null;

		// Only bytes fetched from a non-file URL are cached, so reading the cache or a local build
		// does not rewrite it; the path matches CachedAssetBundlePath.
		if (AssetBundleManager.UsingCustomAssetBundles && !www.url.StartsWith("file")) {
			string bundleCachePath = string.Format(Application.persistentDataPath + "/AssetBundles/{0}.unity3d", AssetBundleInfo.BundleContentHash);
			FileSystemUtils.WriteAllBytes(bundleCachePath, www.bytes);
		}
        
		AssetBundleInfo.BundleDownloadComplete(assetBundle);
	}
}
