/// <summary>
/// A stack of windows: the top one has focus, each push places the new window one separation in
/// front of the previous top, and only the top window can be popped.
/// </summary>
public interface IWindowStack
{
    void Push(IStackableUIWindow window);
    void Pop(IStackableUIWindow window);
    IStackableUIWindow Peek();
    void CloseAllWindows();
    void ReturnToWindow(IStackableUIWindow targetWindow);
    int WindowSeparation();
    bool HandleBackButtonPress();
    int Count { get; }
    bool IsFocused(IStackableUIWindow window);
}
