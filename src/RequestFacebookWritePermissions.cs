using System;
using UnityEngine;

/// <summary>
/// Asks the player to let the game post to Facebook. Granting asks Facebook for the publish
/// permissions and then syncs; the sync reads the permissions back, records them and closes this
/// window.
/// </summary>
public class RequestFacebookWritePermissions : UIWindow<RequestFacebookWritePermissions>
{
	public const string PUBLISH_PERMISSIONS = "publish_actions,publish_stream";

	public GameObject _GrantButton;
	public GameObject _CloseButton;

	public static void Show(Action onClosed = null)
	{
		OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, a => { }, a => { }, onClosed ?? (() => { }));
	}

	protected override void Awake()
	{
		base.Awake();

		UIEventListener.Get(_GrantButton).onClick += go => GrantPressed();
		UIEventListener.Get(_CloseButton).onClick += go => CloseUIWindow();
	}

	public override void AndroidBackButtonPressed()
	{
		CloseUIWindow();
	}

	private void GrantPressed()
	{
		SingletonBehaviour<PlayerData>.Instance.HasPlayerRequestedFacebookPublishPermissions = true;
		FacebookUtils.RequestAdditionalAppPermissions(PUBLISH_PERMISSIONS, result =>
		{
			if (SingletonBehaviour<LoginManager>.Instance.IsLoggedIn)
			{
				SingletonBehaviour<SyncManager>.Instance.PerformSync();
			}
			else if (IsUIWindowOpen())
			{
				CloseUIWindow();
			}
		});
	}
}
