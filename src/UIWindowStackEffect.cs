using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A singleton overlay that fades a level toward a target and can place itself between stacked
/// windows by Z.
/// </summary>
public abstract class UIWindowStackEffect<T> : SingletonBehaviour<T> where T : Component
{
    public delegate void FadeComplete();

    protected enum FadeDirection
    {
        None,
        FadeIn,
        FadeOut
    }

    protected FadeDirection _fadeDirection = FadeDirection.None;

    protected float _fadeTime = 0;
    protected float _fadeLevel = 0;
    protected float _targetFadeLevel = 0;
    private float _lastTimeSinceStartup = 0;

    protected FadeComplete _fadeCompleteHandler;

    protected UIWindowStackEffect() {}

    protected virtual void Update()
    {
        // The first frame gets a delta of 0, so the fade does not jump by the time elapsed since
        // startup.
        float deltaTime = _lastTimeSinceStartup != 0f ? Time.realtimeSinceStartup - _lastTimeSinceStartup : 0f;
        _lastTimeSinceStartup = Time.realtimeSinceStartup;

        if(!Mathf.Approximately(_fadeLevel, _targetFadeLevel))
        {
            // The step is deltaTime/_fadeTime, so a full 0 to 1 fade takes _fadeTime seconds; a
            // _fadeTime of 0 reaches the target at once, even on the first frame's zero delta.
            _fadeLevel = Mathf.MoveTowards(_fadeLevel, _targetFadeLevel, _fadeTime > 0f ? deltaTime / _fadeTime : float.MaxValue);
            if(Mathf.Approximately(_fadeLevel, _targetFadeLevel) && _fadeCompleteHandler != null)
            {
                // The handler is cleared before it is invoked, so it can start another fade with a
                // new handler.
                FadeComplete temp = _fadeCompleteHandler;
                _fadeCompleteHandler = null;
                temp();
            }
        }
    }

    private Stack<float> _pushedDepths = new Stack<float>();

    public void PushDepth()
    {
        _pushedDepths.Push(transform.localPosition.z);
    }

    // Note: if you push another depth before popping this one, things will get real messed up!
    public void SetDepth(float depth)
    {
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, depth);
    }

    public void PopDepth()
    {
        Vector3 vec = transform.localPosition;
        // Throws if there was no matching PushDepth.
        vec.z = _pushedDepths.Pop();
        transform.localPosition = vec;
    }
	
	public void SetDepthInFrontOf(IStackableUIWindow window, IWindowStack stack)  
	{
		// Half a separation sits between this window and the next one up: a window at 140 with a
		// separation of 40 gives 160, and 120 for SetDepthBehind.
		float newDepth = window.WindowDepth() +  (stack.WindowSeparation()/2); 
        
		Vector3 newPos = transform.localPosition;
		// Negated to match SetWindowDepth, where a higher depth means a more negative Z.
		newPos.z = -newDepth;

		transform.localPosition = newPos;
	}

	public void SetDepthBehind(IStackableUIWindow window, IWindowStack stack)  
	{
		float newDepth = 	window.WindowDepth() -  (stack.WindowSeparation()/2); 
        
		Vector3 newPos = transform.localPosition;
		newPos.z = -newDepth;

		transform.localPosition = newPos;
	}
    
    public virtual bool IsInFrontOfWindow(IStackableUIWindow window)
    {
        // Depth d sits at z = -d (SetDepthInFrontOf): in front is the more negative z.
        return transform.localPosition.z < -window.WindowDepth();
    }
}
