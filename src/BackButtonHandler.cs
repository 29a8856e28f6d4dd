/*
 * Routes the Escape key, checked every frame while Enabled, through a fixed chain: the overlay
 * window stack, then the game window stack, then the newest callback pushed with
 * AddBackButtonHandler, and last a default chosen from the loaded scene name. The object survives
 * scene loads, so pushed callbacks stay registered across scenes until a matching
 * RemoveLastBackButtonHandler removes them.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackButtonHandler : DependableSingleton<BackButtonHandler>
{
	/// <summary>
	/// Custom back responses, newest on top; only the top one runs for a press.
	/// </summary>
	public Stack<System.Action> backButtonResponseStack = new Stack<System.Action>();

	private const string GAME = "Game";
	private const string MAP_PORTRAIT = "WorldMap_Portrait";
	private const string MAP_LANDSCAPE = "WorldMap_Landscape";
	private const string MAIN_MENU = "MainMenu";

	public bool Enabled
	{
		get;
		set;
	}

	private void Start()
	{
		DontDestroyOnLoad(gameObject);

		// Enabled defaults to false, so Escape is ignored until Start has run.
		Enabled = true;
	}
	
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && Enabled)
		{
			// Without a window controller no press is handled, not even the scene default.
			if (SingletonBehaviour<WindowStackController>.Instance == null)
			{
				return;
			}

			// Overlay windows go first; the game stack is asked only when the overlay stack
			// returns false.
			bool handled = SingletonBehaviour<WindowStackController>.Instance.OverlayWindowStack.HandleBackButtonPress();

			if (!handled)
			{
				handled = SingletonBehaviour<WindowStackController>.Instance.GameWindowStack.HandleBackButtonPress();
			}

			if (!handled)
			{							
				bool isStackEmpty = backButtonResponseStack.Count == 0;
				
				if (!isStackEmpty)
				{
					// Peek rather than Pop: the callback stays registered and runs again on every
					// later press until it is removed.
					backButtonResponseStack.Peek()();
				}
				else
				{
					HandleTopLevelBackButtonPress();
				}
			}
		}
	}

	public void AddBackButtonHandler(System.Action onBackButtonPressed)
	{
		backButtonResponseStack.Push(onBackButtonPressed);
	}

	public void RemoveLastBackButtonHandler()
	{
		// Stack.Pop throws InvalidOperationException when the stack is empty, so each call must
		// follow a matching AddBackButtonHandler.
		backButtonResponseStack.Pop();
	}

	private void HandleTopLevelBackButtonPress()
	{
		switch (Application.loadedLevelName)
		{
		case GAME:
			HandleBackButtonPressInGame();
			break;
		case MAP_PORTRAIT:
		case MAP_LANDSCAPE:
			HandleBackButtonPressOnWorldMap();
			break;
		case MAIN_MENU:
			HandleBackButtonPressedOnMainMenu();
			break;
		default:
			// Any unlisted scene lands here, and HandleBackButtonPressOnAreaMap ignores it unless
			// its name contains "Area".
			HandleBackButtonPressOnAreaMap();
			break;
		}
	}

	private void HandleBackButtonPressInGame()
	{		
		ShowBackToMapPopUp();
	}

	private void HandleBackButtonPressOnWorldMap()
	{
		ShowQuitGamePopUp();
	}

	private void HandleBackButtonPressedOnMainMenu()
	{
		ShowQuitGamePopUp();
	}

	private void HandleBackButtonPressOnAreaMap()
	{		
		if (!Application.loadedLevelName.Contains("Area"))
		{
			return;
		}

		if (SingletonBehaviour<MapProgressController>.Instance.HasAccessToWorldMap)
		{
			// Skips the load while the area isn't interactive or a scene is already loading, so
			// repeated presses don't start a second load.
			if (MapArea.Instance != null && MapArea.Instance.CanBeInteractedWith && !SceneLoader.Instance.IsLoadingScene)
			{
				string mapLevelName = (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT) ? MAP_PORTRAIT : MAP_LANDSCAPE;
				SceneLoader.Instance.DownloadAndLoadScene(mapLevelName, true, () => { });
			}
		}
		else
		{
			// Closes the level popup first so the quit prompt doesn't open on top of it.
			if (MapLevelPortraitPopup.Instance.IsOpen())
			{
				MapLevelPortraitPopup.Instance.Close();
			}
			ShowQuitGamePopUp();
		}
	}

	private void ShowQuitGamePopUp()
	{
		LeaveGamePopUp.SetupAndOpen(true);
	}

	private void ShowBackToMapPopUp()
	{
		LeaveGamePopUp.SetupAndOpen(false);
	}
}
