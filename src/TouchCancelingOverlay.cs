using UnityEngine;

/// <summary>
/// An invisible full-screen collider window that blocks every touch while it is open (during
/// logins, fades and scene changes). It does not blur, play sounds or animate, and the back key
/// passes it by.
/// </summary>
public class TouchCancelingOverlay : UIWindow<TouchCancelingOverlay>
{
    public override bool ShouldUseBlur
    {
        get { return false; }
    }

    public override bool IsModalWindow
    {
        get { return false; }
    }

    public override bool IgnoresBackButton
    {
        get { return true; }
    }

    protected override void Awake()
    {
        OpenSound = SoundManager.SoundType.NONE;
        CloseSound = SoundManager.SoundType.NONE;
        _useTransition = false;

        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null)
        {
            box = gameObject.AddComponent<BoxCollider>();
            box.size = new Vector3(Screen.width, Screen.height, 1f);
        }
        // Touches that reach the overlay stop here.
        UIEventListener.Get(gameObject).onClick = delegate(GameObject go) { };

        base.Awake();
    }

    public override void OnWindowOpen()
    {
        _useTransition = false;
        base.OnWindowOpen();
    }

    public override void OnWindowClose()
    {
        _useTransition = false;
        base.OnWindowClose();
    }
}
