/*
 * Moves a token toward a target at constant speed each frame and calls a callback once on arrival.
 * It also tweens its scale, with a way back to the scale it had before the tween, and loads a
 * picture when its ID changes.
 */
using System;
using UnityEngine;

public class PlayerMapToken : MonoBehaviour
{
	private float _movementSpeed;
	
	private System.Action _arrivedAtTargetCallback = () => { };
	
	private Vector3 _originalScale;
	
	public FacebookUITextureLookup _FacebookUITexture;
	public UISprite _Border;
	
	private string		_facebookID = string.Empty;
	public string FacebookID
	{
		get 
		{
			return _facebookID;
		}
		
		set
		{
			// Reloads the picture only when the ID changes. ClearFacebookPhoto empties the ID, so
			// the same ID can load again afterwards.
			if (_facebookID != value)
			{
				_facebookID = value;
				_FacebookUITexture.SetData(_facebookID, FacebookPhotoLoaded);
			}
		}
	}

	public bool IsMoving {get;private set;}
	private Vector3?	_targetPosition;
	
	void OnDestroy()
	{
		_FacebookUITexture = null;
	}
	
	private void FacebookPhotoLoaded()
	{
		
	}
	
	public void MoveToPosition(Vector3 position, float duration, Action callBack = null)
	{
		IsMoving = true;
		// Z is kept so the move stays in the token's plane. Speed is distance over duration, so 4
		// units in 2 seconds gives 2 per second. A null callback keeps any callback stored
		// earlier.
		position.z = this.transform.position.z;
		
		_targetPosition = position;
		
		_movementSpeed = ((Vector3)_targetPosition - this.transform.position).magnitude / duration;
		
		if (callBack != null)
		{
			_arrivedAtTargetCallback = callBack;
		}
	}

	public void TweenToScale(Vector3 newScale, float duration)
	{
		// The scale is stored on every call, so after two tweens in a row TweenToOriginalScale
		// returns to the start of the second.
		_originalScale = transform.localScale;
		
		Go.to(transform, duration, new GoTweenConfig().vector3Prop("localScale", newScale, false));
	}
	
	public void TweenToOriginalScale(float duration)
	{
		TweenToScale(_originalScale, duration);
	}
	
	void Update()
	{
		if (_targetPosition == null)
			return;
		
		Vector3 deltaY = (Vector3)_targetPosition - this.transform.position;
		
		// Snaps to the target when the remaining distance fits within this frame's step, so the
		// token does not overshoot.
		if (deltaY.magnitude <= Time.deltaTime * _movementSpeed)
		{
			IsMoving = false;
			this.transform.position = (Vector3)_targetPosition;
			
			System.Action arrivedCallback = _arrivedAtTargetCallback;
			// Reset and clear the target before invoking so the callback runs only once per move.
			_arrivedAtTargetCallback = () => {};
			
			_targetPosition = null;
			
			arrivedCallback();
		}
		else
		{
			deltaY.Normalize();
			
			this.transform.position += Time.deltaTime * _movementSpeed * deltaY;
		}
	}
	
	public void ClearFacebookPhoto()
	{
		_FacebookUITexture.ShowDefaultTexture();
		_facebookID = string.Empty;
	}
}
