using System;
using UnityEngine;

/// <summary>
/// A full-screen collider that the top modal window places half a separation behind itself: it
/// swallows the touches meant for the windows below and reports them through OnClick (windows use
/// it to close on a tap outside). It is on only while enabled.
/// </summary>
public class ClickCatcher : UIWindowStackEffect<ClickCatcher>
{
    public event Action OnClick;

    protected override void Awake()
    {
        base.Awake();
        if ((object)Instance != this)
        {
            return;
        }

        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null)
        {
            box = gameObject.AddComponent<BoxCollider>();
            box.size = new Vector3(Screen.width, Screen.height, 1f);
        }
        UIEventListener.Get(gameObject).onClick = Clicked;

        // Nothing is caught until a modal window gains focus.
        enabled = false;
        box.enabled = false;
    }

    private void OnEnable()
    {
        SetColliderEnabled(true);
    }

    private void OnDisable()
    {
        SetColliderEnabled(false);
    }

    private void SetColliderEnabled(bool on)
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box != null)
        {
            box.enabled = on;
        }
    }

    // Left at its depth when the window closes: it counts as in front only while it catches.
    public override bool IsInFrontOfWindow(IStackableUIWindow window)
    {
        return enabled && base.IsInFrontOfWindow(window);
    }

    private void Clicked(GameObject go)
    {
        if (enabled && OnClick != null)
        {
            OnClick();
        }
    }
}
