/*
 * Switches a SwitchableViewModel between three friend sources and drives the two mode buttons that
 * select them. Initialise supplies the sources, and HandleSmartTabs chooses a starting mode from
 * the number of playing friends. That count is compared with the manager's lower and upper
 * thresholds. If HandleSmartTabs runs before Initialise, it only sets a flag, and Initialise
 * replays it. Every mode change, whether from a button click or from smart tabs, goes through
 * ToggleModeSelector. That method updates the buttons, swaps the shown model and raises
 * OnModeSelectorChanged. Button clicks also send an analytics event first.
 */
using System;
using UnityEngine;

public class MultiFriendSelectorModeSelector : MonoBehaviour
{
    public enum ModeSelection
    {
        ALL_FRIENDS,
        MOSHLING_FRIENDS,
        NON_MOSHLING_FRIENDS, 
    }

    /// <summary>
    /// Holds the last mode passed to ToggleModeSelector and is exposed through
    /// CurrentModeSelection.
    /// </summary>
    private ModeSelection _currentModeSelection;

    public event Action OnModeSelectorChanged = delegate { };

    public GameObject _AllFriendsModeParent;
    public GameObject _AllFriendsModeButton;
    public GameObject _MoshlingFriendsModeParent;
    public GameObject _MoshlingFriendsModeButton;

    private SwitchableViewModel _switchableViewModel;
    private IMultiFriendSelectorFriendModel _allFriends;
    private IMultiFriendSelectorFriendModel _playingFriends;
    private IMultiFriendSelectorFriendModel _nonPlayingFriends;
    /// <summary>
    /// Tells HandleSmartTabs whether the friend sources exist yet.
    /// </summary>
    private bool _initialised;
    /// <summary>
    /// Set when HandleSmartTabs is called too early, so Initialise can run it once the sources are
    /// known.
    /// </summary>
    private bool _handleSmartTabsOnInitialise;

    public MultiFriendSelector.Config Config { get; set; }
    
    void Awake()
    {
        // Each button click logs an analytics event, then switches mode through
        // ToggleModeSelector.
        UIEventListener.Get(_MoshlingFriendsModeButton).onClick += OnAllMoshlingFriendsModeSelected;
        UIEventListener.Get(_AllFriendsModeButton).onClick += OnAllFriendsModeSelected;
    }

    public void Initialise(SwitchableViewModel switchableViewModel, 
                           IMultiFriendSelectorFriendModel allFriends, 
                           IMultiFriendSelectorFriendModel playingFriends, 
                           IMultiFriendSelectorFriendModel nonPlayingFriends)
    {
        _switchableViewModel = switchableViewModel;
        _allFriends = allFriends;
        _playingFriends = playingFriends;
        _nonPlayingFriends = nonPlayingFriends;
        _initialised = true;
        // This replays a HandleSmartTabs call made before the sources were assigned.
        if (_handleSmartTabsOnInitialise)
        {
            HandleSmartTabs();
        }
    }
    
    public void HandleSmartTabs()
    {
        if (!_initialised)
        {
            _handleSmartTabsOnInitialise = true;
            return;
        }

        // An inactive selector shows only non-playing friends. Because a low playing count below
        // deactivates this object, a later call ends up here.
        if (!gameObject.activeSelf)
        {
            ToggleModeSelector(ModeSelection.NON_MOSHLING_FRIENDS);
            return;
        }

        int friendsCount = _playingFriends.Friends.Count;
        int lowerThreshold = SingletonBehaviour<MultiFriendSelectorManager>.Instance.PlayingFriendsLowerThreshold;
        int upperThreshold = SingletonBehaviour<MultiFriendSelectorManager>.Instance.PlayingFriendsUpperThreshold;

        // Example with lower 3 and upper 10: 2 playing friends hides the selector and shows all
        // friends, 5 shows all friends with the selector visible, and 12 shows playing friends.
        if (friendsCount < lowerThreshold)
        {
            gameObject.SetActive(false);
            ToggleModeSelector(ModeSelection.ALL_FRIENDS);
        }
        else if (lowerThreshold <= friendsCount && friendsCount < upperThreshold)
        {
            ToggleModeSelector(ModeSelection.ALL_FRIENDS);
        }
        else if (friendsCount >= upperThreshold)
        {
            ToggleModeSelector(ModeSelection.MOSHLING_FRIENDS);
        }
    }

    public void ToggleModeSelector(ModeSelection modeSelection)
    {
        _currentModeSelection = modeSelection;

        // Each case swaps the model; only the all-friends and playing-friends cases also update
        // the buttons.
        switch (_currentModeSelection)
        {
            case ModeSelection.ALL_FRIENDS:
                ToggleAllFriends();
                break;
            case ModeSelection.MOSHLING_FRIENDS:
                ToggleMoshlingFriends();
                break;
            case ModeSelection.NON_MOSHLING_FRIENDS:
                ToggleNonMoshlingFriends();
                break;
        }

        // This is raised after every switch, including a switch to the mode already shown.
        OnModeSelectorChanged();
    }

    private void ToggleAllFriends()
    {
        // Disabling the active mode's collider stops it being clicked again. Showing the other
        // parent leaves only the button that switches away.
        _AllFriendsModeButton.collider.enabled = false;
        _MoshlingFriendsModeButton.collider.enabled = true;

        _AllFriendsModeParent.SetActive(false);
        _MoshlingFriendsModeParent.SetActive(true);

        _switchableViewModel.SetModel(_allFriends);
    }
    
    private void ToggleMoshlingFriends()
    {
        _AllFriendsModeButton.collider.enabled = true;
        _MoshlingFriendsModeButton.collider.enabled = false;

        _AllFriendsModeParent.SetActive(true);
        _MoshlingFriendsModeParent.SetActive(false);

        _switchableViewModel.SetModel(_playingFriends);
    }

    private void ToggleNonMoshlingFriends()
    {
        // Buttons and parents are left as they are, since this mode is chosen only while the
        // selector is hidden.
        _switchableViewModel.SetModel(_nonPlayingFriends);
    }

    private void OnAllFriendsModeSelected(GameObject go)
    {
        SingletonBehaviour<AnalyticManager>.Instance.SendMultiFriendSelectorEvent(Config,
                                                                                  string.Empty,
                                                                                  string.Empty,
                                                                                  0,
                                                                                  ModeSelection.ALL_FRIENDS);
        ToggleModeSelector(ModeSelection.ALL_FRIENDS);
    }
    
    private void OnAllMoshlingFriendsModeSelected(GameObject go)
    {
        SingletonBehaviour<AnalyticManager>.Instance.SendMultiFriendSelectorEvent(Config,
                                                                                  string.Empty,
                                                                                  string.Empty,
                                                                                  0,
                                                                                  ModeSelection.MOSHLING_FRIENDS);
        ToggleModeSelector(ModeSelection.MOSHLING_FRIENDS);
    }

    public ModeSelection CurrentModeSelection
    {
        get { return _currentModeSelection; }
    }
}
