/*
 * Base class for a leaderboard panel. It shows cached scores for a level at once and then requests
 * fresh ones, or shows a login prompt when the player is not logged in to Facebook. Awake
 * subscribes to the login manager's success, fail and cancel events, and OnDestroy removes them. A
 * successful login runs the callback stored by the two-argument ShowForLevel. Subclasses supply
 * how scores are drawn and how the panel is cleared.
 */
using Match3;
using System.Collections.Generic;
using UnityEngine;

public abstract class LeaderboardUI : MonoBehaviour
{
	public GameObject _notLoggedInLabel;

	public GameObject _offlineLabel;

	public UIEventListener _LoginButton;

	protected string _levelId = string.Empty;

	/// <summary>
	/// Starts as a no-op so a login success before any ShowForLevel call has nothing to run.
	/// </summary>
	protected System.Action _loggedInCallback = delegate
	{
	};

	protected List<GameObject> children = new List<GameObject>();

	protected virtual void Awake()
	{
		_LoginButton.onClick += AttemptFacebookLogin;
		SingletonBehaviour<LoginManager>.Instance.OnLoginSuccess += HandleOnLoginSuccess;
		SingletonBehaviour<LoginManager>.Instance.OnLoginFail += HandleOnLoginFail;
		SingletonBehaviour<LoginManager>.Instance.OnLoginCancelled += HandleOnLoginCancelled;
	}

	private void OnDestroy()
	{
		SingletonBehaviour<LoginManager>.Instance.OnLoginSuccess -= HandleOnLoginSuccess;
		SingletonBehaviour<LoginManager>.Instance.OnLoginFail -= HandleOnLoginFail;
		SingletonBehaviour<LoginManager>.Instance.OnLoginCancelled -= HandleOnLoginCancelled;
	}

	public virtual void ShowForLevel(string levelId, System.Action userLoggedInToFacebook)
	{
		_levelId = levelId;
		ResetLeaderboard();
		if (!SingletonBehaviour<LoginManager>.Instance.IsLoggedIn)
		{
			_loggedInCallback = userLoggedInToFacebook;
			NotLoggedIn();
		}
		else
		{
			ShowCachedHighScores(_levelId);
			ScoreUtils.RequestHighScoresForLevel(_levelId, LeaderboardCompleteCallback, LeaderboardFailedCallback);
		}
	}

	/// <summary>
	/// Skips the reset and the login check, so it fits callers that already know the player is
	/// logged in, such as the stored login callback.
	/// </summary>
	public virtual void ShowForLevel(string levelName)
	{
		_levelId = levelName;
		ShowCachedHighScores(levelName);
		ScoreUtils.RequestHighScoresForLevel(_levelId, LeaderboardCompleteCallback, LeaderboardFailedCallback);
	}

	protected virtual void LeaderboardFailedCallback(ServiceReturnError error)
	{
		// The callback can arrive after the object is destroyed. Unity's overloaded equality makes
		// a destroyed object compare equal to null, so the method returns early.
		if (this == null || base.gameObject == null)
		{
			return;
		}
		base.gameObject.SetActive(value: true);
		List<Score> offlineLeaderboard = ScoreUtils.GetOfflineLeaderboard(_levelId);
		// The offline label shows only when no cached board exists for the level. Otherwise the
		// cached scores drawn earlier stay on screen.
		if (offlineLeaderboard == null)
		{
			_offlineLabel.gameObject.SetActive(value: true);
		}
		_notLoggedInLabel.gameObject.SetActive(value: false);
	}

	protected virtual void NotLoggedIn()
	{
		base.gameObject.SetActive(value: true);
		_notLoggedInLabel.gameObject.SetActive(value: true);
	}

	protected virtual void AttemptFacebookLogin(GameObject go)
	{
		_offlineLabel.gameObject.SetActive(value: false);
		_notLoggedInLabel.gameObject.SetActive(value: false);
		// The button's collider is disabled so it can't be pressed again while login runs. The
		// fail and cancel handlers turn it back on.
		_LoginButton.collider.enabled = false;
		SingletonBehaviour<LoginManager>.Instance.PerformFacebookLogin();
	}

	private void HandleOnLoginSuccess()
	{
		_loggedInCallback();
	}

	protected virtual void HandleOnLoginFail()
	{
		_notLoggedInLabel.gameObject.SetActive(value: true);
		_LoginButton.collider.enabled = true;
	}

	protected virtual void HandleOnLoginCancelled()
	{
		_notLoggedInLabel.gameObject.SetActive(value: true);
		_LoginButton.collider.enabled = true;
	}

	protected virtual void ShowCachedHighScores(string levelName)
	{
		// Reads the cache by _levelId rather than the levelName argument. Both callers set
		// _levelId to the same value first.
		List<Score> offlineLeaderboard = ScoreUtils.GetOfflineLeaderboard(_levelId);
		if (offlineLeaderboard != null)
		{
			UpdateLeaderboardUI(offlineLeaderboard);
		}
	}

	protected abstract void UpdateLeaderboardUI(List<Score> scores);

	public abstract void ResetLeaderboard();

	protected virtual void LeaderboardCompleteCallback(List<Score> scores)
	{
		UpdateLeaderboardUI(scores);
		// Fresh scores replace the cached ones on screen, then the cache manager is told to update
		// its stored data.
		SingletonBehaviour<DataCacheManager>.Instance.UpdateCachedData();
	}
}
