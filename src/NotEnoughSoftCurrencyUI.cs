/*
 * A window shown when soft currency runs short. ShowFor opens it on the game window stack and
 * stores a success callback. The Ask button goes through a login-gated friend currency request.
 * The Buy button closes this window and opens the hard-currency purchase window, passing the
 * callback along. Close and the Android back button simply close the window.
 */
using UnityEngine;
using IFacebook;
using P31;
using IFacebook.JSONHelpers;
using System;

[ScenePrefab]
public class NotEnoughSoftCurrencyUI : UIWindow<NotEnoughSoftCurrencyUI>
{
    public GameObject _AskButton;
    public GameObject _BuyButton;
    public GameObject _CloseButton;

    //The code to run
    private System.Action _SuccessCallback;

    protected override void Awake()
    {
        // The click handlers are attached before base.Awake runs.
        UIEventListener.Get(this._AskButton).onClick += (go) =>
        {
            this.AskButtonPressed();
        };

        UIEventListener.Get(this._BuyButton).onClick += (go) =>
        {
            this.BuyButtonPressed();    
        };

        UIEventListener.Get(this._CloseButton).onClick += (go) =>
        {
            this.ClosePressed();
        };

        base.Awake();
    }

    public static void ShowFor(Action success)
    {
        NotEnoughSoftCurrencyUI.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, (notEnoughSoftCurrencyUI) =>
        {
            // Setup goes through the singleton instance rather than the callback's parameter.
            SingletonBehaviour<NotEnoughSoftCurrencyUI>.Instance.SetupWith(success);
        },
        (a) => {},
        () => {});
    }

    private void SetupWith(System.Action success)
    {
        this._SuccessCallback = success;
    }
    
    private void ClosePressed()
    {
        NotEnoughSoftCurrencyUI.CloseUIWindow();
    }

    private void AskButtonPressed()
    {
        // The friend selector opens only through the login-required path; the login prompt text is
        // looked up by localisation key.
        LoginRequiredFeatureManager.TryToDoLoginRequiredAction(() => 
            {
                MultiFriendSelector.ShowFor(MultiFriendSelector.Config.REQUEST_CURRENCY, "not_enough_soft_currency_ui");
            }, 
            SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey("FACEBOOK_SOFT_CURRENCY_ASK_LOGIN_PROMPT"));
    }

    private void BuyButtonPressed()
    {
        // This window closes first. The success callback is not run here but handed to the
        // purchase window.
        NotEnoughSoftCurrencyUI.CloseUIWindow();
        BuyHardCurrencyUI.ShowFor(BuyHardCurrencyUI.Mode.BuyCurrency, this._SuccessCallback);
    }
    public override void AndroidBackButtonPressed()
    {
        ClosePressed();
    }
}
