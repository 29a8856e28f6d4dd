using UnityEngine;

[RequireComponent(typeof(ButtonAnalyticsSender))]
// Animates `UIButton` objects with scale tweening for idle pulses, button presses, and release.
public class ButtonAnimation : MonoBehaviour
{
	#region Inspector
	public NonUniformVectorAnimation _IdleAnimation;
	public NonUniformVectorAnimation _TouchDownAnimation;
	public NonUniformVectorAnimation _TouchUpAnimation;

	public bool _ShowsIdleAnimation = false;
	public float _TimeBetweenIdleAnims = 2.0f;
	#endregion
	
	// Returns whether this button is currently doing no animations.
	public bool IsIdle { get { return _currentAnim == null && !_touchDown; } }

	// Whether we should start playing an idle animation.
	private bool ShouldPlayIdleAnimation
	{
		get
		{
			return _ShowsIdleAnimation && IsIdle && _timeToNextIdleAnim <= 0f;
		}
	}

	// Our currently playing animation.
	private NonUniformVectorAnimation CurrentAnimation
	{
		get { return _currentAnim; }
		set {
			_currentAnim = value;
			_timeInAnim = 0f;
			ResetIdleTime();
		}
	}

	private float _timeToNextIdleAnim;
	private NonUniformVectorAnimation _currentAnim = null;
	private float _timeInAnim = 0f;
	private bool _touchDown = false;
	
	private float _deltaTime;
	private float _timeAtLastFrame;
	private float _timeAtCurrentFrame;
	
	// Reset the counter to the next time to play our idle animation.
	private void ResetIdleTime()
	{
		_timeToNextIdleAnim = _TimeBetweenIdleAnims;
	}
	
	private void OnEnable()
	{
		ResetIdleTime();
	}
	
	private void Update()
	{
		// Real time is used so the animations keep running while game time is scaled or paused. On
		// the first frame, the delta covers the whole time since startup.
		_timeAtCurrentFrame = Time.realtimeSinceStartup;
		_deltaTime = _timeAtCurrentFrame - _timeAtLastFrame;
		_timeAtLastFrame = _timeAtCurrentFrame;
		if (IsIdle) _timeToNextIdleAnim -= _deltaTime;
		if (ShouldPlayIdleAnimation) PlayIdleAnimation();
		UpdateAnimation();
	}
	
	private void OnPress(bool down)
	{
		_touchDown = down;
		// Going through the property restarts animation time and the idle countdown on every press
		// and release.
		CurrentAnimation = down ? _TouchDownAnimation : _TouchUpAnimation;
	}
	
	private void PlayIdleAnimation()
	{
		// The backing field is set directly so _timeInAnim is not reset. The idle pulse therefore
		// continues from where the last animation ended, and it must be reset when that animation
		// finishes.
		_currentAnim = _IdleAnimation;
	}
	
	private void UpdateAnimation()
	{
		if (CurrentAnimation == null) return;
		
		_timeInAnim += _deltaTime;
		Vector3 animAmount = _currentAnim.EvaluateForTime(_timeInAnim);
		Vector3 sizeVector = animAmount;
		transform.localScale = sizeVector;
		
		// Clearing through the property resets the animation time and the idle countdown, so the
		// next pulse waits the full interval.
		if (_timeInAnim >= _currentAnim._AnimationLength) CurrentAnimation = null;
	}
	
	private enum State
	{
		IDLE,
		PLAYING_IDLE_ANIM
	}
}
