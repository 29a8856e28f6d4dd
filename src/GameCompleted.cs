/*
 * Window shown when the game is completed. Opening it on the game window stack shows the completed
 * panel, then plays the fireworks sound and effect once the window is open. Next switches to the
 * coming-soon panel inside the same window, and Keep Playing closes the window.
 */
using UnityEngine;

public class GameCompleted : UIWindow<GameCompleted>
{
    [SerializeField]
    private GameObject _nextButton;
    
    [SerializeField]
    private GameObject _keepPlayingButton;
    
    [SerializeField]
    private ParticleSystem _fireworksFX;

    [SerializeField]
    private GameObject _completedParent;
    
    [SerializeField]
    private GameObject _comingSoonParent;

    protected override void Awake()
    {
        base.Awake();
        
        // Attached in Awake, so each instance adds its handlers once rather than on every opening.
        UIEventListener.Get(_nextButton).onClick += ((go) => NextClicked());
        UIEventListener.Get(_keepPlayingButton).onClick += ((go) => KeepPlayingClicked());
    }

    public static void Show()
    {
        // Setup runs on each opening, so the window shows the completed panel again even if Next
        // was clicked last time.
        UIWindow<GameCompleted>.OpenUIWindow(WindowStackController.Instance.GameWindowStack,
            (gameCompleted) => { GameCompleted.Instance.Setup(); },
            (gameCompleted) => { GameCompleted.Instance.AfterOpen(); },
            () => { });
    }

    private void Setup()
    {
        _completedParent.gameObject.SetActive(true);
        _comingSoonParent.gameObject.SetActive(false);
    }
    
    private void AfterOpen()
    {
        SoundManager.Instance.PlaySound(SoundManager.SoundType.FIREWORKS);
        if (_fireworksFX != null)
        {
            _fireworksFX.Play();
        }
    }

    private void NextClicked()
    {
        _completedParent.gameObject.SetActive(false);
        _comingSoonParent.gameObject.SetActive(true);
    }
    
    private void KeepPlayingClicked()
    {
        CloseUIWindow();
    }
}
