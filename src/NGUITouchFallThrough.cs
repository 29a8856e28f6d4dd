using UnityEngine;

/// <summary>
/// Decides whether a touch that landed on an NGUI widget is also handed on to the game's touch
/// handling: a widget that sees its press turn into a drag (map level nodes, islands) adds the
/// touch to the fall-through, so the map behind scrolls, and removes it on release. While disabled
/// (fades, the moshling collection) nothing falls through.
/// </summary>
public class NGUITouchFallThrough : SingletonBehaviour<NGUITouchFallThrough>
{
    private bool _touchFallsThrough;

    /// <summary>
    /// True while the current touch should reach the game as well as the widget under it.
    /// </summary>
    public bool TouchFallsThrough
    {
        get { return enabled && _touchFallsThrough; }
    }

    public void AddTouchToFallthrough(bool fallThrough)
    {
        _touchFallsThrough = fallThrough;
    }

    public void SetEnabled(bool on)
    {
        enabled = on;
        if (!on)
        {
            _touchFallsThrough = false;
        }
    }
}
