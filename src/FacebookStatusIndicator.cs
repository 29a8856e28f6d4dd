/*
 * Shows a spinner while the SyncManager is syncing, then a success or failure badge that shrinks
 * away after a delay. Awake subscribes only to SyncStarted. The complete and failed handlers are
 * attached on each start and detached by whichever fires first, so one result is shown per sync.
 * OnDisable removes all three subscriptions.
 */
using UnityEngine;

public class FacebookStatusIndicator : MonoBehaviour
{
	private static float TWEEN_TIME = 0.1f;

	public UISprite _SpinnerSprite;
	public GameObject _Syncing;
	public GameObject _SyncFailed;
	public GameObject _SyncComplete;

	private void Awake()
	{
		SingletonBehaviour<SyncManager>.Instance.SyncStarted += ShowSyncStart;
		Reset();
	}

	private void Update()
	{
		if (SingletonBehaviour<SyncManager>.Instance.CurrentSyncStatus == SyncManager.SyncStatus.SYNC_ACTIVE)
		{
			// Spins at 40 degrees per second while a sync is active; the rotation is cleared when
			// a result arrives.
			_SpinnerSprite.transform.Rotate(Vector3.back, 40 * Time.deltaTime);
		}
	}

	private void  ShowSyncStart()
	{
		SingletonBehaviour<SyncManager>.Instance.SyncComplete += ShowSyncComplete;
		SingletonBehaviour<SyncManager>.Instance.SyncFailed += ShowSyncError;
		
		_Syncing.SetActive(true);
		_SyncFailed.SetActive(false);
		_SyncComplete.SetActive(false);
		// Restores full scale, undoing the shrink left by the previous result's tween.
		Vector3 scale = new Vector3(1, 1, 1);
		transform.localScale = scale;
	}

	private void ShowSyncComplete()
	{
		SingletonBehaviour<SyncManager>.Instance.SyncComplete -= ShowSyncComplete;
		SingletonBehaviour<SyncManager>.Instance.SyncFailed -= ShowSyncError;
		
		_Syncing.SetActive(false);
		_SyncFailed.SetActive(false);
		_SyncComplete.SetActive(true);
		_SpinnerSprite.transform.rotation = Quaternion.identity;

		// After a 1 second delay, shrinks to 0.1 over TWEEN_TIME regardless of Time.timeScale,
		// then hides every badge. The scale stays at 0.1 until the next sync start resets it.
		Go.to(transform,
			TWEEN_TIME,
			new GoTweenConfig()
				.vector3Prop("localScale", new Vector3(0.1f, 0.1f, 1))
				.setDelay(1f)
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.onComplete(obj => { Reset(); }));
	}

	private void ShowSyncError()
	{
		SingletonBehaviour<SyncManager>.Instance.SyncComplete -= ShowSyncComplete;
		SingletonBehaviour<SyncManager>.Instance.SyncFailed -= ShowSyncError;
		
		_Syncing.SetActive(false);
		_SyncFailed.SetActive(true);
		_SyncComplete.SetActive(false);
		_SpinnerSprite.transform.rotation = Quaternion.identity;

		Go.to(transform,
			TWEEN_TIME,
			new GoTweenConfig()
				.vector3Prop("localScale", new Vector3(0.1f, 0.1f, 1))
				.setDelay(1f)
				.setUpdateType(GoUpdateType.TimeScaleIndependentUpdate)
				.onComplete(obj => { Reset(); }));
	}

	/// <summary>
	/// Hides all three states; the spinner object itself is not touched.
	/// </summary>
	private void Reset()
	{
		_Syncing.SetActive(false);
		_SyncFailed.SetActive(false);
		_SyncComplete.SetActive(false);
	}

	private void OnDisable()
	{
		SingletonBehaviour<SyncManager>.Instance.SyncStarted -= ShowSyncStart;
		SingletonBehaviour<SyncManager>.Instance.SyncComplete -= ShowSyncComplete;
		SingletonBehaviour<SyncManager>.Instance.SyncFailed -= ShowSyncError;
	}
}
