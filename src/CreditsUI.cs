/*
 * A credits window that shows a text asset and closes on its close button or on any click passed
 * on by ClickCatcher.
 */
using System;
using UnityEngine;

class CreditsUI : UIWindow<CreditsUI>
{
    public GameObject _CloseButton;
    
    public TextAsset _CreditsText;
    public UILabel _CreditsLabel;

    protected override void Awake()
    {
        // This handler is added on each Awake and is never removed.
        UIEventListener.Get(_CloseButton).onClick += (g) => CloseUIWindow();

        base.Awake();
    }

    public static void Open(Action closeAction)
    {
        OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, (a) => {}, (a) => {}, closeAction);
    }

    public override void OnWindowOpen()
    {
        base.OnWindowOpen();
        
        Debug.Log("Set credits text to "+_CreditsText.text);
        _CreditsLabel.text = _CreditsText.text;

        // Added on open and removed in OnWindowClose, so the catcher holds this handler only while
        // the window is open.
        SingletonBehaviour<ClickCatcher>.Instance.OnClick += CloseUIWindow;
    }

    public override void OnWindowClose()
    {
        base.OnWindowClose();
        
        SingletonBehaviour<ClickCatcher>.Instance.OnClick -= CloseUIWindow;
    }
}
