using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Changes scene by name. A scene that has an asset bundle of its own is downloaded first (its
/// bundle is held until the next scene replaces it); other scenes are built in. While loading, the
/// loading screen can cover the change; the SceneChangeData given is kept for the new scene in
/// LastLoadedSceneChangeData. The load ends, and onLoaded runs, once the new scene's dependencies
/// are ready. Only one load runs at a time.
/// </summary>
public class SceneLoader : SelfInstantiatingSingletonBehaviour<SceneLoader>
{
    private const string LOADING_SCREEN_PREFAB = "LoadingUI:prefabs/LoadingScreenUI";

    private static Action<string, string> _onLoadStart;
    private static Action<string> _onLoadEnd;

    private string _loadingScene;
    private Action _onLoaded;
    private GameObject _loadingScreen;
    private AssetBundleReference _sceneBundle;
    private AssetBundleReference _nextSceneBundle;

    public bool IsLoadingScene { get; private set; }

    /// <summary>
    /// Empty until the first load through the SceneLoader has ended.
    /// </summary>
    public string LastLoadedScene { get; private set; }

    /// <summary>
    /// The data given with the latest load (null when none was given).
    /// </summary>
    public SceneChangeData LastLoadedSceneChangeData { get; private set; }

    /// <summary>
    /// onLoadStart gets (current scene, next scene), the current one empty on the first load;
    /// onLoadEnd gets the scene just loaded.
    /// </summary>
    public static void AddLoadDelegates(Action<string, string> onLoadStart, Action<string> onLoadEnd)
    {
        _onLoadStart += onLoadStart;
        _onLoadEnd += onLoadEnd;
    }

    /// <summary>
    /// False when the scene lives in an asset bundle that is neither loaded nor cached yet.
    /// </summary>
    public static bool IsSceneAvailable(string sceneName)
    {
        AssetBundleInfo bundle = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.GetBundleInfo(sceneName);
        return bundle == null || bundle.IsDownloaded || AssetBundleManager.IsCachedAssetBundleValid(bundle);
    }

    protected override void Awake()
    {
        base.Awake();
        LastLoadedScene = string.Empty;
        DontDestroyOnLoad(gameObject);
    }

    public void DownloadAndLoadScene(string sceneName, bool showLoadingScreen, Action onLoaded)
    {
        DownloadAndLoadScene(sceneName, null, showLoadingScreen, onLoaded);
    }

    public void DownloadAndLoadScene(string sceneName, SceneChangeData sceneChangeData, bool showLoadingScreen, Action onLoaded)
    {
        if (IsLoadingScene)
        {
            Debug.LogError("SceneLoader: " + sceneName + " was asked for while " + _loadingScene + " is still loading; ignored.");
            return;
        }

        IsLoadingScene = true;
        _loadingScene = sceneName;
        _onLoaded = onLoaded;
        LastLoadedSceneChangeData = sceneChangeData;
        CallHooks(() => _onLoadStart(LastLoadedScene, sceneName), _onLoadStart);

        if (showLoadingScreen)
        {
            ShowLoadingScreen();
        }
        StartCoroutine(DownloadAndLoad(sceneName));
    }

    private IEnumerator DownloadAndLoad(string sceneName)
    {
        AssetBundleInfo bundle = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.GetBundleInfo(sceneName);
        if (bundle != null)
        {
            AssetBundleReference reference = new AssetBundleReference(bundle);
            // The scene's downloads form their own collection, which the loading bar follows.
            ProgressMonitor monitor = SelfInstantiatingSingletonBehaviour<ProgressMonitor>.Instance;
            monitor.SetLastQueuedTaskCollectionName("Scene " + sceneName);
            monitor.LockCurrentQueuedTaskCollection();

            bool ready = false;
            reference.WhenReady(() => ready = true);
            while (!ready && !bundle.FailedToDownload)
            {
                yield return null;
            }
            if (!ready)
            {
                Debug.LogError("SceneLoader: the bundle of scene " + sceneName + " failed to download.");
                reference.Dispose();
                FinishLoad();
                yield break;
            }
            _nextSceneBundle = reference;
        }

        Application.LoadLevel(sceneName);
    }

    private void OnLevelWasLoaded(int level)
    {
        if (!IsLoadingScene || Application.loadedLevelName != _loadingScene)
        {
            return;
        }

        LastLoadedScene = _loadingScene;
        if (_sceneBundle != null)
        {
            _sceneBundle.Dispose();
        }
        _sceneBundle = _nextSceneBundle;
        _nextSceneBundle = null;

        SceneDependencies dependencies = SingletonBehaviour<SceneDependencies>.Instance;
        if (dependencies != null)
        {
            dependencies.WhenDependenciesReady(FinishLoad);
        }
        else
        {
            FinishLoad();
        }
    }

    private void FinishLoad()
    {
        if (!IsLoadingScene)
        {
            return;
        }
        IsLoadingScene = false;
        string scene = _loadingScene;
        Action onLoaded = _onLoaded;
        _onLoaded = null;

        if (_loadingScreen != null)
        {
            Destroy(_loadingScreen);
            _loadingScreen = null;
        }
        CallHooks(() => _onLoadEnd(scene), _onLoadEnd);
        if (onLoaded != null)
        {
            onLoaded();
        }
    }

    /// <summary>
    /// The loading screen is put up in the scene being left (it picks its background from the
    /// data of the coming scene) and survives the change; it goes when the load ends. Anything it
    /// queues to load itself is kept apart from the scene's own progress.
    /// </summary>
    private void ShowLoadingScreen()
    {
        if (_loadingScreen != null || SingletonBehaviour<SceneDependencies>.Instance == null)
        {
            return;
        }
        GameObject prefab = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<GameObject>(LOADING_SCREEN_PREFAB);
        if (prefab == null)
        {
            return;
        }
        _loadingScreen = (GameObject)Instantiate(prefab);
        _loadingScreen.name = prefab.name;

        ProgressMonitor monitor = SelfInstantiatingSingletonBehaviour<ProgressMonitor>.Instance;
        monitor.SetLastQueuedTaskCollectionName("LoadingScreen");
        monitor.LockCurrentQueuedTaskCollection();
    }

    /// <summary>
    /// The load hooks are analytics; one that throws is logged and does not stop the load.
    /// </summary>
    private static void CallHooks(Action call, Delegate hooks)
    {
        if (hooks == null)
        {
            return;
        }
        try
        {
            call();
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }
}
