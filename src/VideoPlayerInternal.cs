/*
 * Base for platform video back ends. PlayVideoWhenReady stores a request, and the next Update
 * hands it to the overridable PlayVideo. Subclasses report progress through SetVideoState, which
 * turns PLAYING into the ready event and COMPLETE into the completion event.
 */
using System;
using UnityEngine;

public abstract class VideoPlayerInternal : MonoBehaviour
{	
	public enum VideoState
	{
		NOT_STARTED,
		READY_TO_PLAY,
		PLAYING,
		COMPLETE
	}
	
	protected VideoState _videoState;
	public VideoState State
	{
		get
		{
			return _videoState;
		}
		private set
		{
			_videoState = value;
		}
	}
	
	public VideoPlayer VideoPlayer { get; set; }
	
	//protected variables
	protected Color _bgColor = Color.white;
	protected VideoPlayer.VideoScalingMode _fullScreenScalingMode = VideoPlayer.VideoScalingMode.AspectFill;
	protected VideoPlayer.VideoTouchResponse _videoTouchResponse;
	protected VideoPlayer.VideoOrientationOverride _videoOrientationOverride;
	
	//callbacks
	public event Action<VideoPlayerInternal> VideoPlayerInternalCompleteEvent = (a) => {};
	public event Action<VideoPlayerInternal> VideoReady = (a) => {};
	
	//private variables
	string _videoToPlay = null;
	
	public void Setup(VideoPlayer.VideoTouchResponse videoTouchResponse, Color bgColour, VideoPlayer.VideoScalingMode fullScreenMovieScalingMode, VideoPlayer.VideoOrientationOverride videoOrientationOverride)
	{
		_videoOrientationOverride = videoOrientationOverride;
		_fullScreenScalingMode = fullScreenMovieScalingMode;
		_videoTouchResponse = videoTouchResponse;
		_bgColor = bgColour;
	}
	
	public VideoPlayer.VideoTouchResponse TouchResponse
	{
		get
		{
			return _videoTouchResponse;
		}
		set
		{
			_videoTouchResponse = value;			
		}
	}
	
	public VideoPlayer.VideoOrientationOverride OrientationOverride
	{
		get
		{
			return _videoOrientationOverride;
		}
		set
		{
			_videoOrientationOverride = value;
		}
	}
	
	protected virtual void PlayVideo(string videoPath){}
	
	protected virtual void Update()
	{
		// Only the latest path set between two Updates is played, and it is cleared so it plays
		// once.
		if(_videoToPlay != null)
		{
			PlayVideo(_videoToPlay);
			_videoToPlay = null;
		}
	}
	
	public void PlayVideoWhenReady(string videoPath)
	{
		_videoToPlay = videoPath;
	}

	/// <summary>
	/// Called by SetVideoState on COMPLETE and also directly from outside; it raises the event
	/// without changing the state.
	/// </summary>
	public virtual void HandleVideoComplete()
	{
		VideoPlayerInternalCompleteEvent(this);
	}
	
	protected void SetVideoState(VideoState videoState)
	{
		_videoState = videoState;
		// Other states only store the value and raise no event, while setting the same state again
		// raises its event again.
		switch(_videoState)
		{
			case VideoState.COMPLETE:
				HandleVideoComplete();
			break;
			case VideoState.PLAYING:
				VideoReady(this);
			break;
		}
	}

	public bool IsComplete()
	{
        return _videoState == VideoState.COMPLETE;
    }

	public bool IsPlaying()
	{
        return _videoState == VideoState.PLAYING;
    }
}
