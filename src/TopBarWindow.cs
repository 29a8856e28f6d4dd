/*
 * Drives the top bar: it slides a root object on and off screen by tweening the BarPosition
 * property, switches which child groups are visible for each TopBarState, and mirrors the bank
 * currencies and lives. The currency event handlers registered in Awake only queue changes. Update
 * drains those queues each frame: a change with a world position starts a fly-to-counter
 * animation, and any other change redraws the label directly. Update also works out from several
 * other singletons whether buttons may be pressed, and passes that to the bar and map buttons
 * through SetButtonsEnabled. Callers pick a layout with SetState, or with UpdateBar, which reads
 * the loaded scene name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Match3;

public class TopBarWindow : UIWindow<TopBarWindow> {

    /// <summary>
    /// One pending currency change. It holds the new total and, when the change came from a point
    /// in the world, the world position the animation starts from; a null Sender means the label
    /// updates without an animation.
    /// </summary>
    private class ChangeForDoober {
        public ChangeForDoober(int newValue, Vector3? senderGameObject) {
            Value = newValue;
            Sender = senderGameObject;
        }

        public int Value { get; set; }
        public Vector3? Sender { get; set; }
    }

    /// <summary>
    /// Seconds the slide takes in both Show and Hide.
    /// </summary>
    private const float TOP_BAR_TRANSITION_TIME = 0.5f;
    /// <summary>
    /// Local Y shift from the resting position to the hidden one, chosen by GetOffScreenYOffset:
    /// portrait moves the bar 400 units toward negative Y, landscape 300 units toward positive Y.
    /// </summary>
    private const float PORTRAIT_OFF_SCREEN_OFFSET_Y = -400f;
    private const float LANDSCAPE_OFF_SCREEN_OFFSET_Y = 300f;

    public UIButton _LivesButton;
    public UIButton _SettingsButton;
    public UIButton _SoftCurrencyButton;
    public UIButton _HardCurrencyButton;

    public GameObject _HardCurrencyMedallionAnchor;
    public UISprite _PauseButtonSprite;

    public PulsingLabelController _SoftCurrencyPulsingLabel;
    public PulsingLabelController _HardCurrencyPulsingLabel;
    public UILabel _LivesCountLabel;
    public UILabel _LiveCountDownLabel;

    public enum TopBarState {
        IN_GAME_PLAYING,
        IN_GAME_NOT_PLAYING,
        META_MAP,
        AREA_MAP,
        SALES_VIEW
    }

    /// <summary>
    /// When true, Update turns every bar button off whatever the other conditions are.
    /// </summary>
    public bool ForceDisableButtons { get; set; }

    public GameObject _SoftCurrency;
    public GameObject _HardCurrency;
    public GameObject _SoftCurrencyRoot;
    public GameObject _HardCurrencyRoot;
    public GameObject _LivesParent;
    public GameObject _MapUIRoot;
    public GameObject _Bar;
    public GameObject _RootToHide;

    /// <summary>
    /// Recomputed every frame in Update. The click handlers return early when it is false, as a
    /// second gate alongside the UIButton.isEnabled flags.
    /// </summary>
    private bool _buttonsEnabled = true;

    /// <summary>
    /// Last layout applied by SetState; IsInGame and ShowStarsAndLives branch on it.
    /// </summary>
    private TopBarState _topBarState;

    /// <summary>
    /// Filled by the bank events and drained in Update; UpdateListOfDooberChanges keeps at most one
    /// entry per sender position.
    /// </summary>
    private List<ChangeForDoober> _softCurrencyChangesForDoober = new List<ChangeForDoober>();
    private List<ChangeForDoober> _hardCurrencyChangesForDoober = new List<ChangeForDoober>();

    private MapUI _mapUI;

    /// <summary>
    /// Buttons owned by MapUI, looked up in Awake only when _MapUIRoot is assigned; otherwise they
    /// stay null, which is why SetButtonsEnabled checks each one.
    /// </summary>
    private UIButton _moshlingCollectionUIButton;
    private UIButton _inboxUIButton;
    private UIButton _salesUIButton;
    private UIButton _worldMapButton;
    private UIButton _facebookConnectButton;
    private UIButton _inviteFriendsButton;

    /// <summary>
    /// Set in Update while the boost selection window is open and focused in game, so the settings
    /// button stays usable while the other buttons are off.
    /// </summary>
    private bool _forceSettingsOn = false;
    /// <summary>
    /// True from the start of Hide; while it is set, Update disables every button. Show clears it.
    /// </summary>
    private bool _isHiding = false;

    [SerializeField]
    private BoostUsageHelper _boostUsageHelper;
    public BoostUsageHelper BoostUsageHelper {
        get { return _boostUsageHelper; }
        set { _boostUsageHelper = value; }
    }

    /// <summary>
    /// Static accessor that returns 0 when no instance exists, so callers need no null check.
    /// </summary>
    public static float GetBarHeight() {
        if (SingletonBehaviour<TopBarWindow>.Instance != null) {
            return SingletonBehaviour<TopBarWindow>.Instance.GetTopBarHeight();
        }
        return 0f;
    }

    /// <summary>
    /// The height depends on whether the boost holder's object is active; with no boost holder,
    /// Defines is asked for the height without the console.
    /// </summary>
    private float GetTopBarHeight() {
        bool boostConsoleIsVisible = false;

        if (SingletonBehaviour<InGameBoostHolder>.Instance != null) {
            boostConsoleIsVisible = SingletonBehaviour<InGameBoostHolder>.Instance.gameObject.activeSelf;
        }

        return Defines.GetTopBarHeight(boostConsoleIsVisible);
    }

    /// <summary>
    /// This overwrites the virtual property in UIWindow
    /// </summary>
    public override bool ShouldUseBlur {
        get {
            return false;
        }
    }

    /// <summary>
    /// This overwrites the virtual property in UIWindow
    /// </summary>
    public override bool IsModalWindow {
        get {
            return false;
        }
    }

    /// <summary>
    /// While true, SetState ignores every call and the current layout stays.
    /// </summary>
    public bool BlockStateChange { get; set; }

    /// <summary>
    /// _targetPosition is the resting local position captured in Awake; _hiddenPosition is that
    /// position plus the orientation's Y offset. Only Awake assigns them.
    /// </summary>
    private Vector3 _targetPosition;
    private Vector3 _hiddenPosition;

    private float GetOffScreenYOffset() {
        return SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE ? LANDSCAPE_OFF_SCREEN_OFFSET_Y : PORTRAIT_OFF_SCREEN_OFFSET_Y;
    }

    /// <summary>
    /// Captures the resting position and at once moves the root to the hidden position, so the bar
    /// starts off screen until Show tweens it in.
    /// </summary>
    protected override void Awake() {
        UseTransition(false);

        if (_RootToHide != null) {
            _targetPosition = _RootToHide.transform.localPosition;
            _hiddenPosition = _targetPosition + new Vector3(0f, GetOffScreenYOffset(), 0f);

            _RootToHide.transform.localPosition = _hiddenPosition;
        }

        // Each click wrapper calls a private handler that checks _buttonsEnabled itself.
        UIEventListener.Get(_LivesButton.gameObject).onClick += delegate (GameObject go) { LivesButtonPressed(); };
        UIEventListener.Get(_SettingsButton.gameObject).onClick += delegate (GameObject go) { SettingsButtonPressed(); };
        UIEventListener.Get(_SoftCurrencyButton.gameObject).onClick += delegate (GameObject go) { SoftCurrencyButtonPressed(); };
        UIEventListener.Get(_HardCurrencyButton.gameObject).onClick += delegate (GameObject go) { HardCurrencyButtonPressed(); };

        // The currency events are subscribed here and removed in OnDestroy. The amounts are read
        // right after, so the labels start from the current bank totals.
        SingletonBehaviour<PlayerData>.Instance.Bank.SoftCurrency.CurrencyChanged += SoftCurrencyChanged;
        SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.CurrencyChanged += HardCurrencyChanged;

        _currrentSoftCurrencyValue = SingletonBehaviour<PlayerData>.Instance.Bank.SoftCurrency.Amount;
        _currentHardCurrencyValue = SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Amount;

        // Dont play open sounds
        OpenSound = SoundManager.SoundType.NONE;

        base.Awake();

        // Dont play close sounds
        CloseSound = SoundManager.SoundType.NONE;

        // The map-specific buttons exist only when a map UI root is assigned.
        if (_MapUIRoot != null) {
            _mapUI = _MapUIRoot.GetComponent<MapUI>();

            _moshlingCollectionUIButton = _mapUI._MoshlingCollectionButton.GetComponent<UIButton>();
            _inboxUIButton = _mapUI._MessageInboxButton.GetComponent<UIButton>();
            _salesUIButton = _mapUI._SalesButton.GetComponent<UIButton>();
            _worldMapButton = _mapUI._WorldMapButton.GetComponent<UIButton>();
            _facebookConnectButton = _mapUI._FacebookLoginButton.GetComponent<UIButton>();
            _inviteFriendsButton = _mapUI._InviteFriendsButton.GetComponent<UIButton>();
        }
    }

    public void GameCompleted() {
        SetBoostButtonsEnabled(false);
    }

    /// <summary>
    /// Hides the boost buttons and slides the bar off screen with no completion callback.
    /// </summary>
    public void GameRetried() {
        HideBoostButtons(Defines.ANIMATE_IN_GAME_BOOST_APPEARANCE);

        Hide(null);
    }

    public void GameLost() {
        SetBoostButtonsEnabled(false);
    }

    public void GameContinued() {
        SetBoostButtonsEnabled(true);
    }

    /// <summary>
    /// Toggles only between the two in-game states; in any map or sales state the call does
    /// nothing. For example, show=true while IN_GAME_PLAYING switches to IN_GAME_NOT_PLAYING, which
    /// hides the settings button and the boost helper.
    /// </summary>
    public void ShowStarsAndLives(bool show) {
        if (_topBarState == TopBarState.IN_GAME_PLAYING && show) {
            SetState(TopBarState.IN_GAME_NOT_PLAYING);
        } else if (_topBarState == TopBarState.IN_GAME_NOT_PLAYING && !show) {
            SetState(TopBarState.IN_GAME_PLAYING);
        }
    }

    private string GetGamePauseButtonSpritename() {
        return "Button_Menu_Pause";
    }

    private string GetMenuPauseButtonSpritename() {
        return "Button_Menu_Small";
    }

    /// <summary>
    /// Applies a layout by toggling child groups. Most cases set lives, settings, currency roots
    /// and map root explicitly, so the result does not depend on the previous state. SALES_VIEW
    /// turns lives off only in landscape.
    /// </summary>
    public void SetState(TopBarState topBarState) {
        if (BlockStateChange) {
            return;
        }

        // The state is stored before the switch, so IsInGame already reports the new state during
        // the calls made inside the cases.
        _topBarState = topBarState;
        switch (_topBarState) {
            case TopBarState.IN_GAME_PLAYING:
                _LivesParent.SetActive(true);

                _SettingsButton.gameObject.SetActive(true);
                _boostUsageHelper.gameObject.SetActive(true);
                _SoftCurrencyRoot.SetActive(true);
                _HardCurrencyRoot.SetActive(true);

                if (_MapUIRoot != null) {
                    _MapUIRoot.SetActive(false);
                }

                // The boost buttons are refreshed only when entering active play.
                UpdateBoostButtonStates();

                // Both in-game states use the pause sprite; the map and sales states use the small
                // menu sprite.
                _PauseButtonSprite.spriteName = GetGamePauseButtonSpritename();
                break;

            case TopBarState.IN_GAME_NOT_PLAYING:
                _LivesParent.SetActive(true);

                _SettingsButton.gameObject.SetActive(false);
                _SoftCurrencyRoot.SetActive(true);
                _HardCurrencyRoot.SetActive(true);
                // Redraws without animation from the cached values, not the bank.
                UpdateSoftCurrencyLabel(false);
                UpdateHardCurrencyLabel(false);

                if (_MapUIRoot != null) {
                    _MapUIRoot.SetActive(false);
                }

                _boostUsageHelper.gameObject.SetActive(false);

                _PauseButtonSprite.spriteName = GetGamePauseButtonSpritename();
                break;

            case TopBarState.META_MAP:
                _LivesParent.SetActive(true);

                _boostUsageHelper.gameObject.SetActive(false);
                _SoftCurrencyRoot.SetActive(true);
                _HardCurrencyRoot.SetActive(true);

                _SettingsButton.gameObject.SetActive(true);

                if (_MapUIRoot != null) {
                    _MapUIRoot.SetActive(true);
                }

                // _mapUI is set only when _MapUIRoot was assigned at Awake.
                if (_mapUI != null) {
                    _mapUI.SetupForMetaMap();
                }

                // Leaving the game hides the boost buttons without animation.
                HideBoostButtons(false);

                _PauseButtonSprite.spriteName = GetMenuPauseButtonSpritename();
                break;

            case TopBarState.AREA_MAP:
                _LivesParent.SetActive(true);

                _boostUsageHelper.gameObject.SetActive(false);
                _SoftCurrencyRoot.SetActive(true);
                _HardCurrencyRoot.SetActive(true);
                _SettingsButton.gameObject.SetActive(true);

                if (_MapUIRoot != null) {
                    _MapUIRoot.SetActive(true);
                }

                if (_mapUI != null) {
                    _mapUI.SetupForAreaMap();
                }

                HideBoostButtons(false);

                _PauseButtonSprite.spriteName = GetMenuPauseButtonSpritename();
                break;

            case TopBarState.SALES_VIEW:
                // In portrait the lives group keeps whatever visibility the previous state gave
                // it.
                if (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE) {
                    _LivesParent.SetActive(false);
                }

                _boostUsageHelper.gameObject.SetActive(false);
                _SoftCurrencyRoot.SetActive(true);
                _HardCurrencyRoot.SetActive(true);
                _SettingsButton.gameObject.SetActive(true);

                if (_MapUIRoot != null) {
                    _MapUIRoot.SetActive(false);
                }

                _PauseButtonSprite.spriteName = GetMenuPauseButtonSpritename();
                break;
        }
    }

    /// <summary>
    /// Shows the boost buttons, animated according to the Defines flag, then slides the bar in;
    /// completeAction runs when the slide finishes.
    /// </summary>
    public void ShowForGameIntro(Action completeAction) {
        ShowBoostButtons(Defines.ANIMATE_IN_GAME_BOOST_APPEARANCE);

        Show(completeAction);
    }

    /// <summary>
    /// Reactivates the window if it is inactive, clears _isHiding and tweens BarPosition to the
    /// resting position over half a second with cubic ease-out. The tween ignores time scale, so it
    /// still moves when the time scale is zero. With no _RootToHide it does nothing and never calls
    /// completeAction.
    /// </summary>
    public void Show(Action completeAction = null) {
        if (_RootToHide != null) {
            if (!gameObject.activeSelf) {
                gameObject.SetActive(true);
            }
            _isHiding = false;
            Vector3 targetPosition = new Vector3(_targetPosition.x, _targetPosition.y, _targetPosition.z);

            // The tween writes through the BarPosition property by its name string, so that
            // property must keep this exact name.
            Go.to(this, TOP_BAR_TRANSITION_TIME, new GoTweenConfig().vector3Prop("BarPosition", targetPosition, false).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(GoEaseType.CubicOut)).setOnCompleteHandler(delegate (AbstractGoTween tween) {
                if (completeAction != null) {
                    completeAction();
                }
            });
        }
    }


    public bool BoostButtonInUse { get; set; }
    /// <summary>
    /// Forwards to the boost holder when one exists; otherwise it does nothing.
    /// </summary>
    public void SetBoostButtonsEnabled(bool enabled) {
        if (SingletonBehaviour<InGameBoostHolder>.Instance != null) {
            SingletonBehaviour<InGameBoostHolder>.Instance.SetBoostButtonsEnabled(enabled);
        }
    }

    /// <summary>
    /// Tween target for Show and Hide; it reads as zero and ignores writes when there is no root.
    /// </summary>
    public Vector3 BarPosition {
        get {
            if (_RootToHide != null) {
                return _RootToHide.transform.localPosition;
            }
            return Vector3.zero;
        }
        set {
            if (_RootToHide != null) {
                _RootToHide.transform.localPosition = value;
            }
        }
    }

    /// <summary>
    /// Sets _isHiding before the tween, so Update disables buttons during the slide. It then tweens
    /// to the hidden position with cubic ease-in, independent of time scale.
    /// </summary>
    public void Hide(Action completeAction = null) {
        if (_RootToHide != null) {
            _isHiding = true;

            Vector3 targetPosition = new Vector3(_hiddenPosition.x, _hiddenPosition.y, _hiddenPosition.z);
            Go.to(this, TOP_BAR_TRANSITION_TIME, new GoTweenConfig().vector3Prop("BarPosition", targetPosition, false).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate).setEaseType(GoEaseType.CubicIn)).setOnCompleteHandler(delegate (AbstractGoTween tween) {
                if (completeAction != null) {
                    _isHiding = false;
                    completeAction();
                }
            });
        }
    }

    private enum BoostVisibilityState {
        HIDDEN,
        SHOWING,
        VISIBLE,
        HIDING
    }

    /// <summary>
    /// Each boost helper forwards only when the holder singleton exists, so the bar works in scenes
    /// without one.
    /// </summary>
    private void UpdateBoostButtonStates() {
        if (SingletonBehaviour<InGameBoostHolder>.Instance != null) {
            SingletonBehaviour<InGameBoostHolder>.Instance.UpdateBoostButtonStates();
        }
    }

    private void ShowBoostButtons(bool animated) {
        if (SingletonBehaviour<InGameBoostHolder>.Instance != null) {
            SingletonBehaviour<InGameBoostHolder>.Instance.ShowBoostButtons(animated);
        }
    }

    private void HideBoostButtons(bool animated) {
        if (SingletonBehaviour<InGameBoostHolder>.Instance != null) {
            SingletonBehaviour<InGameBoostHolder>.Instance.HideBoostButtons(animated);
        }
    }

    /// <summary>
    /// Handler for the tutorial's unlock event; the boost type is ignored and every boost button
    /// state is refreshed.
    /// </summary>
    private void BoostTypeIsUnlocked(BoostType boostType) {
        UpdateBoostButtonStates();
    }

    /// <summary>
    /// Compares the scene loader's last loaded scene name with the game scene's name.
    /// </summary>
    private bool CurrentlyInGameScene() {
        return SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.LastLoadedScene == "Game";
    }

    /// <summary>
    /// Either orientation of the world map counts as the meta map.
    /// </summary>
    private bool CurrentlyInMetaMapScene() {
        return SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.LastLoadedScene == "WorldMap_Landscape" ||
            SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.LastLoadedScene == "WorldMap_Portrait";
    }

    /// <summary>
    /// Picks the layout from the last loaded scene: the game scene gives IN_GAME_PLAYING, either
    /// world map gives META_MAP, and any other scene falls back to AREA_MAP. It then redraws both
    /// currency labels without animation; the labels refresh even when BlockStateChange makes
    /// SetState skip.
    /// </summary>
    public void UpdateBar() {
        if (CurrentlyInGameScene()) {
            SingletonBehaviour<TutorialManager>.Instance.BoostTypeIsUnlocked += BoostTypeIsUnlocked;
            SetState(TopBarState.IN_GAME_PLAYING);
        } else if (CurrentlyInMetaMapScene()) {
            SetState(TopBarState.META_MAP);
        } else {
            SetState(TopBarState.AREA_MAP);
        }

        UpdateSoftCurrencyLabel();
        UpdateHardCurrencyLabel();
    }

    /// <summary>
    /// Checks each singleton for null before unsubscribing from it.
    /// </summary>
    protected override void OnDestroy() {
        if (SingletonBehaviour<PlayerData>.Instance != null) {
            SingletonBehaviour<PlayerData>.Instance.Bank.SoftCurrency.CurrencyChanged -= SoftCurrencyChanged;
            SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.CurrencyChanged -= HardCurrencyChanged;
        }

        if (SingletonBehaviour<TutorialManager>.Instance != null) {
            SingletonBehaviour<TutorialManager>.Instance.BoostTypeIsUnlocked -= BoostTypeIsUnlocked;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Keeps one entry per sender position and moves the latest change to the end. An entry with an
    /// equal Sender (nullable Vector3 equality, so two null senders match) is removed, updated and
    /// re-added; otherwise a new entry is appended. Example: (100, A), then (80, null), then (120,
    /// A) leave [(80, null), (120, A)], so Update applies 120 last.
    /// </summary>
    private void UpdateListOfDooberChanges(List<ChangeForDoober> changesForDoober, int newValue, Vector3? senderGameObject) {
        ChangeForDoober changeForDooberWithSameSender = null;

        foreach (ChangeForDoober d in changesForDoober) {
            if (d.Sender == senderGameObject) {
                changeForDooberWithSameSender = d;
                break;
            }
        }

        if (changeForDooberWithSameSender == null) {
            changeForDooberWithSameSender = new ChangeForDoober(newValue, senderGameObject);
            changesForDoober.Add(changeForDooberWithSameSender);
        } else {
            changesForDoober.Remove(changeForDooberWithSameSender);
            changeForDooberWithSameSender.Value = newValue;
            changesForDoober.Add(changeForDooberWithSameSender);
        }
    }

    /// <summary>
    /// The event handlers only queue; label and animation work happens in Update.
    /// </summary>
    private void SoftCurrencyChanged(int newValue, Vector3? senderGameObject) {
        UpdateListOfDooberChanges(_softCurrencyChangesForDoober, newValue, senderGameObject);
    }

    private void HardCurrencyChanged(int newValue, Vector3? senderGameObject) {
        UpdateListOfDooberChanges(_hardCurrencyChangesForDoober, newValue, senderGameObject);
    }

    private void LivesPurchased() {
        SingletonBehaviour<PlayerData>.Instance.RefillLives();
    }

    /// <summary>
    /// Opens the life purchase window only when lives are not full, passing RefillLives as its
    /// callback.
    /// </summary>
    private void LivesButtonPressed() {
        if (!_buttonsEnabled) {
            return;
        }
        if (!SingletonBehaviour<PlayerData>.Instance.AreLivesFull) {
            BuyItemUI.ShowFor(
                InGameCurrencyItemPurchaser.GetLifePurchaseType(),
                SingletonBehaviour<PlayerData>.Instance.RefillLives
            );
        }
    }

    private void StarsButtonPressed() {
    }

    /// <summary>
    /// _forceSettingsOn bypasses the _buttonsEnabled gate, matching the enabled flag
    /// SetButtonsEnabled gives the settings button.
    /// </summary>
    private void SettingsButtonPressed() {
        if (!_forceSettingsOn) {
            if (!_buttonsEnabled) {
                return;
            }
        }

        // Opens settings only if it is not already open. The game and editor scenes, read from
        // Application.loadedLevelName, use the in-game mode; every other scene uses the map mode.
        if (!UIWindow<SettingsUI>.IsUIWindowOpen()) {
            if (Application.loadedLevelName == "Game" || Application.loadedLevelName == "Editor") {
                SettingsUI.ShowFor(SettingsUI.ShowMode.InGame);
            } else {
                SettingsUI.ShowFor(SettingsUI.ShowMode.InMap);
            }
        }
    }

    private void SoftCurrencyButtonPressed() {
        if (!_buttonsEnabled) {
            return;
        }

        SelfInstantiatingSingleton<InGameCurrencyItemPurchaser>.Instance.PurchaseMoreSoftCurrency();
    }

    private void HardCurrencyButtonPressed() {
        if (!_buttonsEnabled) {
            return;
        }
        // Opens the hard currency purchase window with an empty completion callback.
        BuyHardCurrencyUI.ShowFor(BuyHardCurrencyUI.Mode.BuyCurrency, delegate {

        }, null);
    }

    /// <summary>
    /// Draws the cached value rather than the bank amount, so the count lags until Update applies
    /// queued changes; animate selects the pulsing variant.
    /// </summary>
    private void UpdateSoftCurrencyLabel(bool animate = false) {
        if (animate) {
            _SoftCurrencyPulsingLabel.FormatFromLocaKeyWithAnimation(_currrentSoftCurrencyValue);
        } else {
            _SoftCurrencyPulsingLabel.FormatFromLocaKey(_currrentSoftCurrencyValue);
        }
    }

    private void UpdateHardCurrencyLabel(bool animate = false) {
        if (animate) {
            _HardCurrencyPulsingLabel.FormatFromLocaKeyWithAnimation(_currentHardCurrencyValue);
        } else {
            _HardCurrencyPulsingLabel.FormatFromLocaKey(_currentHardCurrencyValue);
        }
    }

    /// <summary>
    /// The star count setters forward to the map UI and do nothing without one.
    /// </summary>
    public void SetMetaMapMaxStarCount(int count) {
        if (_mapUI != null) {
            _mapUI.SetMetaMapMaxStarCount(count);
        }
    }

    public void SetMetaMapCurrentStarCount(int count) {
        if (_mapUI != null) {
            _mapUI.SetMetaMapCurrentStarCount(count);
        }
    }

    public void SetAreaMapMaxStarCount(int count) {
        if (_mapUI != null) {
            _mapUI.SetAreaMapMaxStarCount(count);
        }
    }

    public void SetAreaMapCurrentStarCount(int count) {
        if (_mapUI != null) {
            _mapUI.SetAreaMapCurrentStarCount(count);
        }
    }

    /// <summary>
    /// Converts the world position into the doober parent's local space, the same space the end
    /// positions use.
    /// </summary>
    private Vector3 GetDooberStartPos(Vector3? worldPos) {
        Vector3 vec = Vector3.zero;

        if (gameObject != null) {
            vec = Doober.GetDooberParent().transform.InverseTransformPoint(worldPos.Value);
        }

        return vec;
    }

    /// <summary>
    /// Values last applied from the queues; the currency labels show these.
    /// </summary>
    private int _currrentSoftCurrencyValue;
    private int _currentHardCurrencyValue;

    /// <summary>
    /// The end point is the currency icon's position converted into the doober parent's local
    /// space.
    /// </summary>
    private Vector3 GetSoftCurrencyDooberEndPos() {
        Vector3 vec = Doober.GetDooberParent().transform.InverseTransformPoint(_SoftCurrency.transform.position);
        return vec;
    }

    private Vector3 GetHardCurrencyDooberEndPos() {
        Vector3 vec = Doober.GetDooberParent().transform.InverseTransformPoint(_HardCurrency.transform.position);
        return vec;
    }

    protected override void Update() {
        base.Update();

        // Each queued change updates the cached value at once, in list order, so after the loop
        // the cache holds the last entry's value. A change with a sender starts an animation whose
        // completion redraws the label with a pulse. The label reads the cached value when the
        // animation completes, so it shows the newest total rather than that change's value.
        if (_softCurrencyChangesForDoober.Count > 0) {
            foreach (ChangeForDoober changeForDoober in _softCurrencyChangesForDoober) {
                _currrentSoftCurrencyValue = changeForDoober.Value;
                if (changeForDoober.Sender != null) {
                    Doober.ShowBeanDoober(
                        GetDooberStartPos(changeForDoober.Sender),
                        GetSoftCurrencyDooberEndPos(),
                        delegate {
                            UpdateSoftCurrencyLabel(true);
                        }
                    );
                } else {
                    UpdateSoftCurrencyLabel();
                }
            }

            // The queue is cleared after the loop rather than inside it, because changing a List
            // during foreach throws.
            _softCurrencyChangesForDoober.Clear();
        }

        if (_hardCurrencyChangesForDoober.Count > 0) {
            foreach (ChangeForDoober changeForDoober in _hardCurrencyChangesForDoober) {
                _currentHardCurrencyValue = changeForDoober.Value;
                if (changeForDoober.Sender != null) {
                    Doober.ShowGemDoober(
                        GetDooberStartPos(changeForDoober.Sender),
                        GetHardCurrencyDooberEndPos(),
                        delegate {
                            UpdateHardCurrencyLabel(true);
                        }
                    );
                } else {
                    UpdateHardCurrencyLabel();
                }
            }

            _hardCurrencyChangesForDoober.Clear();
        }

        // The lives label and countdown are refreshed every frame.
        _LivesCountLabel.FormatFromLocaKey(SingletonBehaviour<PlayerData>.Instance.NumberOfLives);

        DateTime timeTillNextLifeRefill = SingletonBehaviour<PlayerData>.Instance.TimeTillNextLifeRefill;

        if (SingletonBehaviour<PlayerData>.Instance.AreLivesFull) {
            _LiveCountDownLabel.locaKey = "MAP_UI_LIVES_COUNTDOWN_FULL";
        } else {
            _LiveCountDownLabel.locaKey = "MAP_UI_LIVES_COUNTDOWN";
            // Only the Minute and Second of the refill time are shown, zero padded; for example 4
            // minutes 7 seconds shows as 04 and 07.
            _LiveCountDownLabel.FormatFromLocaKey(timeTillNextLifeRefill.Minute.ToString("00"), timeTillNextLifeRefill.Second.ToString("00"));
        }

        // Short-circuit && null checks each singleton first, so this is false in scenes without
        // it.
        bool introIsHappening = SingletonBehaviour<Match3Controller>.Instance != null && SingletonBehaviour<Match3Controller>.Instance.GameView != null && SingletonBehaviour<Match3Controller>.Instance.GameView.IsIntroHappening();

        // Settings stays pressable while in game boost select with the boost selection window open
        // and parented under the focused window parent.
        _forceSettingsOn = SingletonBehaviour<Match3Controller>.Instance != null && SingletonBehaviour<Match3Controller>.Instance.GameView != null && SingletonBehaviour<Match3Controller>.Instance.GameView.IsInBoostSelect()
            && SingletonBehaviour<BoostSelectionUI>.Instance != null
            && SingletonBehaviour<BoostSelectionUI>.Instance.IsOpen()
            && SingletonBehaviour<BoostSelectionUI>.Instance.transform.parent == SingletonBehaviour<WindowStackController>.Instance._FocusedParent;

        bool isTargetMoshlingCollectionPlaying = SingletonBehaviour<GameVisuals>.Instance != null && SingletonBehaviour<GameVisuals>.Instance._GameHUD._TargetBox._MoshlingCollectionAnim.IsPlaying;
        bool isMapAreaTransitioning = SingletonBehaviour<MapArea>.Instance != null && !SingletonBehaviour<MapArea>.Instance.CanBeInteractedWith;
        bool isWorldMapTransitioning = SingletonBehaviour<WorldMap>.Instance != null && !SingletonBehaviour<WorldMap>.Instance.CanBeInteractedWith;
        bool isLoadingScene = SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance != null && SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.IsLoadingScene;

        // Buttons are on only if none of these blocking conditions hold: a click catcher in front
        // of this window, the game intro, the target collection animation, a map or world map that
        // cannot be interacted with, a scene load, or ForceDisableButtons.
        _buttonsEnabled = !ClickCatcher.Instance.IsInFrontOfWindow(this)
            && !introIsHappening
            && !isTargetMoshlingCollectionPlaying
            && !isMapAreaTransitioning
            && !isWorldMapTransitioning
            && !isLoadingScene
            && !ForceDisableButtons;

        // A hide in progress overrides everything, including the settings exception.
        if (_isHiding) {
            _buttonsEnabled = false;
            _forceSettingsOn = false;
        }

        SetButtonsEnabled(_buttonsEnabled);
    }

    /// <summary>
    /// Applies the computed flag. Boost buttons get b, which is forced true while the tutorial view
    /// is open, and only in game states. Every other button gets the unforced flag. Settings is
    /// also enabled by _forceSettingsOn, and the lives button also needs NumberOfLives to differ
    /// from MaxLives, so equal counts leave it disabled.
    /// </summary>
    private void SetButtonsEnabled(bool buttonsEnabled) {
        bool b = buttonsEnabled;

        if (SingletonBehaviour<TutorialView>.Instance != null && SingletonBehaviour<TutorialView>.Instance.IsOpen()) {
            b = true;
        }

        if (SingletonBehaviour<InGameBoostHolder>.Instance != null && IsInGame()) {
            SingletonBehaviour<InGameBoostHolder>.Instance.SetBoostButtonsEnabled(b);
        }

        _HardCurrencyButton.isEnabled = buttonsEnabled;
        _SoftCurrencyButton.isEnabled = buttonsEnabled;

        _SettingsButton.isEnabled = buttonsEnabled || _forceSettingsOn;

        if (_moshlingCollectionUIButton != null) {
            _moshlingCollectionUIButton.isEnabled = buttonsEnabled;
        }

        if (_inboxUIButton != null) {
            _inboxUIButton.isEnabled = buttonsEnabled;
        }

        if (_salesUIButton != null) {
            _salesUIButton.isEnabled = buttonsEnabled;
        }

        if (_worldMapButton != null) {
            _worldMapButton.isEnabled = buttonsEnabled;
        }

        if (_facebookConnectButton != null) {
            _facebookConnectButton.isEnabled = buttonsEnabled;
        }

        if (_inviteFriendsButton != null) {
            _inviteFriendsButton.isEnabled = buttonsEnabled;
        }

        _LivesButton.isEnabled = buttonsEnabled && SingletonBehaviour<PlayerData>.Instance.NumberOfLives != SingletonBehaviour<PlayerData>.Instance.MaxLives;
    }

    /// <summary>
    /// True for both in-game states, false for the map and sales states.
    /// </summary>
    private bool IsInGame() {
        switch (_topBarState) {
            case TopBarState.IN_GAME_PLAYING:
            case TopBarState.IN_GAME_NOT_PLAYING:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Both transitions return null; the bar's movement comes from the tweens in Show and Hide.
    /// </summary>
    public override UIAnimation TransitionIn() {
        return null;
    }
    public override UIAnimation TransitionOut() {
        return null;
    }
}
