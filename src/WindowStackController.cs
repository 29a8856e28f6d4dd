/*
 * Scene singleton holding the shared cameras, parents, default transitions and confetti used by
 * windows. In Awake it builds two stacks: a blurring game stack and a standard overlay stack.
 * Windows reparent under _FocusedParent or _UnfocusedParent as they take or give up the top spot.
 */
using UnityEngine;
using System.Collections.Generic;

[Dependency(typeof(TouchCancelingOverlay))]
public class WindowStackController : DependableSingleton<WindowStackController>
{

    public Camera _FocusedCamera;
    public Camera _UnfocusedCamera;
    public UIAnimation _DefaultLandscapeTransitionIn;
    public UIAnimation _DefaultLandscapeTransitionOut;
    public UIAnimation _DefaultPortraitTransitionIn;
    public UIAnimation _DefaultPortraitTransitionOut;
    public UITexture _UnfocusedTexture;
    public BlurringWindowStack.BlurSettings _GameWindowStackBlurSettings;
	public Transform _FocusedParent;
	public Transform _UnfocusedParent;
    public ParticleSystem _Confetti;
	
    [SerializeField] Transform _TouchCancellingOverlayParent;

    private List<IWindowStack> _windowStack;

    public BlurringWindowStack GameWindowStack { get; private set; }

    public StandardWindowStack OverlayWindowStack { get; private set; }
	
    protected override void Awake()
    {
        base.Awake();

        // Awake sets a solid-colour clear and every Update sets depth-only clearing; the setting
        // made last before a render is the one used.
        _UnfocusedCamera.clearFlags = CameraClearFlags.SolidColor;
        GameWindowStack = new BlurringWindowStack(_GameWindowStackBlurSettings);
        OverlayWindowStack = new StandardWindowStack();

        _windowStack = new List<IWindowStack>();
        _windowStack.Add(GameWindowStack);
        _windowStack.Add(OverlayWindowStack);

        Ready();
    }

    void Update()
    {
    	_UnfocusedCamera.clearFlags = CameraClearFlags.Depth;
    }
    
    public void ShowConfetti()
    {
        _Confetti.gameObject.SetActive(true);

		// Placed under the focused parent on layer 22, as MoveToFocusedCamera does for windows,
		// before it plays.
		_Confetti.gameObject.transform.SetParentMaintainingTransform(WindowStackController.Instance._FocusedParent);
        _Confetti.gameObject.SetLayerRecursively(22);
        _Confetti.Play();
    }

    public void HideConfetti()
    {
        _Confetti.Pause();
        // Clear removes live particles, so they do not reappear the next time the confetti is
        // shown.
        _Confetti.Clear();
        _Confetti.gameObject.SetActive(false);
    }

}
