using UnityEngine;

[ScenePrefab]
[Dependency(typeof(SoundManager))]
[Dependency(typeof(AUDIO_MainMenu))]
[Dependency(typeof(LoginVisualFlow))]
public class MainMenuUI_Root : DependableSingleton<MainMenuUI_Root>
{
	#region Variables

	[SerializeField]
	private GameObject		_mainPanel;

	[SerializeField]
	private GameObject		_portraitSpinnerAnchor;
	[SerializeField]
	private GameObject		_landscapeSpinnerAnchor;

	#endregion

	#region Life Cycle Methods

	protected override void Awake()
	{
		base.Awake();

		// Menu creation is deferred until the scene dependencies are ready, because it needs
		// DeviceManager and AssetBundleManager.
		SceneDependencies.Instance.WhenDependenciesReady(WhenDependenciesAreReady);

		// Set us up as the installed main menu scene state
		Ready();
	}

	private void WhenDependenciesAreReady()
	{
		// Remove unused spinner anchor
		if(DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
		{
			Destroy(_portraitSpinnerAnchor);
		}
		else
		{
			Destroy(_landscapeSpinnerAnchor);
		}

		// Get the right menu prefab
		GameObject menuPrefab = null;
		if(	DeviceManager.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT )
		{
			menuPrefab = AssetBundleManager.Instance.LoadAsset<GameObject>( string.Format("{0}:{1}", "MainMenuUI_portrait", "prefabs/MainMenuUI_portrait") );
		}
		else
		{
			menuPrefab = AssetBundleManager.Instance.LoadAsset<GameObject>( string.Format("{0}:{1}", "MainMenuUI", "prefabs/MainMenuUI") );
		}

		// Instantiate menu
		GameObject uiGo = Instantiate(menuPrefab) as GameObject;
		// The menu is parented to the main panel and put on its layer so that the panel's UI
		// camera renders it.
		uiGo.transform.SetParentMaintainingTransform(_mainPanel.transform);
		uiGo.SetLayerRecursively(_mainPanel.layer);
		
		// Done with our dependencies, Release them early
		SceneDependencies.Instance.Dispose();
		
		// Setup menu events
		MainMenuUI menu = uiGo.GetComponent<MainMenuUI>();
		menu.PlayGamePressed += PlayGamePressed;
	}
	
	#endregion

	private void PlayGamePressed()
	{
		// Close all of the windows without animating
		if(WindowStackController.IsReady)
		{
			WindowStackController.Instance.GameWindowStack.CloseAllWindows();
		}
		// Windows are closed before the scene load so that none of them outlive the menu scene.
		SceneLoadingUtils.LoadIntoFirstScene(true);
	}
}
