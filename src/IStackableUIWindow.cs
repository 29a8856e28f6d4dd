/*
 * Declares what a window stack calls on a window: open and close hooks, focus changes, depth,
 * moves between the focused and unfocused cameras, and the in and out transitions. It also
 * declares the flags the stack reads for modality, the back button and blur. LoadComplete hands
 * the window its stack with setup, post-open and close callbacks.
 */
using System;

/// <summary>
/// What a window stack needs of the windows it holds (UIWindow&lt;T&gt; implements all of it).
/// </summary>
public interface IStackableUIWindow
{
    bool IsOpen();
    int WindowDepth();
    void SetWindowDepth(int depth);
    void LoadComplete(IWindowStack stack, Action<object> setupAction, Action<object> postOpenAction, Action closeAction);
    void UnLoad();
    void RemoveFromStack();
    void UseTransition(bool useTransition);
    void MoveToFocusedCamera(IWindowStack stack);
    void MoveToUnFocusedCamera(IWindowStack stack);
    void OnWindowOpen();
    void OnWindowClose();
    void OnGainFocus();
    void OnLoseFocus();
    void AndroidBackButtonPressed();
    string GetName();
    IWindowStack GetStack();
    UIAnimation TransitionIn();
    UIAnimation TransitionOut();

    bool IsClosing { get; set; }
    bool IsModalWindow { get; }
    bool IgnoresBackButton { get; }
    bool ShouldUseBlur { get; }
    bool ShouldForceBlurWhenCoveredByBlurrer { get; }
}
