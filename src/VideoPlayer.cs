using System;
using UnityEngine;

public class VideoPlayer : MonoBehaviour
{
	public enum VideoTouchResponse
	{
		IGNORE,
		SKIP
	}
	
	public enum VideoScalingMode
	{
		None,
	    AspectFit,
	    AspectFill,
	    Fill
	}
	
	public enum VideoOrientationOverride
	{
		None,
		ForcePortrait,
		ForceLandscape
	}
	
	//properties
	public Color _BGColor = Color.white;
	public VideoScalingMode _FullScreenScalingMode = VideoScalingMode.AspectFill;
	public VideoTouchResponse _VideoTouchResponse;
	public VideoOrientationOverride _videoOrientationOverride;
	/// <summary>
	/// Setting the property also forwards the value to the inner player, which the plain field does
	/// not.
	/// </summary>
	public VideoOrientationOverride OrientationOverride
	{
		get
		{
			return _videoOrientationOverride;
		}
		set
		{
			_videoOrientationOverride = value;
			if(_videoPlayerInternal != null)
				_videoPlayerInternal.OrientationOverride = _videoOrientationOverride;
		}
	}
	
	public VideoTouchResponse TouchResponse
	{
		get
		{
			return _VideoTouchResponse;
		}
		set
		{
			_VideoTouchResponse = value;
			if(_videoPlayerInternal != null)
				_videoPlayerInternal.TouchResponse = _VideoTouchResponse;
		}
	}
	
	
	public string _VideoPathNoExtension;

	//private variables
	private VideoPlayerInternal _videoPlayerInternal;

	//public delegates
	public event Action<VideoPlayer> VideoCompleteEvent = (a) => {};
	public event Action<VideoPlayer> VideoReady = (a) => {};

	/// <summary>
	/// Plays the intro video. Highly suggested you use this static method, as it fully configures an intro video player, which is already
	/// starting up to play once the video is buffered and ready
	/// </summary>
	/// <returns>The intro video.</returns>
	/// <param name="readyAction">Ready action.</param>
	/// <param name="completeAction">Complete action.</param>
	public static VideoPlayer PlayIntroVideo(Action<VideoPlayer> readyAction, Action<VideoPlayer> completeAction)
	{
		// A fresh object is made so Awake has already created the inner player before the settings
		// below are applied.
		var videoManager = new GameObject("VideoPlayer");
		VideoPlayer videoPlayer = videoManager.AddComponent<VideoPlayer>();
		//setup to fire comp event and ready events
		videoPlayer.VideoCompleteEvent += completeAction;
		videoPlayer.VideoReady += readyAction;
		//setup the player to skip on touch and force landscape orientation
		videoPlayer.TouchResponse = VideoTouchResponse.SKIP;
		// Colour and scaling are fields set after Awake has called Setup, so the inner player does
		// not receive these values.
		videoPlayer._BGColor = Color.white;
		videoPlayer._FullScreenScalingMode = VideoScalingMode.AspectFill;
		videoPlayer.OrientationOverride = VideoOrientationOverride.ForceLandscape;
		// Playback starts on the inner player's next Update, after the handlers above are
		// attached.
		videoPlayer.PlayVideo("Intro/Intro_Video");
		
		return videoPlayer;
	}
	
	void Awake()
	{
		// Awake runs during AddComponent, before any caller can set fields, so a path must come
		// from serialized data to play here.
		_videoPlayerInternal = gameObject.AddComponent<VideoPlayerInternal_Handheld>();
		if(_videoPlayerInternal != null)
		{
			_videoPlayerInternal.Setup(_VideoTouchResponse, _BGColor, _FullScreenScalingMode, _videoOrientationOverride);
			_videoPlayerInternal.VideoPlayer = this;
			_videoPlayerInternal.VideoPlayerInternalCompleteEvent += VideoPlayerInternalComplete;
			_videoPlayerInternal.VideoReady += OnVideoReady;
			if(!string.IsNullOrEmpty(_VideoPathNoExtension))
				_videoPlayerInternal.PlayVideoWhenReady(_VideoPathNoExtension);
		}
	}

	/// <summary>
	/// True both while playing and once finished, which is how callers tell the intro has got past
	/// loading.
	/// </summary>
	public bool VideoIsAboutToPlayOrFinished()
	{
		return _videoPlayerInternal.State == VideoPlayerInternal.VideoState.COMPLETE || _videoPlayerInternal.State == VideoPlayerInternal.VideoState.PLAYING;
	}
	
	private void OnVideoReady(VideoPlayerInternal videoPlayerInternal)
	{
		VideoReady(this);
	}
	
	private void VideoPlayerInternalComplete(VideoPlayerInternal videoPlayerInternal)
	{
		VideoCompleteEvent(this);
	}
	
	public void PlayVideo(string videoPath)
	{
		if(_videoPlayerInternal != null)
			_videoPlayerInternal.PlayVideoWhenReady(videoPath);
	}
	
	/// <summary>
	/// Called when native playback ends; it raises the complete event through the inner player.
	/// </summary>
	public void VideoComplete_Native()
	{
		if(_videoPlayerInternal != null)
		{
			_videoPlayerInternal.HandleVideoComplete();
		}
	}
}
