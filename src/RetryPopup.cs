/*
 * Popup shown when a level is failed, offering a retry or a return to the map. Opening it pauses
 * the game by setting timeScale to 0, and either button restores the timescale passed in. Retry
 * with lives left closes the window with the retry delegate as the close callback; with no lives,
 * it opens the life purchase window instead. The map button closes the window with the close
 * delegate.
 */
using Match3;
using UnityEngine;

public class RetryPopup : UIWindow<RetryPopup>
{
    public GameObject _RetryButton;
    public GameObject _MapButton;

    private System.Action _closeDelegate = () => { };
    private System.Action _retryDelegate = () => { };
    /// <summary>
    /// Set when the popup loses focus and cleared when it gains focus or is set up, so clicks are
    /// ignored while another window is above it.
    /// </summary>
    private bool _buttonHasBeenClicked = false;

    private float _previousTimescale = 1f;
    
    public override void OnWindowOpen()
    {
        OpenSound = SoundManager.SoundType.UI_NEGATIVE; // Overrides the default sound played when a popup is opened.
        _buttonHasBeenClicked = false;
        Time.timeScale = 0f;
        base.OnWindowOpen();
    }

    public static void ShowForGameMode(IWindowStack stack, GameEndedEvent.FailureType failureType, LevelModeInfo levelModeInfo, System.Action closeDelegate, System.Action retryDelegate, float previousTimescale)
    {
        OpenUIWindow(stack, (gameFailedPopup) =>
        {
            ((RetryPopup) gameFailedPopup).SetupForFailureType(failureType, levelModeInfo, closeDelegate, retryDelegate, previousTimescale);
        }, (a) => { },() => { });
    }

    private void SetupForFailureType(GameEndedEvent.FailureType failureType, LevelModeInfo levelModeInfo, System.Action closeDelegate, System.Action retryDelegate, float previousTimescale)
    {
        _buttonHasBeenClicked = false;

        _closeDelegate = closeDelegate;
        _retryDelegate = retryDelegate;
        _previousTimescale = previousTimescale;

        _RetryButton.SetActive(true);
        _MapButton.SetActive(true);

        // Assigned with = rather than +=, so showing the popup again replaces the handlers instead
        // of stacking them.
        UIEventListener.Get(_MapButton).onClick = delegate(GameObject go)
        {
            MapButtonPressed();
        };
        UIEventListener.Get(_RetryButton).onClick = delegate(GameObject go)
        {
            RetryButtonPressed();
        };
    }

    private void MapButtonPressed()
    {
        if (_buttonHasBeenClicked) return;
        
        Time.timeScale = _previousTimescale;

        WindowCloseCallback = _closeDelegate;
        CloseUIWindow();
    }

    private void RetryButtonPressed()
    {
        if (_buttonHasBeenClicked) return;
        
        if (SingletonBehaviour<PlayerData>.Instance.NumberOfLives > 0)
        {
            WindowCloseCallback = _retryDelegate;
            CloseUIWindow();
        }
        else
        {
            BuyItemUI.ShowFor(InGameCurrencyItemPurchaser.GetLifePurchaseType(), () =>
            {
                SingletonBehaviour<PlayerData>.Instance.RefillLives();
            });
        }
        
        // Runs in both branches, including the purchase one, where the popup stays open.
        Time.timeScale = _previousTimescale;
    }

    public override void OnGainFocus()
    {
        base.OnGainFocus();
        _buttonHasBeenClicked = false;
    }

    public override void OnLoseFocus()
    {
        _buttonHasBeenClicked = true;
    }
}
