/*
 * Loading-screen view that survives scene loads and stays hidden until scene dependencies are
 * ready. It then picks a background based on what the previous scene passed along. Awake hides the
 * camera and panel, hides the fade texture and the top bar, and registers
 * WhenDependenciesAreReady. That callback uses the level mode when the last change data is a
 * MenuToGameExchangeData, and otherwise falls back to ShowDefault. Show loads and scales the
 * texture, then enables the camera and panel. OnDestroy releases the texture that Show loaded.
 */
using Match3;
using System;
using UnityEngine;

[ScenePrefabAttribute]
public class LoadingScreenUI : SimpleLoadingScreen
{
  private const float FADE_TIME = 0.15f;
  public Camera _LoadingCamera;
  public UIPanel _RootUIPanel;
  public UITexture _LoadingTexture;
  public GameObject _GameLogo;
  public UITexture _FadeTexture;
  private Texture _loadedTexture;

  protected override void Awake()
  {
    // Kept alive across loads so the screen stays up while the old scene is replaced.
    UnityEngine.Object.DontDestroyOnLoad(this.gameObject);
    this._LoadingCamera.enabled = false;
    this._RootUIPanel.enabled = false;
    if (this._FadeTexture != null)
    {
      // The fade texture is stretched to the full camera size but starts fully transparent.
      this._FadeTexture.transform.localScale = new Vector3((float) Defines.CAMERA_WIDTH, (float) Defines.CAMERA_HEIGHT, 1f);
      this._FadeTexture.alpha = 0.0f;
    }
    if (SingletonBehaviour<TopBarWindow>.Instance != null)
      SingletonBehaviour<TopBarWindow>.Instance.Hide((Action) null);
    SingletonBehaviour<SceneDependencies>.Instance.WhenDependenciesReady(new Action(this.WhenDependenciesAreReady));
    this._LoadingBar.FillPercent = SelfInstantiatingSingletonBehaviour<ProgressMonitor>.Instance.ProgressStartValue;
    this._GameLogo.SetActive(false);
    base.Awake();
  }

  private void Start()
  {
    // This resets the bar to zero after Awake. UpdateFillPercent only ever raises the value, so
    // Update climbs back up to the current progress from here.
    this._LoadingBar.FillPercent = 0.0f;
  }

  private void WhenDependenciesAreReady()
  {
    SceneLoader instance = SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance;
    // Only menu-to-game transitions carry a LevelDescription, so only they get a mode-specific
    // background.
    if (instance.LastLoadedSceneChangeData is MenuToGameExchangeData)
      this.ShowFor(((MenuToGameExchangeData) instance.LastLoadedSceneChangeData).LevelDescription.LevelMode);
    else
      this.ShowDefault();
    if (SingletonBehaviour<SoundManager>.Instance == null)
      return;
    SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.LOADING);
  }

  private void OnDestroy()
  {
    // Only a texture loaded by Show is unloaded. The widget's reference is cleared first so it
    // does not point at the released asset.
    if (this._loadedTexture == null)
      return;
    this._LoadingTexture.mainTexture = (Texture) null;
    Resources.UnloadAsset(this._loadedTexture);
  }

  private void ShowDefault()
  {
    // With no change data at all, the default art with the game logo is shown; after any earlier
    // transition, the after-intro art is shown without the logo.
    if (SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.LastLoadedSceneChangeData == null)
    {
      this.Show("Textures/Loading/DefaultLoading");
      this._GameLogo.SetActive(true);
    }
    else
    {
      this.Show("Textures/Loading/AfterIntroLoading");
      this._GameLogo.SetActive(false);
    }
  }

  private void ShowFor(LevelDescription.LevelModeType levelMode)
  {
    switch (levelMode)
    {
      case LevelDescription.LevelModeType.Dig:
        this.Show("Textures/Loading/LoadingDig");
        break;
      case LevelDescription.LevelModeType.Drop:
        this.Show("Textures/Loading/LoadingDrop");
        break;
      case LevelDescription.LevelModeType.Home:
        this.Show("Textures/Loading/LoadingHome");
        break;
      case LevelDescription.LevelModeType.SuperMerge:
        this.Show("Textures/Loading/LoadingMerge");
        break;
      // Any other level mode uses the after-intro background.
      default:
        this.Show("Textures/Loading/AfterIntroLoading");
        break;
    }
    this._GameLogo.SetActive(false);
  }

  private void Show(string background)
  {
    // The asset key joins the bundle name and the path, e.g.
    // "LoadingUI:Textures/Loading/LoadingDig".
    Texture texture = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture>(string.Format("{0}:{1}", "LoadingUI", background));
    this._loadedTexture = texture;
    if (this._LoadingTexture != null)
    {
      this._LoadingTexture.mainTexture = this._loadedTexture;
      this._LoadingTexture.enabled = true;
      this._LoadingTexture.transform.localScale = UIUtilities.GetAdjustedScaleForVisibleArea(this._loadedTexture, Defines.VisibleWidthOfLoadingTexture, Defines.VisibleHeightOfLoadingTexture);
    }
    // When there is no camera, the root panel is left disabled as well.
    if (this._LoadingCamera == null)
      return;
    this._LoadingCamera.enabled = true;
    this._RootUIPanel.enabled = true;
  }
}
