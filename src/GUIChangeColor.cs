using System;
using UnityEngine;

/// <summary>
/// using (new GUIChangeColor(c)) { ... }: GUI.color is c inside the block and restored after it.
/// </summary>
public class GUIChangeColor : IDisposable
{
    private readonly Color _previousColor;

    public GUIChangeColor(Color color)
    {
        _previousColor = GUI.color;
        GUI.color = color;
    }

    public void Dispose()
    {
        GUI.color = _previousColor;
    }
}
