/*
 * A stack of windows that gives each pushed window a depth, starting at a subclass-given value and
 * growing by 40 per window. It drives the windows' open, close and focus callbacks. Push takes
 * focus from the old top, sets the new window's depth, then opens and focuses it. Pop reverses
 * this and returns focus to the window beneath. Windows keep their own stack reference, so bulk
 * closes clear it through RemoveFromStack before closing each window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using UnityEngine;



public abstract class UIWindowStack : IWindowStack
{
	private const int WINDOW_SEPARATION = 40;

	private int _topWindowDepth;



	protected abstract int GetStartingTopWindowDepth();

	private Stack<IStackableUIWindow> _stack = new Stack<IStackableUIWindow>();

    /// <summary>
    /// Calls an abstract method from the constructor, so an override must not depend on state set
    /// in the subclass's own constructor.
    /// </summary>
    public UIWindowStack()
    {
		_topWindowDepth = GetStartingTopWindowDepth();
    }
	
	
    public virtual void Push(IStackableUIWindow newWindow)
    {
        if (_stack.Count > 0)
        {
            _stack.Peek().OnLoseFocus();
        }

		_stack.Push(newWindow);

		// Example: starting at 100, the first window gets depth 100, the second 140 and the third
		// 180.
		newWindow.SetWindowDepth(_topWindowDepth);

		_topWindowDepth += WINDOW_SEPARATION;
		
        newWindow.OnWindowOpen();

        newWindow.OnGainFocus();
    }

    // Pop off the current window, un-doing any special things that other
    // windows may have done.  For example, pausing touches, etc.
    public virtual void Pop(IStackableUIWindow window)
    {
        if (_stack.Count == 0)
        {
            return;
        }

        // Only the top window may be popped. The depth counter drops by 40 so the next push reuses
        // this slot.
        if (window != _stack.Peek())
        {
            throw (new InvalidOperationException("Trying to close a window that isn't at the top of the stack " + window + ", Top Of the stack : " + _stack.Peek()));

        }

		_topWindowDepth -= WINDOW_SEPARATION;

		Pop();
    }

    /// <summary>
    /// The closing window loses focus before OnWindowClose, and the window beneath gains focus
    /// afterwards.
    /// </summary>
    private void Pop()
    {
        _stack.Peek().OnLoseFocus();

        _stack.Pop().OnWindowClose();

        if (_stack.Count > 0)
        {
            _stack.Peek().OnGainFocus();
        }

    }

    public IStackableUIWindow Peek()
    {
        if (_stack.Count > 0)
        {
            return _stack.Peek();
        }
        return null;
    }

    /// <summary>
    /// Passes the press to the top window and returns true only when that window is modal and
    /// accepts the back button; otherwise returns false and does nothing.
    /// </summary>
    public bool HandleBackButtonPress()
    {
        if (_stack.Count == 0 || !Peek().IsModalWindow || Peek().IgnoresBackButton)
        {
            return false;
        }
        Peek().AndroidBackButtonPressed();
        return true;

    }

    public int Count
    {
        get
        {
            return _stack.Count;
        }
    }
    
    /// <summary>
    /// Closes every window top first, each with transitions turned off. Only the bottom window also
    /// gets OnLoseFocus, and the depth counter is then reset to its start.
    /// </summary>
    public virtual void CloseAllWindows()
    {
        if (_stack.Count == 0)
        {
            return;
        }

        while (_stack.Count > 1)
        {

            _stack.Peek().UseTransition(false);
            _stack.Peek().RemoveFromStack();
            _stack.Pop().OnWindowClose();

        }

        _stack.Peek().OnLoseFocus();

        _stack.Peek().UseTransition(false);
        _stack.Peek().RemoveFromStack();
        _stack.Pop().OnWindowClose();
    
		_topWindowDepth = GetStartingTopWindowDepth();
	}

    /// <summary>
    /// Closes the windows above the target, each with whatever transition setting it has, then
    /// gives the target OnGainFocus. A target not on the stack changes nothing.
    /// </summary>
    public void ReturnToWindow(IStackableUIWindow targetWindow)
    {
        if (_stack.Count == 0)
        {
            return;
        }

        if (!_stack.Contains(targetWindow))
        {
            return;
        }

        while (_stack.Peek() != targetWindow)
        {
            _stack.Peek().RemoveFromStack();
            _stack.Pop().OnWindowClose();
        }

        _stack.Peek().OnGainFocus();
    }

    public int WindowSeparation()
    {
        return WINDOW_SEPARATION;
    }

    // Window needs to expose this, so that if something like the debug console window 
    // comes up, we can use callbacks to make changes to the game (IE: pausing)
    public bool IsFocused(IStackableUIWindow window)
    {
        return _stack.Count > 0 && window == _stack.Peek();
    }

    /// <summary>
    /// Returns the live stack itself, so changes made through it bypass the depth and focus
    /// bookkeeping.
    /// </summary>
    public Stack<IStackableUIWindow> GetRawStack()
    {
        return _stack;
    }

    private void DebugOutStack(string tag)
    {
        // Lists the entries top first as index 0, which is the order Stack enumeration uses.
        StringBuilder sb = new StringBuilder(string.Format("{0}:\n", tag));

        int i = 0;
        foreach(IStackableUIWindow stack in _stack)
        {
            sb.Append(string.Format("{0}: {1}\n", i, stack.GetType()));
            i++;
        }

        UnityEngine.Debug.Log(sb.ToString());        
    }
}
