/*
 * Plays a boss's appear and disappear clips and reports when each one finishes. The Play methods
 * store a callback and start the clip, and the matching Complete method runs that stored callback.
 * Reset stops any clip and returns the body and hands to their resting state.
 */
using UnityEngine;

public class TargetBoss : MonoBehaviour 
{
    public AnimationClip _DisappearAnim = null;
    public AnimationClip _AppearAnim = null;
    public Vector3 _BasePosition = Vector3.zero;
    public Transform _Body = null;
    public UITexture _Hands = null;

    /// <summary>
    /// Holds only the latest callback, so starting another clip before the first completes replaces
    /// it.
    /// </summary>
    private System.Action _animationCompleteAction = null;
    
    private Animation _animation = null;

    private void Awake()
    {
        _animation = GetComponent<Animation>();
    }

    public void Reset()
    {
        if(_animation != null)
        {
            _animation.Stop();
        }

        // Puts the body back at _BasePosition and shows the hands again, whatever the clips
        // changed.
        _Body.localPosition = _BasePosition;
        _Hands.enabled = true;
    }

    public void PlayDisappearAnim(System.Action processedCallback)
    {
        _animationCompleteAction = processedCallback;
        _animation.Play(_DisappearAnim.name);
    }

    public void DisappearAnimComplete()
    {
        _animationCompleteAction();
    }

    public void PlayAppearAnim(System.Action processedCallback)
    {
        _animationCompleteAction = processedCallback;
        
        //Incase this animation is playing after a new game when the boss is still visible, hide it first
        if(BigBadBillBossPopIn.IsUIWindowOpen())
        {
            // If the pop-in window is open, the private overload is passed to Hide as its
            // callback, so the appear clip starts only after the window has been hidden.
            BigBadBillBossPopIn.Instance.Hide(PlayAppearAnim);
        }
        else
        {
            PlayAppearAnim();
        }
    }

    private void PlayAppearAnim()
    {
        _animation.Play(_AppearAnim.name);
    }

    public void AppearAnimComplete()
    {
        _animationCompleteAction();
    }
}
