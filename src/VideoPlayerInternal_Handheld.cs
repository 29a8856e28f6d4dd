/*
 * Plays a cinematic through a static Java method called via AndroidJavaClass and reports how long
 * it was watched. PlayVideo sets the state to PLAYING and starts a stopwatch. HandleVideoComplete
 * stops the stopwatch and sends the elapsed milliseconds to analytics once AnalyticManager is
 * ready. Resuming the app while a video is still PLAYING forces the state to COMPLETE.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;

public class VideoPlayerInternal_Handheld : VideoPlayerInternal
{
    /// <summary>
    /// Nothing here resets the stopwatch, so each Start resumes from any time already measured.
    /// </summary>
    private Stopwatch _stopwatch = new Stopwatch();

    public override void HandleVideoComplete()
    {
        _videoState = VideoState.COMPLETE;
        _stopwatch.Stop();
        AnalyticManager.WhenReady(obj => AnalyticManager.Instance.SendCinematicViewedInfo(_stopwatch.ElapsedMilliseconds));
        base.HandleVideoComplete();
    }

    private void OnApplicationPause(bool paused)
    {
        // Only a resume (paused false) during playback ends the video; pausing itself changes
        // nothing.
        if (paused || _videoState != VideoState.PLAYING) return;

        SetVideoState(VideoState.COMPLETE);
    }

    protected override void PlayVideo(string videoPath)
    {
        var extension = Path.GetExtension(videoPath);
        // Removes the extension, so "intro.mov" becomes "intro", which is then loaded as
        // "assets/intro.mp4".
        var file = videoPath.Substring(0, videoPath.Length - extension.Length);
        SetVideoState(VideoState.PLAYING);
        _stopwatch.Start();

        var videoFile = "assets/" + file + ".mp4";
        AndroidJavaClass playerClass = new AndroidJavaClass("com.zensarex.OBBVideoPlayer.VideoPlayer");
        // The last argument is true only when the touch response is SKIP.
        playerClass.CallStatic("playMovie", videoFile, 0xff0000, false, 0, _videoTouchResponse == VideoPlayer.VideoTouchResponse.SKIP);
    }

    private FullScreenMovieScalingMode GetScalingMode(VideoPlayer.VideoScalingMode scalingMode)
    {
        switch (scalingMode)
        {
            case VideoPlayer.VideoScalingMode.AspectFill:
                return FullScreenMovieScalingMode.AspectFill;
            case VideoPlayer.VideoScalingMode.AspectFit:
                return FullScreenMovieScalingMode.AspectFit;
            case VideoPlayer.VideoScalingMode.Fill:
                return FullScreenMovieScalingMode.Fill;
        }
        // Any mode without a matching case maps to None.
        return FullScreenMovieScalingMode.None;
    }
}
