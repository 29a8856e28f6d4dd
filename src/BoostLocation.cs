using System;
using UnityEngine;

/// <summary>
/// This class implements the functionality for indicating the location that is targeted by a currently applied boost
/// (Like the hammer for instance). The main duty for this class is to show (and hide) a sprite with a gfx at a certain
/// location. The location is relative to the BoostLocation game object.
/// </summary>
public class BoostLocation : MonoBehaviour 
{
	/// <summary> The time it takes when sprite fades in or out.</summary>
	private const float FADE_TIME = 0.4f;

	/// <summary> The panel that contains the main sprite.</summary>
	private UIPanel _mainPanel;

	/// <summary> The state this object is in. </summary>
	private State _state;

	/// <summary> The time in seconds this object is visible on screen while showing in the current state. </summary>
	private float _timeTilHide;

	/// <summary> A flag that makes the panel into its proper state when spawning. </summary>
	private bool _init;

	/// <summary> A sprite tween for controlling fade.</summary>
	private GoTween _spriteTween;
	
	/// <summary>
	/// Reflects the possible states this object can be in.
	/// </summary>
	private enum State
	{
		HIDDEN,			// Sprite is not visible.
		APPEARING,		// Sprite is appearing right now (tween is playing probably).
		VISIBLE,		// Sprite is visible.
		HIDING,			// Sprite is hiding right now (tween is playing probably).
	}

	/// <summary>
	/// Set only by ShowAtPosition; false means the sprite stays visible until Hide() is called.
	/// </summary>
	private bool _countDown;


	/// <summary>
	/// Standard MonoBehaviour Start method hook.
	/// </summary>
	private void Start()
	{
		_mainPanel = gameObject.GetComponent<UIPanel>();
		_mainPanel.alpha = 0;
		_state = State.HIDDEN;
		_timeTilHide = 0.0f;

		_init = true;
	}

	/// <summary>
	/// Standard MonoBehaviour Update method hook.
	/// </summary>
	private void Update()
	{
		// Resets again on the first frame after Start, undoing anything that ran between Start and
		// this Update.
		if ( _init )
		{
			_mainPanel.alpha = 0;
			_state = State.HIDDEN;
			_timeTilHide = 0.0f;

			_init = false;
		}		

		// See if sprite should hide.
		if ( _state == State.VISIBLE && _countDown )
		{
			_timeTilHide -= Time.deltaTime;
			if ( _timeTilHide <= 0.0f )
			{
				Hide();
			}
		}
	}


	/// <summary>
	/// Checks if the breadcrumb is visible at some location.
	/// </summary>
	/// <returns> True if breadcrumb is visible, false otherwise. </returns>
	public bool IsVisibleAtLocation()
	{
		return ( _state == State.APPEARING || _state == State.VISIBLE );
	}


	/// <summary>
	/// Shows this object at a certain position.
	/// </summary>
	/// <param name="position">The position to show it a.</param>
	/// <param name="timeToShowFor"> Specify how long to show the sprite for. Use negative values to show
	/// indefinitely until Hide() method is called.</param>
	public void ShowAtPosition( Vector3 position, float timeToShowFor )
	{
		// Set show time.
		_timeTilHide = timeToShowFor;
		// A negative time disables the countdown, so Update never hides the sprite and it stays
		// until Hide() is called; zero still counts down and hides on the next visible frame.
		_countDown = (timeToShowFor >= 0.0f);

		// Set position.
		transform.localPosition = new Vector3( position.x, position.y, transform.localPosition.z );

		
		// Set sprite state.
		if ( _state == State.HIDDEN || _state == State.HIDING )
		{
			// Only a hidden or hiding sprite starts a fade-in; calling again while appearing or
			// visible just moves it and resets the timer.
			_state = State.APPEARING;
			TweenAlpha( _mainPanel, 1.0f, () => { _state = State.VISIBLE; } );
		}
	}


	///<summary>
	///Hides this instance.
	///</summary>
	public void Hide()
	{
		// Set sprite state.
		if ( _state != State.HIDING && _state != State.HIDDEN )
		{
			_state = State.HIDING;
			// The state becomes HIDDEN only when the fade completes, so IsVisibleAtLocation is
			// false from the moment hiding starts.
			TweenAlpha( _mainPanel, 0.0f, () => { _state = State.HIDDEN; } );
		}
	}

	private void TweenAlpha( object owner, float target, System.Action callback )
	{ 
		// Destroying the running tween first keeps an interrupted fade from finishing later and
		// overwriting the state set by the newer one.
		if ( _spriteTween != null )
			_spriteTween.destroy();

		_spriteTween = Go.to( owner, FADE_TIME, new GoTweenConfig().floatProp("alpha", target ).onComplete( ( tween ) => { callback(); } ) );
	}
}
