/*
 * Base for singleton UI windows that live on an IWindowStack. The static OpenUIWindow loads the
 * instance if needed. LoadComplete then runs the setup callback, pushes the window (the stack
 * calls OnWindowOpen and OnGainFocus) and runs the post-open callback. CloseUIWindow and UnLoad
 * pop the window, refocus the new top and clear _currentStack, whose null or non-null state is
 * what IsOpen reports. Transitions sample a UIAnimation against real time to scale, offset and
 * fade the window, and a close transition ends in TransitionOutComplete, which hides the object
 * and fires the close callback.
 */
using UnityEngine;
using System;

public abstract class UIWindow<T> : DependableSingleton<T>, IStackableUIWindow where T : Component
{
    private const string FOCUSED_LAYER_NAME = "NGUI";
    private const string UNFOCUSED_LAYER_NAME = "WindowStackBlurred";

    /// <summary>
    /// When left empty in the inspector, these are filled on first open from the controller's
    /// defaults for the current orientation and then kept.
    /// </summary>
    public UIAnimation _TransitionInAnim;
    public UIAnimation _TransitionOutAnim;

    /// <summary>
    /// Assigned by the stack on push; SetWindowDepth places the window at its starting z minus this
    /// value.
    /// </summary>
    private int _windowDepth;
    private float _startingZPosition;
    
    /// <summary>
    /// Non-null exactly while the window is on a stack; set in OpenWindow and cleared by
    /// RemoveFromStack.
    /// </summary>
    private IWindowStack _currentStack;
    
    /// <summary>
    /// The transition sampled by UpdateTransitionValues. It stays set after finishing, and
    /// _transitionPlaying stops further updates.
    /// </summary>
    private UIAnimation _activeCurve;

    /// <summary>
    /// Measured on Time.realtimeSinceStartup, so transitions keep running while Time.timeScale is
    /// 0.
    /// </summary>
    private float _animStartTime;
	
	// For knowing when we're done with a transition.
	protected Action _transitionCompleteAction;
	
    private bool _transitionPlaying;

    /// <summary>
    /// Starts as a no-op and is reset to one after each close, so TransitionOutComplete can call it
    /// without a null check.
    /// </summary>
    protected Action WindowCloseCallback = () => { }; 

    /// <summary>
    /// When false, opening skips the in transition and closing hides the window at once.
    /// CloseAllWindows sets it false on every window it closes.
    /// </summary>
    protected bool _useTransition = true;
    
    
    /// <summary>
    /// Captured in Awake. Transitions scale relative to _defaultScale and offset from this height.
    /// </summary>
    private float _defaultVerticalPosition;
    private Vector3 _defaultScale = Vector3.one;
	
	SoundManager.SoundType	_openSound = SoundManager.SoundType.UI_SELECT;
	
	public SoundManager.SoundType	OpenSound	{ get { return _openSound; } protected set { _openSound = value; } }
	
	SoundManager.SoundType	_closeSound = SoundManager.SoundType.UI_BACK;
	
	public SoundManager.SoundType	CloseSound	{ get { return _closeSound; } protected set { _closeSound = value; } }

	
	// to determine which cameras to disable with this window is open.
	public virtual bool ShouldUseBlur { 
		get { return true; }
	}
	
	/// <summary>
	/// Lets a window that does not blur still be moved to the unfocused camera when a blurring
	/// window opens on top of it.
	/// </summary>
	public virtual bool ShouldForceBlurWhenCoveredByBlurrer { 
		get { return false; }
	}
	
	
	/// <summary>
	/// Set by CloseUIWindow before unloading and cleared in TransitionOutComplete; OpenUIWindow
	/// returns silently while it is true.
	/// </summary>
	public virtual bool IsClosing { get; set; }

	
	/// <summary>
	/// Modal windows put the ClickCatcher behind themselves on gaining focus. Only modal windows
	/// get back-button presses from the stack.
	/// </summary>
	public virtual bool IsModalWindow
	{
		get { return true; }
	}
    
    public virtual bool IgnoresBackButton
    {
        get { return false; }
    }
    
#region Public Interface
    
    /// <summary>
    /// Open means currently on a stack. The flag drops when the window is popped, not when its out
    /// transition finishes.
    /// </summary>
    public bool IsOpen()
    {
        return (_currentStack != null);
    }
	
	
	public int WindowDepth()
	{
		return _windowDepth;
	}
    
    /// <summary>
    /// Records the resting z, scale and height before hiding the object; later depth changes and
    /// transitions all work from these values.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _startingZPosition = transform.localPosition.z;
		_defaultScale = gameObject.transform.localScale;
		_defaultVerticalPosition = gameObject.transform.localPosition.y;
		
        gameObject.transform.localScale = _defaultScale;
		gameObject.SetActive(false);
		
		Ready();
    }
    
    /// <summary>
    /// Loads only when neither loading nor ready; otherwise onComplete runs straight away.
    /// </summary>
    protected virtual void Setup(Action onComplete)
    {
        if(!_loading && !IsReady)
            Load(onComplete);
        else
            onComplete();
    }
	
	
	/// <summary>
	/// Example: with a starting z of 0, depth 140 puts the window at z = -140, 40 units further
	/// negative than a window at depth 100.
	/// </summary>
	public void SetWindowDepth(int newDepth)
	{
		_windowDepth = newDepth;		
		Vector3 vec = transform.localPosition;
		vec.z = _startingZPosition;
		vec.z += -_windowDepth;
		transform.localPosition = vec;
	}

    /// <summary>
    /// Works on the singleton Instance of T. A closing window is ignored and an already open one
    /// throws. A missing instance is loaded first, with LoadComplete run when loading finishes, and
    /// an existing one opens at once.
    /// </summary>
    public static void OpenUIWindow(IWindowStack stack, Action<object> setupAction, Action<object> postOpenAction, Action closeAction)
    {
		if(stack == null)
			throw new Exception("You've passed a null stack.");

        IStackableUIWindow window = Instance as IStackableUIWindow;
        if(window != null && window.IsClosing)
            return;

        if (window != null && window.IsOpen())
        {
            throw (new Exception("Trying to open window that is already open"));
        }

        // In the case where this is a new window (hasn't been instantiated yet) we need to
        // fire up the load sequence to instantiate and prepare it.  When the load is complete 
        // we'll actually open the window.
        if (Instance == null)
        {
            // The callback reads Instance again after loading, because Instance is null whenever
            // this branch runs.
            Load( () => 
					{ 
						((IStackableUIWindow)UIWindow<T>.Instance).LoadComplete(stack,setupAction,postOpenAction,closeAction);
					}
				);
        }
        else
        {
            // We're loading from the resource cache, it's entirely synchronous.
            // In this case, just go ahead.

            window.LoadComplete(stack, setupAction, postOpenAction, closeAction);
        }
    }
    
	
	/// <summary>
	/// setupAction runs before the push, so the window is configured before OnWindowOpen starts its
	/// transition. postOpenAction runs once the window is on the stack and focused.
	/// </summary>
	public void LoadComplete(IWindowStack stack,Action<object> setupAction, Action<object> postOpenAction, Action closeAction)
	{
		setupAction(UIWindow<T>.Instance);
		OpenWindow(stack,closeAction);
		postOpenAction(UIWindow<T>.Instance);
	}
	
	
    public virtual void AndroidBackButtonPressed()
    {
        //NOT DO ANYTHING BY DEFAULT
        //WHY? BECAUSE SOMETIMES THE BACK BUTTON DOES SOMETHING, SOMETIMES NOT
    }
    
	
	
    /// <summary>
    /// Pops this window, which must be the stack top or the stack throws. It then moves the new top
    /// back to the focused camera and detaches from the stack; the close transition started by the
    /// pop keeps playing.
    /// </summary>
    public void UnLoad()
    {
        if (_currentStack == null)
        {
            throw (new InvalidOperationException("Trying to close a window that isn't open"));
        }
		
		_currentStack.Pop(this);
		
		IStackableUIWindow focusedWindow =_currentStack.Peek();
		if(focusedWindow != null)
			focusedWindow.MoveToFocusedCamera(_currentStack);
		
		// Cleared last, because _currentStack is still needed above to find the new top window.
		RemoveFromStack();
    }
    
    /// <summary>
    /// Does nothing if no instance exists yet, and throws if the instance exists but is not on a
    /// stack.
    /// </summary>
    public static void CloseUIWindow()
    {
        IStackableUIWindow window = Instance as IStackableUIWindow;
        if(window == null)
            return;        
        
        if (window.IsOpen())
        {
			// Set before UnLoad so that an open request during the out transition is ignored until
			// TransitionOutComplete clears it.
			window.IsClosing = true;
            window.UnLoad();	
        }
        else
        {
            throw(new Exception ("Trying to close window that isn't open"));
        }
    }
    
    public static bool IsUIWindowOpen()
    {
        if (UIWindow<T>.Instance != null)
        {
			IStackableUIWindow window = Instance as IStackableUIWindow;
        	
			return window.IsOpen();
        }
        return false;
    }
    
    /// <summary>
    /// Throws if already on a stack. Blur handling must happen before the Push, while Peek still
    /// returns the previous top window.
    /// </summary>
    private void OpenWindow(IWindowStack stack, Action windowCloseCallback = null)
    {
        Debug.Log ("OPEN WINDOW");

        if (_currentStack != null)
        {
            throw (new InvalidOperationException("Trying to open UIWindow " + name + " that is already open"));
        }
        _currentStack = stack;
		

		if(ShouldUseBlur && stack.Peek() != null)
		{
			//blur the current top window if we should
			if(stack.Peek().ShouldUseBlur || stack.Peek().ShouldForceBlurWhenCoveredByBlurrer)
				stack.Peek().MoveToUnFocusedCamera(stack);
		}
			
		MoveToFocusedCamera(stack);


        // A null callback keeps the previous one, which is the no-op after any completed close.
        if (windowCloseCallback != null)
        {
            WindowCloseCallback = windowCloseCallback;
        }

       
        // Passing in when we close it, so the close callback setter should be ok
        stack.Push(this);
    }

    /// <summary>
    /// Reparents under the controller's focused parent keeping the world transform and sets every
    /// layer to 22. MoveToUnFocusedCamera does the same with the unfocused parent and layer 18.
    /// </summary>
    public void MoveToFocusedCamera(IWindowStack stack)
    {
        if(gameObject == null)
            return;

        gameObject.transform.SetParentMaintainingTransform(WindowStackController.Instance._FocusedParent);
        gameObject.SetLayerRecursively(22);
    }
    
    public void MoveToUnFocusedCamera(IWindowStack stack)
    {
        gameObject.transform.SetParentMaintainingTransform(WindowStackController.Instance._UnfocusedParent);
        gameObject.SetLayerRecursively(18);
    }


    /// <summary>
    /// Samples the first frame immediately, so the window starts at the curve's start values and
    /// not its resting scale and position.
    /// </summary>
    protected void SetupTransition(UIAnimation transition, Action completeAction = null)
    {
        _transitionPlaying = true;
        _animStartTime = Time.realtimeSinceStartup;
        _activeCurve = transition;
		_transitionCompleteAction = completeAction;
        UpdateTransitionValues();
    }
    
    /// <summary>
    /// Restores the resting scale and hides the object. It then runs the close callback and resets
    /// it to a no-op, so the callback fires once per close.
    /// </summary>
    protected virtual void TransitionOutComplete()    
    {
        IStackableUIWindow window = Instance as IStackableUIWindow;
        if(window != null)
        {
            window.IsClosing = false;
        }

        gameObject.transform.localScale = _defaultScale;
        gameObject.SetActive(false);
        WindowCloseCallback();
        WindowCloseCallback = () => { };
    }

    public void RemoveFromStack()
    {
        _currentStack = null;
    }

    public void UseTransition(bool useTransition)
    {
        _useTransition = useTransition;
    }

    public IWindowStack GetStack()
    {
        return _currentStack;
    }

    public void CloseAllWindows()
    {
        _currentStack.CloseAllWindows();
    }

    public void ReturnToWindow(IStackableUIWindow targetWindow)
    {
        _currentStack.ReturnToWindow(targetWindow);
    }
    
    public override string ToString()
    {
        return string.Format("[UIWindow: GO: " + gameObject.name + "]");
    }
    
#endregion

#region IStackableUIWindow Implementation
    
    /// <summary>
    /// Only for modal windows still on a stack: places the ClickCatcher behind this window's depth
    /// and enables it.
    /// </summary>
    public virtual void OnGainFocus()
    {
		if(IsModalWindow && _currentStack != null)
        {
          	ClickCatcher.Instance.SetDepthBehind(this,_currentStack);
			ClickCatcher.Instance.enabled = true;
        }
    }
    
    public virtual void OnLoseFocus()
    {
    }
    
    /// <summary>
    /// Chooses a default by device orientation at call time. OnWindowOpen uses it only when the
    /// inspector field is empty.
    /// </summary>
    public virtual UIAnimation TransitionIn()
    {
        if(DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
        {
            return WindowStackController.Instance._DefaultLandscapeTransitionIn;
        }
        else
        {
            return WindowStackController.Instance._DefaultPortraitTransitionIn;
        }
    }
    
    public virtual UIAnimation TransitionOut()
    {
        if(DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
        {
            return WindowStackController.Instance._DefaultLandscapeTransitionOut;
        }
        else
        {
            return WindowStackController.Instance._DefaultPortraitTransitionOut;
        }
    }

    /// <summary>
    /// Called by the stack on push. It activates the object, plays the open sound and fills in any
    /// missing transitions, re-enables colliders that a close disabled, then starts the in
    /// transition.
    /// </summary>
    public virtual void OnWindowOpen()
    {
        gameObject.SetActive(true);
		SoundManager.Instance.PlaySound(OpenSound);
		
        if (_TransitionInAnim == null)
        {
            _TransitionInAnim = TransitionIn();
        }

        if (_TransitionOutAnim == null)
        {
            _TransitionOutAnim = TransitionOut();
        }

        // Includes inactive children. A collider with a UIButton is toggled through the button's
        // isEnabled instead of directly.
        foreach (BoxCollider collider in GetComponentsInChildren<BoxCollider>(true))
        {
            UIButton button = collider.GetComponent<UIButton>();
            if(button != null)
            {
                button.isEnabled = true;
            }
            else
            {
                collider.enabled = true;
            }         
        }

        if (_useTransition)
        {
			SetupTransition(_TransitionInAnim);
		}
    }
    
    /// <summary>
    /// With transitions on, input is disabled and hiding waits for TransitionOutComplete at the end
    /// of the out animation. Without them the window hides at once. The ClickCatcher is disabled in
    /// both cases.
    /// </summary>
    public virtual void OnWindowClose()
    {
		SoundManager.Instance.PlaySound(_closeSound);
		
        if (_useTransition)
        {
            // Only active children are searched here, unlike the reopen pass, which includes
            // inactive ones.
            foreach (BoxCollider collider in GetComponentsInChildren<BoxCollider>())
            {
                UIButton button = collider.GetComponent<UIButton>();
                if(button != null)
                {
                    button.isEnabled = false; 
                }
                else
                {
                    collider.enabled = false;
                }
            }

            SetupTransition(_TransitionOutAnim, TransitionOutComplete);
        }
        else
        {
            TransitionOutComplete();
        }
        
        if(ClickCatcher.Instance)
        {
        	ClickCatcher.Instance.enabled = false;
      	}
    }
    
			
	
    protected virtual void Update ()
    {
        UpdateTransitionValues();
    }

    /// <summary>
    /// Example: a 0.5 s transition 0.2 s in samples the curves at fraction 0.4. Scale multiplies
    /// every axis of _defaultScale, Y is the resting height plus the curve value, and opacity goes
    /// to every UIPanel that is a direct child.
    /// </summary>
    protected virtual void UpdateTransitionValues()
    {
        if (_activeCurve == null || !_transitionPlaying)
        {
			return;
        }

        // Clamping makes the last frame sample exactly the curves' end before the transition is
        // marked done.
        float animationTime = Mathf.Clamp(Time.realtimeSinceStartup - _animStartTime, 0, _activeCurve._AnimationLength);
        UIAnimation.Values vals = _activeCurve.EvaluateForTime(animationTime);
        transform.localScale = new Vector3(_defaultScale.x * vals._Scale,_defaultScale.y * vals._Scale,_defaultScale.z * vals._Scale);

        transform.localPosition = new Vector3(transform.localPosition.x, _defaultVerticalPosition + vals._YPosition, transform.localPosition.z);

        for (int child = 0; child < transform.childCount; child++)
        {
            Transform t = transform.GetChild(child);
            UIPanel panel = t.GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.SetAlphaRecursive(vals._Opacity, false);
            }
        }

        if (animationTime >= _activeCurve._AnimationLength)
        {
            _transitionPlaying = false;
			// The callback is cleared after the call, so a finished transition never fires it
			// twice.
			if(_transitionCompleteAction != null)
			{
				_transitionCompleteAction();			
				_transitionCompleteAction = null;
			}
        }
    }
    
    public string GetName()
    {
        return transform.name;
    }
	
	
	/// <summary>
	/// Returns at once in landscape. In portrait it switches the map, game view and both game
	/// visuals cameras, each only when its singleton exists.
	/// </summary>
	protected static void EnableOtherCameras(bool enable)
	{
		//currently this is only here for the horizontal views. generally we don't want to re-enable
		// the other cameras if we have already disabled them
		
		if(DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
        {
			return;
        }
		
		if(MapCamera.Instance != null)
		{
			MapCamera.Instance.camera.enabled = enable;
		}
		if(GameViewCamera.Instance != null)
		{
			GameViewCamera.Instance.camera.enabled = enable;
		}
		if(GameVisuals.Instance != null)
		{
			GameVisuals.Instance._InFrontCamera.enabled = enable;
			GameVisuals.Instance._BehindCamera.enabled = enable;
		}
	}
#endregion
}
