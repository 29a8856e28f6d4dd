/*
 * Shows how many friends are locked in, as a label and a fill bar. It recounts whenever the
 * model's friend list changes. Each frame it eases the visible fill towards the latest target and
 * raises ProgressBarFull while that target is 1.
 */
using System.Linq;
using UnityEngine;

public class MultiFriendSelectorProgressBar : MonoBehaviour 
{
	public UILabel _ProgressBarLabel;
	public UISprite _ProgressBarFill;

	public event System.Action ProgressBarFull = delegate{};

	private IMultiFriendSelectorFriendModel _model;
	private int _totalLockedInFriends;
	private int _totalFriends;
	private float _lastUpdateTime;
	private float _progressBarFillAmount;

	public void Initialise(IMultiFriendSelectorFriendModel model)
	{
		_model = model;

		_model.FriendListChangedAction += OnFriendListChanged;
		OnFriendListChanged();

		_ProgressBarFill.fillAmount = 0f;
	}

	private void OnFriendListChanged()
	{
		_totalFriends = _model.Friends.Count;
		// Locked-in friends are counted by scanning the whole list on each change.
		_totalLockedInFriends = _model.Friends.Where(friend => friend.IsLockedIn).Count();

		_ProgressBarLabel.text = string.Format(SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey("MFS_X_OUT_OF_X_FRIENDS"), _totalLockedInFriends, _totalFriends );
		Debug.Log("OFLC " + _ProgressBarLabel.text);
		// With zero friends the target is 0 rather than 0/0, so the bar target stays a number.
		_progressBarFillAmount = _totalFriends > 0 ? (float) _totalLockedInFriends / _totalFriends : 0f;

		if(_totalLockedInFriends > 0)
		{
			SoundManager.Instance.PlaySound(SoundManager.SoundType.UI_INVITE);
		}
	}
	
	private void Update()
	{
		// Uses unscaled real time, so the fill still moves while game time is paused or scaled.
		float deltaTimeUpdated = Time.realtimeSinceStartup-_lastUpdateTime;
    	_lastUpdateTime = Time.realtimeSinceStartup;

		// The lerp factor is sin(dt × 2π). At 60 frames per second, dt ≈ 0.0167 gives about 0.105,
		// closing roughly a tenth of the gap each frame.
		_ProgressBarFill.fillAmount = Mathf.Lerp(_ProgressBarFill.fillAmount, _progressBarFillAmount, Mathf.Sin(deltaTimeUpdated*Mathf.PI*2) );
		
		// Fires on every frame while all friends are locked in, not just once. Listeners must
		// unsubscribe themselves.
		if(_progressBarFillAmount == 1f)
		{
			ProgressBarFull();
		}
	}

	/// <summary>
	/// Only the drawn fill is cleared. The target stays, so Update eases back towards it.
	/// </summary>
	public void Reset()
	{
		_ProgressBarFill.fillAmount = 0f;
	}

	public int TotalLockedInFriends 
	{
		get
		{
			return _totalLockedInFriends;
		}
	}

	public int TotalFriends 
	{
		get
		{
			return _totalFriends;
		}
	}
}
