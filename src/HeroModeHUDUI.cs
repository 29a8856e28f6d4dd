/*
 * Runs the hero-mode (ChopChop) HUD presentation for a tier and reports when it is finished.
 * Completion needs two signals: _animComplete, set by AnimComplete either directly or from Update
 * once Time.time passes _timeOfCompletion, and _endEventArrived, set by EventComplete. When both
 * are set, Completed notifies the Match3 controller once and flushes the queued callbacks.
 * Portrait orientation selects popup clips, while landscape tier 3 plays the swing animation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Match3;

public class HeroModeHUDUI : MonoBehaviour
{
	public GameObject _ChopChopSwingContainer;
	public Animation _ChopChopSwingAnimation;
	public Animation _ChopChopPopupAnimation;
	public GameObject _ChopChopPopupContainer;
	public GameObject _RainbowPopup;
	
	public WinLoseMessage _winLoseMessage;
	
	private bool _showingHeroMode = false;
	
	private List<Action> _onCompleteCallbacks = new List<Action>();
	private bool _isComplete = false;
	/// <summary>
	/// Time after which Update treats the animation as finished. It is only ever pushed later while
	/// showing, then padded by _DelayAfterCompletion.
	/// </summary>
	private float _timeOfCompletion;
	
	public float _MessageDisplayTime = 1.0f;
	public float _DelayAfterCompletion = 0.5f;
	
	private bool _animComplete = false;
	private bool _endEventArrived = false;
	
	private void Awake()
	{
		// Reset needs the container references assigned, because it is called this early.
		Reset();
		
		// Reset game objects that have had their active-ness switched so we can test prefabs in scene.
		if (_winLoseMessage.gameObject.activeSelf) {
			_winLoseMessage.gameObject.SetActive(false);
		}
		
	}
	
    /// <summary>
    /// Unlike Reset, this also clears both completion flags and the completion time, so a retry
    /// starts with no leftover signals.
    /// </summary>
    public void ResetForRetry()
    {
        Reset();
        _showingHeroMode = false;
        _isComplete = false;
        _timeOfCompletion = 0.0f;
        
        _animComplete = false;
        _endEventArrived = false;
    }
	
	
	
	private void Update()
	{
        if(!_showingHeroMode || _isComplete) return;

        // AnimComplete is called at most once per showing, because the flag it sets stops this
        // check.
        if(!_animComplete && Time.time > _timeOfCompletion)
            AnimComplete();
	}

	private void ShowChopChopSwing()
	{
		// Hacky way to fix Burst 1 bug when animation could finish early and cause problems
		if(_timeOfCompletion < Time.time + _ChopChopSwingAnimation.clip.length)
		{
			// Takes the later of the existing deadline and the clip's end. For example, at
			// Time.time 10 with a 2 s clip, a deadline of 11 becomes 12.
			_timeOfCompletion = Time.time + _ChopChopSwingAnimation.clip.length;
		}
		
        _ChopChopSwingContainer.SetActive(true);
        _ChopChopSwingAnimation.Play();
	}
	
	private string GetTier2Anim()
	{
		string anim = string.Empty;
		
		// Portrait uses a different tier-2 clip name. Both names must exist as clips on
		// _ChopChopPopupAnimation.
		if(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT)
		{	
			anim = "ChopChopPopup_5moves_iPhone";
		}
		else
		{
			anim = "ChopChopPopup";
		}
		
		return anim;
	}

	private void ShowChopChopPopup(int tier)
	{
        AnimationClip clip = null;
		
        switch(tier){
            case 2:
                clip = _ChopChopPopupAnimation.GetClip(GetTier2Anim());
                break;
            case 3:
                clip = _ChopChopPopupAnimation.GetClip("ChopChopPopup_iPhone");
                // Tier 3 additionally shows the rainbow popup, which Reset hides again.
                _RainbowPopup.SetActive(true);
                break;
        }
		
		// Hacky way to fix Burst 1 bug when animation could finish early and cause problems
		if(_timeOfCompletion < Time.time + clip.length)
		{
			_timeOfCompletion = Time.time + clip.length;
		}
		
        _ChopChopPopupContainer.SetActive(true);
        // Plays by the clip's name, so the clip looked up above must come from this same Animation
        // component.
        _ChopChopPopupAnimation.Play(clip.name);
	}
	
	/// <summary>
	/// The flags are cleared before the tier runs, so a new showing cannot complete on signals left
	/// from the previous one.
	/// </summary>
	public void ShowHeroMode(HeroModeController.HeroModeTier heroModeTier)
	{
        _isComplete = false;
        _showingHeroMode = true;
        
        _animComplete = false;
        _endEventArrived = false;
        
        switch(heroModeTier)
        {
            case HeroModeController.HeroModeTier.TIER_1:
                ShowTier1();
                break;
            case HeroModeController.HeroModeTier.TIER_2:
                ShowTier2();
                break;
            case HeroModeController.HeroModeTier.TIER_3:
                ShowTier3();
                break;
            default:
                break;
        }
		
		// Add a bit of time onto the time after which we say we're complete.
		_timeOfCompletion += _DelayAfterCompletion;
	}

    private void ShowTier1()
    {
		// do nothing for now.
    }

	private void ShowTier2()
	{
		ShowChopChopPopup(2);
	}

    private void ShowTier3()
    {
        DeviceManager.OrientationType currentOrientationType = SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation;
		switch(currentOrientationType)
		{
			case DeviceManager.OrientationType.PORTRAIT:
				ShowChopChopPopup(3);
				break;
			case DeviceManager.OrientationType.LANDSCAPE:
			default:
				ShowChopChopSwing();
				break;
		}
		
    }

	public void Reset()
	{
		_ChopChopSwingContainer.SetActive(false);
		_ChopChopPopupContainer.SetActive(false);
		if(_RainbowPopup != null)
		{
			_RainbowPopup.SetActive(false);
		}
		
		// Zeroes only the y Euler angle of the swing container and keeps x and z.
		Vector3 rotation = _ChopChopSwingContainer.transform.localRotation.eulerAngles;
        rotation.y = 0;
        _ChopChopSwingContainer.transform.localRotation = Quaternion.Euler(rotation);
		
		// Leaves _animComplete and _endEventArrived as they are. ResetForRetry and ShowHeroMode
		// clear them.
		_isComplete = false;
		_showingHeroMode = false;
	}
	
	public void CallbackWhenCompleted(Action onCompleteCallback)
	{
		// Once complete, callbacks run at once. Otherwise they wait for Completed.
		if (_isComplete)
		{
			onCompleteCallback();
		}
		else
		{
			_onCompleteCallbacks.Add(onCompleteCallback);
		}
	}
	
	public void AnimComplete()
	{
		_animComplete = true;
		CheckComplete();
	}
	
	public void EventComplete()
	{
		_endEventArrived = true;
		CheckComplete();
	}
	
	/// <summary>
	/// Sets no flag of its own. It only re-checks whether both completion signals are already in.
	/// </summary>
	public void MoshlingAnimated()
	{
		CheckComplete();
	}
	
	private void CheckComplete()
	{
		// The !_isComplete guard keeps Completed from running twice when both signals have arrived
		// and a later call checks again.
		if(_animComplete && _endEventArrived && !_isComplete)
		{
			Completed();
		}
	}
	
	private void Completed()
	{
		SingletonBehaviour<Match3Controller>.Instance.HandleGoBananasComplete();
		
		_isComplete = true;
		
		// The list is copied and cleared first, so callbacks added during the loop run
		// immediately, because _isComplete is already true.
		List<Action> callbacks = new List<Action>(_onCompleteCallbacks);
		_onCompleteCallbacks.Clear();
		
		foreach (Action callback in callbacks)
		{
			callback();
		}
	}

	
	
}
