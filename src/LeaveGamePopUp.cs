/*
 * Shows a blurred overlay pop-up that asks either to quit the app or to leave the level for the
 * map, chosen by the flag passed to SetupAndOpen.
 */
using UnityEngine;

public class LeaveGamePopUp : UIWindow<LeaveGamePopUp>
{
	public GameObject _exitGameRoot;

	public GameObject _exitToMapRoot;

	public GameObject _exitGameButton;

	public GameObject _cancelExitGameButton;

	public GameObject _returnToMapButton;

	public GameObject _cancelReturnToMapButton;

	public override bool ShouldUseBlur
	{
		get
		{
			return true;
		}
	}

	public static void SetupAndOpen(bool exitGameMode)
	{
		UIWindow<LeaveGamePopUp>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.OverlayWindowStack, delegate(object leaveGamePopUp)
		{
			((LeaveGamePopUp)leaveGamePopUp).Setup(exitGameMode);
		}, delegate
		{
		}, delegate
		{
		});
	}

	public void Setup(bool exitGameMode)
	{
		_exitGameRoot.SetActive(exitGameMode);
		_exitToMapRoot.SetActive(!exitGameMode);
		// Handlers are assigned with = rather than +=, so reopening replaces them instead of
		// adding more. Both button sets are wired whatever the mode.
		UIEventListener.Get(_exitGameButton).onClick = delegate
		{
			QuitApp();
		};
		UIEventListener.Get(_cancelExitGameButton).onClick = delegate
		{
			UIWindow<LeaveGamePopUp>.CloseUIWindow();
		};
		UIEventListener.Get(_returnToMapButton).onClick = delegate
		{
			ReturnToMap();
		};
		UIEventListener.Get(_cancelReturnToMapButton).onClick = delegate
		{
			UIWindow<LeaveGamePopUp>.CloseUIWindow();
		};
	}

	public void QuitApp()
	{
		Application.Quit();
	}

	public void ReturnToMap()
	{
		// Closes this pop-up and any open tutorial before telling the match controller the game
		// was quit and turning off in-game boosts.
		UIWindow<LeaveGamePopUp>.CloseUIWindow();
		if (UIWindow<TutorialView>.IsUIWindowOpen())
		{
			UIWindow<TutorialView>.CloseUIWindow();
		}
		SingletonBehaviour<Match3Controller>.Instance.HandleGameQuitFromSettings();
		SingletonBehaviour<Match3.BoostManager>.Instance.DeactivateAllInGameBoosts();
	}
}
