/*
 * Window that offers a Facebook login. Opening it marks it as shown for the session and subscribes
 * closing to the login flow's continue event, which closing unsubscribes again. The connect button
 * sets a reward-attempt flag, saves, and then starts login, unless the player is already logged
 * in.
 */
using System;
using UnityEngine;

[ScenePrefab]
public class ConnectToFacebookUI : UIWindow<ConnectToFacebookUI>
{
	public static bool HasShownThisSession { get; private set; }

	[SerializeField]
	private UIEventListener _connectButton;
	[SerializeField]
	private UIEventListener _closeButton;


	protected override void Awake()
	{
		_closeButton.onClick += go => CloseButtonPressed();
		_connectButton.onClick += go => ConnectButtonPressed();
		
		base.Awake();
	}

	public static void Show(Action onClosed = null)
	{
		OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, a => {}, a => {}, onClosed);
	}

	public override void OnWindowOpen()
	{
		HasShownThisSession = true;

		SingletonBehaviour<LoginVisualFlow>.Instance.OnContinueSelected += CloseButtonPressed;

		base.OnWindowOpen();
	}

	public override void OnWindowClose()
	{
		// Removes the handler added on open, so the singleton's event no longer calls into this
		// closed window.
		SingletonBehaviour<LoginVisualFlow>.Instance.OnContinueSelected -= CloseButtonPressed;

		base.OnWindowClose();
	}
	
	
	private void CloseButtonPressed()
	{
		CloseUIWindow();
	}

	public override void AndroidBackButtonPressed()
	{
		CloseButtonPressed();
	}
	
	private void ConnectButtonPressed()
	{
		if (SingletonBehaviour<LoginManager>.Instance.IsLoggedIn)
		{
			return;
		}

		// The flag is committed before login starts, so it is saved ahead of whatever the login
		// call does.
		SingletonBehaviour<PlayerData>.Instance.AttemptedToConnectForReward = true;
		SingletonBehaviour<SaveManager>.Instance.Commit();
		
		SingletonBehaviour<LoginManager>.Instance.PerformFacebookLogin();
	}
}
