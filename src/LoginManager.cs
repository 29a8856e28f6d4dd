using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Signs the player in: Facebook login, then registration with the identity server (game user id
/// and session token into PlayerData), then with the game server, then a full sync (SyncManager).
/// OnLoginSuccess is raised once the sync is done; a failure at any step raises OnLoginFail, and
/// CancelLogin drops the attempt (late answers of a dropped attempt are ignored).
/// </summary>
[Dependency(typeof(BackendServices))]
[Dependency(typeof(DataCacheManager))]
[Dependency(typeof(SyncManager))]
[Dependency(typeof(DailyTaskManager))]
[Dependency(typeof(AnalyticManager))]
[Dependency(typeof(IAPManager))]
public class LoginManager : DependableSingleton<LoginManager>
{
	/// <summary>
	/// Permissions asked for at login; publishing ones are asked for later
	/// (RequestFacebookWritePermissions).
	/// </summary>
	private const string LOGIN_SCOPE = "public_profile,user_friends";

	// Share of GetLoginProgress reached after each step; the sync fills the rest.
	private const float FACEBOOK_LOGIN_PROGRESS = 0.2f;
	private const float IDENTITY_PROGRESS = 0.35f;
	private const float MATCH3_PROGRESS = 0.5f;

	public event Action OnInitialisationComplete = () => { };
	public event Action OnLoginStart = () => { };
	public event Action OnLoginSuccess = () => { };
	public event Action OnLoginFail = () => { };
	public event Action OnLoginCancelled = () => { };
	public event Action OnLogout = () => { };
	public event Action OnProgressUpdate = () => { };

	private bool _facebookInitialised;
	private bool _facebookInitialising;
	private bool _loginInProgress;
	private bool _loginRequestedBeforeInit;
	private bool _syncing;
	// Bumped by every new attempt and by a cancel, so the callbacks of an older attempt do nothing.
	private int _attempt;
	private float _progress;

	public bool IsLoggedIn { get; private set; }

	public bool HasCompletedIdentityRegistration { get; set; }

	/// <summary>
	/// True from a failed login until the next one starts.
	/// </summary>
	public bool HasLoginErrorOccurred { get; private set; }

	public IImageCache FacebookImageCache { get; private set; }

	public OpenGraphData OpenGraph { get; private set; }

	protected override void Awake()
	{
		base.Awake();

		OpenGraph = new OpenGraphData();
		FacebookImageCache = FacebookImageFactory.NewCache();

		Ready();
	}

	protected override void OnDestroy()
	{
		StopListeningToSync();
		base.OnDestroy();
	}

	public void InitialiseFacebook()
	{
		// The friends, their progress and leaderboards cached on disk for the last signed-in
		// Facebook user show until a new sync replaces them (also offline).
		SingletonBehaviour<SaveManager>.Instance.WaitForFirstLoad(() =>
		{
			if (SingletonBehaviour<PlayerData>.Instance.HasFacebookUserId)
			{
				SingletonBehaviour<DataCacheManager>.Instance.ReloadData();
			}
		});
		if (_facebookInitialised)
		{
			OnInitialisationComplete();
			return;
		}
		StartFacebookInit();
	}

	private void StartFacebookInit()
	{
		if (_facebookInitialising)
		{
			return;
		}
		_facebookInitialising = true;
		FB.Init(FacebookInitialised);
	}

	private void FacebookInitialised()
	{
		_facebookInitialising = false;
		_facebookInitialised = true;
		OnInitialisationComplete();

		// A session Facebook kept from an earlier run (or a login asked for before Init finished)
		// carries on into the game's own sign-in.
		if (FB.IsLoggedIn || _loginRequestedBeforeInit)
		{
			_loginRequestedBeforeInit = false;
			PerformFacebookLogin();
		}
	}

	public void PerformFacebookLogin()
	{
		if (_loginInProgress)
		{
			return;
		}

		if (!_facebookInitialised)
		{
			_loginRequestedBeforeInit = true;
			StartFacebookInit();
			return;
		}

		int attempt = ++_attempt;
		_loginInProgress = true;
		HasLoginErrorOccurred = false;
		IsLoggedIn = false;
		// Every login registers again, so the session token is always one the server knows.
		HasCompletedIdentityRegistration = false;
		SetProgress(0f);

		OnLoginStart();

		FB.Login(LOGIN_SCOPE, result =>
		{
			if (attempt != _attempt)
			{
				return;
			}
			if (!string.IsNullOrEmpty(result.Error) || !FB.IsLoggedIn || string.IsNullOrEmpty(FB.UserId))
			{
				LoginFailed("Facebook login failed: " + result.Error);
				return;
			}

			SingletonBehaviour<PlayerData>.Instance.FacebookUserId = FB.UserId;
			SetProgress(FACEBOOK_LOGIN_PROGRESS);

			SingletonBehaviour<BackendServices>.Instance.RegisterWithIdentity(
				() => IdentityRegistered(attempt),
				() => IdentityRegistered(attempt),
				() => { if (attempt == _attempt) LoginFailed("Identity registration failed."); });
		});
	}

	/// <summary>
	/// Also reached on a conflict: the Facebook account already belongs to another game user, whose
	/// identity came with the answer and has been taken over (UpdateIdentityInformation).
	/// </summary>
	private void IdentityRegistered(int attempt)
	{
		if (attempt != _attempt)
		{
			return;
		}
		if (!HasCompletedIdentityRegistration)
		{
			LoginFailed("The identity server gave no game user id or session token.");
			return;
		}
		SetProgress(IDENTITY_PROGRESS);

		SingletonBehaviour<BackendServices>.Instance.RegisterWithMatch3Backend(
			() => Match3Registered(attempt),
			() => { if (attempt == _attempt) LoginFailed("Game server registration failed."); });
	}

	private void Match3Registered(int attempt)
	{
		if (attempt != _attempt)
		{
			return;
		}
		// Requests that need a login (the sync's) may go out from here on.
		IsLoggedIn = true;
		SetProgress(MATCH3_PROGRESS);

		SyncManager sync = SingletonBehaviour<SyncManager>.Instance;
		StopListeningToSync();
		_syncing = true;
		sync.SyncComplete += SyncCompleted;
		sync.SyncFailed += SyncFailed;
		sync.OnProgressUpdate += SyncProgressed;
		sync.PerformSync();
	}

	private void SyncProgressed()
	{
		SetProgress(MATCH3_PROGRESS + (1f - MATCH3_PROGRESS) * Mathf.Clamp01(SingletonBehaviour<SyncManager>.Instance.GetSyncProgress()));
	}

	private void SyncCompleted()
	{
		StopListeningToSync();
		_loginInProgress = false;
		SetProgress(1f);
		OnLoginSuccess();
	}

	private void SyncFailed()
	{
		StopListeningToSync();
		LoginFailed("The sync after login failed.");
	}

	private void StopListeningToSync()
	{
		if (!_syncing)
		{
			return;
		}
		_syncing = false;
		SyncManager sync = SingletonBehaviour<SyncManager>.Instance;
		if (sync != null)
		{
			sync.SyncComplete -= SyncCompleted;
			sync.SyncFailed -= SyncFailed;
			sync.OnProgressUpdate -= SyncProgressed;
		}
	}

	private void LoginFailed(string reason)
	{
		Debug.LogWarning("Login failed: " + reason);
		_attempt++;
		StopListeningToSync();
		_loginInProgress = false;
		IsLoggedIn = false;
		HasLoginErrorOccurred = true;
		SetProgress(0f);
		OnLoginFail();
	}

	/// <summary>
	/// Drops the running attempt: its remaining steps are ignored and the player stays signed out,
	/// of Facebook too, so the log-in is offered again.
	/// </summary>
	public void CancelLogin()
	{
		if (!_loginInProgress)
		{
			return;
		}
		_attempt++;
		FB.Logout();
		if (_syncing)
		{
			// The sync's later steps would need the login that is being dropped.
			SingletonBehaviour<SyncManager>.Instance.ResetSyncStatus();
		}
		StopListeningToSync();
		_loginInProgress = false;
		IsLoggedIn = false;
		SetProgress(0f);
		OnLoginCancelled();
	}

	/// <summary>
	/// Signs out of Facebook and the game. The game user id stays in PlayerData, so the next login
	/// links the same game user again; the session token is dropped.
	/// </summary>
	public void PerformLogout()
	{
		_attempt++;
		StopListeningToSync();
		_loginInProgress = false;
		FB.Logout();
		IsLoggedIn = false;
		HasCompletedIdentityRegistration = false;
		SingletonBehaviour<PlayerData>.Instance.IdentityGameSessionToken = string.Empty;
		SetProgress(0f);
		OnLogout();
	}

	public float GetLoginProgress()
	{
		return _progress;
	}

	private void SetProgress(float progress)
	{
		_progress = progress;
		OnProgressUpdate();
	}

	/// <summary>
	/// Takes the identity from an identity-server answer: the JSON body, or the response headers
	/// (which always carry it): gameUserID, sessionToken and facebookID. With conflict set the
	/// Facebook account was already linked to another game user; that user's identity replaces the
	/// one stored here.
	/// </summary>
	public void UpdateIdentityInformation(Dictionary<string, object> data, bool conflict = false)
	{
		if (data == null)
		{
			return;
		}

		string gameUserId = Find(data, "gameUserID");
		string sessionToken = Find(data, "sessionToken");
		string facebookId = Find(data, "facebookID");

		PlayerData player = SingletonBehaviour<PlayerData>.Instance;
		if (conflict && !string.IsNullOrEmpty(gameUserId) && gameUserId != player.IdentityGameUserId)
		{
			Debug.LogWarning("This Facebook account belongs to game user " + gameUserId + " (was " + player.IdentityGameUserId + "); using it.");
		}
		if (!string.IsNullOrEmpty(gameUserId))
		{
			player.IdentityGameUserId = gameUserId;
		}
		if (!string.IsNullOrEmpty(sessionToken))
		{
			player.IdentityGameSessionToken = sessionToken;
		}
		if (!string.IsNullOrEmpty(facebookId) && facebookId != player.FacebookUserId)
		{
			player.FacebookUserId = facebookId;
		}

		HasCompletedIdentityRegistration = player.HasIdentityGameUserId && !string.IsNullOrEmpty(player.IdentityGameSessionToken) &&
			!string.IsNullOrEmpty(sessionToken);
	}

	/// <summary>
	/// Header names come in any case, so the key is matched ignoring case.
	/// </summary>
	private static string Find(Dictionary<string, object> data, string key)
	{
		object value;
		if (data.TryGetValue(key, out value) && value != null)
		{
			return value.ToString();
		}
		foreach (KeyValuePair<string, object> pair in data)
		{
			if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase) && pair.Value != null)
			{
				return pair.Value.ToString();
			}
		}
		return null;
	}
}
