using System;
using UnityEngine;

/// <summary>
/// This class implements the functionality of an animated swap between two gem tiles. It is shown during bosses turn
/// and will show a small/large hand (depending on variation) tweening between the two locations.
/// </summary>
public class BossHand : MonoBehaviour 
{
	/// <summary>
	/// Reflects the possible state of fade this object can be in.
	/// </summary>
	private enum Fade
	{
		In,		// Fading in.
		Out,	// Fading out.
		None,	// Not fading at all.
	}

	/// <summary> The <see cref="UITexture"/> we use for the hand graphics. </summary>
	public UITexture _Texture;

	/// <summary>The actual target position for hand. This is set when we find a valid move and want tp tween to it.</summary>
	private Vector3? _targetPosition;
	/// <summary> The callback object for when hand has moved to its target. </summary>
	private Action _moveCompleteCallback;
	/// <summary> Speed of the hand. </summary>
	private float _speed;
	/// <summary> Time to wait in target state, before doing other stuff. </summary>
	private float _timeToWait;
	/// <summary> Flag that tells us if we are waiting a certain time in target state, before we do the next step. </summary>
	private bool _waitingAfterMove;
	/// <summary> Holds the time when we entered the wait state. </summary>
	private float _waitStartTime;
	
	/// <summary> The speed to move with when we want to swap (proper speed during evaluation phase). </summary>
	public float _SwapSpeed = 1.0f;
	/// <summary> The speed to move with when we don't want it to be part of evaluation phase. </summary>
	public float _MoveSpeed = 1.0f;
	/// <summary> The time in seconds to wait for until doing stuff after reached target. </summary>
	public float _TimeToWaitAfterMove = 0.5f;
	/// <summary> The time it takes to fade colors in or out. </summary>
	public float _FadeTime = 0.5f;

	/// <summary>
	/// Copied from the last Move call; only MoveAfterSwap sets it to true.
	/// </summary>
	private bool _deactivateAfterMove = true;
	/// <summary> The state we are in.</summary>
	private Fade _fade = Fade.None;

	/// <summary>
	/// Standard unity hook called each frame to update object state.
	/// </summary>
	private void Update()
	{
		// See if we are moving to some place.
		if ( _targetPosition != null )
		{
			// If we are waiting.
			if ( _waitingAfterMove )
			{
				// The callback fires only after the hand has reached its target and waited, not on
				// arrival.
				if ( Time.time > _waitStartTime + _timeToWait )
				{
					_targetPosition = null;
					_waitingAfterMove = false;
					// After MoveAfterSwap the hand is deactivated, which also stops its Update;
					// the other moves leave it active for the next step.
					gameObject.SetActive(!_deactivateAfterMove);

					// Call move complete callback.
					if ( _moveCompleteCallback != null )
					{
						// Cleared before the call so a callback that starts a new Move keeps its
						// own callback.
						Action callback = _moveCompleteCallback;
						_moveCompleteCallback = null;
						callback();
					}
				}

				// We are waiting, no update or anything is needed.
				return;
			}

			// Not waiting, so get actual world position.
			Vector3 targetVec = ((Vector3)_targetPosition);
			Vector3 deltaVec = targetVec - transform.localPosition;
			float delta = _speed * Time.deltaTime;
			
			// Is our unit-vector shorter than the delta, i.e. did we pass the target?
			if (delta > deltaVec.magnitude)
			{
				// If so, just set us to the end pos and clean up.
				transform.localPosition = targetVec;

				_waitingAfterMove = true;
				_waitStartTime = Time.time;
			}
			else
			{
				// Not passed yet, so update position.
				transform.localPosition += deltaVec.normalized * delta;
			}

			// Measured from before this frame's step, so it is the time left at the start of the
			// frame.
			float timeTilReached = deltaVec.magnitude / _speed;

			// Update fade if it is active..			
			if ( _fade == Fade.In )
			{
				if (_Texture.color.a < 1.0f)
				{
					Color tempColor = _Texture.color;
					// Alpha rises by deltaTime over _FadeTime each frame, e.g. 0.5 s gives 2 per
					// second; it can pass 1 on the last step.
					tempColor.a += 1.0f / _FadeTime * Time.deltaTime;
					_Texture.color = tempColor;
				}
			}
			else if ( _fade == Fade.Out )
			{
				// Fade-out starts only within the last _FadeTime seconds before arrival, so the
				// hand reaches the target just as it vanishes.
				if ( _Texture.color.a > 0.0f && timeTilReached < _FadeTime )
				{
					Color tempColor = _Texture.color;
					tempColor.a -= 1.0f / _FadeTime * Time.deltaTime;
					_Texture.color = tempColor;
				}
			}
		}
	}

	/// <summary>
	/// Performs the swap operation in the boss turn evaluation phase, where we move to the indicated positions on the screen.
	/// </summary>
	/// <param name="startPosition"> The starting position where the hand will be moved to and appear. </param>
	/// <param name="endPosition"> The end position where the hand will swap from and to, i.e where it will move to and back from. </param>
	/// <param name="moveCompleteCallback"> The callback to call when move is complete. </param>
	public void DoSwap(Vector3 startPosition, Vector3 endPosition, Action moveCompleteCallback )
	{
		Move( startPosition, endPosition, _SwapSpeed, _TimeToWaitAfterMove, false, Fade.None, moveCompleteCallback );
	}

	/// <summary>
	/// Moves the hand before the swap. This should be called before evaluation phase in achievements. 
	/// Moves and fades from a bit of screen and into the end position.
	/// </summary>
	public void MoveBeforeSwap(Vector3 startPosition, Vector3 endPosition, Action moveCompleteCallback )
	{
		Move( startPosition, endPosition, _MoveSpeed, _TimeToWaitAfterMove, false, Fade.In, moveCompleteCallback );
	}

	/// <summary>
	/// Moves the hand after the swap. This should be called after the evaluation phase in achievements.
	///  Moves and fades from the end position and into some other part of the screen.
	/// </summary>
	public void MoveAfterSwap(Vector3 startPosition, Vector3 endPosition )
	{
		Move( startPosition, endPosition, _MoveSpeed, _TimeToWaitAfterMove, true, Fade.Out, null );
	}

	/// <summary>
	/// Calling this during a move or wait replaces the target and callback, so the earlier callback
	/// never fires.
	/// </summary>
	private void Move(Vector3 startPosition, Vector3 endPosition, float speed, float waitTime, bool deactivateAfterMove, Fade fade, Action moveCompleteCallback )
	{
		// Activated first because a previous MoveAfterSwap may have deactivated it.
		gameObject.SetActive(true);
		transform.localPosition = startPosition;
		_targetPosition = endPosition;

		_moveCompleteCallback = moveCompleteCallback;
		_speed = speed;
		_timeToWait = waitTime;
		_deactivateAfterMove = deactivateAfterMove;
		
		// Set initial fade.
		_fade = fade;
		// Fade-in starts from transparent; every other fade starts fully opaque.
		if ( _fade == Fade.In )
		{
			Color temp = _Texture.color;
			temp.a = 0.0f;
			_Texture.color = temp;
		}
		else
		{
			Color temp = _Texture.color;
			temp.a = 1.0f;
			_Texture.color = temp;
		}
	}
}
