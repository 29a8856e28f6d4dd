/*
 * Runs one match-3 level from scene load to exit. Once the scene dependencies are ready, it takes
 * a level and a controller component (touch, recording or automated playback) from the scene
 * change data, builds a ModelInterface and a GameView, and ticks the model, view and component
 * every frame. Model events come in through OnModelChanged and come back through OnViewChanged
 * once the view has shown them. OnViewChanged tracks score, stars, round and life use, then passes
 * each event to boosts, the component and outside listeners. A game-ended event leads either to
 * the win flow (results screen, set prizes, moshling unlock) or to the lose flow (fail popup with
 * continue and retry options). Both flows end in QuitGame, RetryLevel or a return to the map, and
 * a retry rebuilds the model on the existing GameView.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using CommonTypes;
using Match3;
using Recording;
using GA;

// Match3Controller is the main brain for Match3.
//
// It takes care of the following:
//
// * The main game loop, via Update.
//
// * Animating the board via visual coroutines.
//
// * Decisions about whether the player can tap tiles, etc.
//
// * Swaps after round 1.
//
[Dependency(typeof(BoardViewSetup))]
[ScenePrefab]
[Dependency(typeof(GameVisuals))]
[Dependency(typeof(Match3.BoostManager))]
[Dependency(typeof(GameTouchManager))]
[Dependency(typeof(TopBarWindow))]
[Dependency(typeof(ABTestData))]
[Dependency(typeof(BigBadBillBossPopIn))]
public class Match3Controller : DependableSingleton<Match3Controller>
{
    #region Actions

    /// <summary>
    /// Each event starts with an empty delegate, so it can be raised without a null check even when
    /// nothing has subscribed. OnGameStart fires after the first board resolve, OnGameQuit fires on
    /// leaving for the map, and OnGameShown fires at the end of ShowGame.
    /// </summary>
    public event System.Action OnGameStart = delegate { };
    public event System.Action OnGameQuit = delegate { };
    public event System.Action OnGameShown = delegate { };
    /// <summary>
    /// This event is static, so listeners can subscribe before any controller exists. It is raised
    /// from ShowGame and again from ResetGameForRetry, because a retry reinitialises the same view.
    /// </summary>
    public static event Action<GameView> OnGameViewCreated = delegate {};

    /// <summary>
    /// Re-raised at the end of OnViewChanged for every event the view reports as shown. By then the
    /// internal bookkeeping, the processors, the boost manager and the component have all seen the
    /// event.
    /// </summary>
    public event System.Action<ModelChangedEvent> ModelChangedEventViewed = delegate {};

    #endregion

    #region Public Properties

    /// <summary>
    /// WhenDependenciesAreReady picks the mode from the loaded scene name: GAME only for the scene
    /// named Game, EDITOR otherwise. Only GAME shows the game on startup, shows the win and fail
    /// popups and loads the map on return. Other modes quit through LoseGameFlow and tear the game
    /// down in place.
    /// </summary>
    public enum ControllerMode
    {
        EDITOR,
        GAME,
        AUTOMATED_TEST
    }
    /// <summary>
    /// Set false at the start of WhenDependenciesAreReady and true when InitialisationComplete
    /// finishes. ResetGameForRetry sets it true again.
    /// </summary>
    public bool ControllerReady { get; private set; }
    /// <summary>
    /// Unix time read from the clock when a play starts or is retried. It is sent as play_uuid with
    /// both the level-started and the game-over analytics.
    /// </summary>
    public static double PlayUUID { get; private set; }
    /// <summary>
    /// Set by HandleGameEndedEvent, and cleared again by PurchasedGameContinue and RetryLevel.
    /// </summary>
    public bool GameEnded { get; private set; }
    public ControllerMode Mode { get; set; }
    /// <summary>
    /// True from the point where ShowGame creates the view until DestroyGameComponents clears it.
    /// </summary>
    public bool IsGameActive
    {
        get { return _gameView != null; }
    }
    public GameView GameView
    {
        get { return _gameView; }
    }
    public global::LevelDescription LevelDescription { get; private set; }
    public ModelInterface ModelInterface
    {
        get
        {
            return _modelInterface;
        }
    }

    /// <summary>
    /// Reads the board event system of GameVisuals, so this reflects frames queued or playing on
    /// the board, not the state of the model.
    /// </summary>
    public bool IsAnimatingBoard { get { return SingletonBehaviour<GameVisuals>.Instance.BoardEventSystem.HasActiveFrames; } }

    #endregion

    #region Management of Matching

	/// <summary>
	/// Holds the last TotalScore from a viewed ScoreChangedEvent. It is reset to 0 on each start
	/// and each retry.
	/// </summary>
	int _humanPlayerScore;
	/// <summary>
	/// Derived from _humanPlayerScore by GetStarsFromScore, except on gate levels, where it stays
	/// 0.
	/// </summary>
	int _humanPlayerStars;
    /// <summary>
    /// The stars PlayerData held for this level when the current play started. The results screen
    /// receives this value for comparison.
    /// </summary>
    int _previousHumanStars;

    /// <summary>
    /// The strategy that drives moves: a touch, recording or automated playback component. ShowGame
    /// and ResetGameForRetry call its Start, and every model event is forwarded to it.
    /// </summary>
    IMatch3ControllerComponent _match3ControllerComponent;
    GameView _gameView;
    /// <summary>
    /// Replaced on every start and retry, and disposed on retry and in DestroyGameComponents.
    /// </summary>
    ModelInterface _modelInterface;
    /// <summary>
    /// The latest mode progress, refreshed by LevelModeChangedEvent, ActivePlayerChangedEvent and
    /// GameEndedEvent. GetDistanceFromWinning reads it.
    /// </summary>
    LevelModeInfo _levelModeInfo;
    List<Vector2Int> _interactiveTiles;
    /// <summary>
    /// Time.time at the start or retry of a play. The game-over analytics subtract it to get the
    /// time spent.
    /// </summary>
    float _gameStartTime;
    /// <summary>
    /// The moshling to unlock after a win. HandleGoBananasComplete chooses it; it is cleared at
    /// each ShowGame and by OnSyncComplete once its level counts as completed.
    /// </summary>
    Moshling _moshlingAwarded = null;
    /// <summary>
    /// Guards ConsumeLife, so a life is taken only at the first completed turn of each play, not
    /// when the level loads.
    /// </summary>
    bool _firstMoveMade = false;

    /// <summary>
    /// Passed to the ModelInterface constructor, so it has to be set before CreateModelInterface
    /// runs.
    /// </summary>
    bool _recordBoardState;

    /// <summary>
    /// Counts, per tile, the gem moves and swaps the model has emitted that the view has not yet
    /// reported back. OnModelChanged increments, OnViewChanged decrements, and IsTileBusy treats
    /// any count above zero as busy. The counts are cleared in ShowGame.
    /// </summary>
    private Dictionary<TileRef, int> _tileReferenceCounts = new Dictionary<TileRef, int>();

    private List<IModelChangedEventProcessor> _modelChangedEventProcessors = new List<IModelChangedEventProcessor>();

    #endregion

    #region Init

    /// <summary>
    /// Level setup is not done here directly. It waits for the dependency callback, so it runs only
    /// once every scene dependency listed on the class is ready. The pool container scene is loaded
    /// additively when it is absent, and Update does nothing until it exists.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        SingletonBehaviour<SceneDependencies>.Instance.WhenDependenciesReady(WhenDependenciesAreReady);

        Opencoding.CommandHandlerSystem.CommandHandlers.RegisterCommandHandlers(typeof(Game));
        Opencoding.CommandHandlerSystem.CommandHandlers.RegisterCommandHandlers(typeof(JellyFX));
        Opencoding.CommandHandlerSystem.CommandHandlers.RegisterCommandHandlers(this);
        SingletonBehaviour<SyncManager>.Instance.SyncComplete += OnSyncComplete;

        if ( SingletonBehaviour<GameObjectPoolContainer>.Instance == null )
            Application.LoadLevelAdditive("GameObjectPoolContainer");

        Ready();
    }

    void OnSyncComplete()
    {
        // A moshling already chosen for award is dropped once a sync shows its level as completed,
        // so the unlock sequence is not played for it.
        if ( _moshlingAwarded != null && SingletonBehaviour<MapProgressController>.Instance.HasCompletedLevelContainingMoshling( _moshlingAwarded.AssetName ) )
            _moshlingAwarded = null;
    }

    // The first method called at Start.
    void WhenDependenciesAreReady()
    {
        // Runs once per scene load, before any level has been read from the scene data.
        ControllerReady = false;
        GameEnded = false;

        // The mode comes only from the scene name. Mode has a public setter, so other code can
        // change it afterwards.
        if ( Application.loadedLevelName == "Game" )
            Mode = ControllerMode.GAME;
        else
            Mode = ControllerMode.EDITOR;

        SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.DEFAULT);
        // When no level has been set yet, the IN_GAME branch runs. InitialisationComplete makes
        // the same choice again after InitializeLevelDescriptionAndController has loaded a level.
        if ( LevelDescription != null && LevelDescription.IsBossBattle )
            SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.BOSS);
        else
            SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.IN_GAME);

        SingletonBehaviour<SoundManager>.Instance.PlaySound( SoundManager.SoundType.MAIN_MENU_MUSIC );

        // Must run before InitialisationComplete, which reads LevelDescription and starts the game
        // through ShowGame.
        InitializeLevelDescriptionAndController();

        InitialisationComplete();
    }

    /// <summary>
    /// Updated from each viewed RoundCompleteEvent.
    /// </summary>
    public int RoundIndex { get; private set; }

    /// <summary>
    /// The level and controller come from the data the menu passed to this scene. A recording
    /// component takes precedence over an automated playback component, and a plain
    /// TouchableGameComponent is used when neither is set. Without menu data, for example when the
    /// scene is opened directly, a touch component is used with a level built from a fixed name.
    /// </summary>
    private void InitializeLevelDescriptionAndController()
    {
        IMatch3ControllerComponent controller = null;
        global::LevelDescription levelDescription = null;

        SceneChangeData changeData = SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.LastLoadedSceneChangeData;
        if(changeData as MenuToGameExchangeData != null)
        {
            MenuToGameExchangeData data = changeData as MenuToGameExchangeData;
            levelDescription = data.LevelDescription;

            if(data.RecordingGameComponent != null)
                controller = data.RecordingGameComponent;
            else if ( data.AutomatedLevelPlaybackComponent != null )
                controller = data.AutomatedLevelPlaybackComponent;
            else
                controller = new TouchableGameComponent();
        }
        else
        {
            controller = new TouchableGameComponent();
            levelDescription = (global::LevelDescription)LevelDescriptionUtils.ConstructCorrectLevelDescription("001");
        }

        SetLevelAndControllerComponent( levelDescription, controller );
    }

    /// <summary>
    /// Keeps the controller's LevelDescription and the component's copy in step. Call it before
    /// ShowGame, because ShowGame and CreateModelInterface read both.
    /// </summary>
    public void SetLevelAndControllerComponent( global::LevelDescription levelDescription, IMatch3ControllerComponent controller )
    {
        LevelDescription = levelDescription;
        _match3ControllerComponent = controller;
        _match3ControllerComponent.LevelDescription = levelDescription;
    }

    /// <summary>
    /// Only GAME mode shows the game here. In other modes the level and component are set, but
    /// ShowGame is left to the caller.
    /// </summary>
    void InitialisationComplete()
    {
        if (Mode == ControllerMode.GAME)
        {
            if ( LevelDescription.IsBossBattle )
                SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.BOSS);
            else
                SingletonBehaviour<SoundManager>.Instance.SwitchPreset( SoundManager.Presets.IN_GAME );

            SingletonBehaviour<SoundManager>.Instance.PlaySound( SoundManager.SoundType.MUSIC_STOP );

            ShowGame();
        }

        // need to open top bar at all times because BoostUI closing was making it disappear
        if (!SingletonBehaviour<TopBarWindow>.Instance.IsOpen())
            UIWindow<TopBarWindow>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, delegate(object o) {}, delegate(object o) { TopBarOpened(); }, delegate() {});
        else
            TopBarOpened();
        // Runs whether the top bar was already open or has only just been asked to open.
        SingletonBehaviour<TopBarWindow>.Instance.UpdateBar();

        ControllerReady = true;
    }

    void TopBarOpened()
    {
    }

    /// <summary>
    /// Tears down the model and view, then unregisters the command handlers that Awake registered,
    /// in the same set.
    /// </summary>
    protected override void OnDestroy()
    {
        DestroyGameComponents();

        Opencoding.CommandHandlerSystem.CommandHandlers.UnregisterCommandHandlers(this);
        Opencoding.CommandHandlerSystem.CommandHandlers.UnregisterCommandHandlers(typeof(Game));
        Opencoding.CommandHandlerSystem.CommandHandlers.UnregisterCommandHandlers(typeof(JellyFX));

        base.OnDestroy();
    }

    public List<Vector2Int> InteractiveTiles {
        get
        {
            return _interactiveTiles;
        }
        private set
        {
            _interactiveTiles = value;
        }
    }
    //this is a list of tiles the player should be able to tap
    public void SetTileTouchRestrictions(List<Vector2Int> interactiveTiles, List<Vector2Int> highLightTiles = null)
    {
        // Replaces the stored list. Reads of InteractiveTiles return this same list object.
        InteractiveTiles = interactiveTiles;
    }


    #endregion

    #region Game Loop


    //Starts a game - do the scene loading before making this call.
    public void ShowGame( bool recordBoardState = false )
    {
        // Resets the per-play state, then builds the model first, because it needs
        // _recordBoardState and any seed from the component. The GameView comes next; the
        // component and GameVisuals are given it before they start. The start analytic and the
        // shown events come last.
        SettingsGA.SetCustomArea( string.Format( "Level_{0}", LevelDescription.UniqueLevelName ) );

        _recordBoardState = recordBoardState;
        _moshlingAwarded = null;
        _firstMoveMade = false;
        _gameStartTime = Time.time;
        // A new play id is taken for every start, and ResetGameForRetry does the same.
        PlayUUID = DateUtils.DateTimeToUnixTime( DateTime.Now );
        _humanPlayerScore = 0;
        _humanPlayerStars = 0;
        _previousHumanStars = 0;

        // A missing key means the level has no stars yet, so the value stays 0.
        if(SingletonBehaviour<PlayerData>.Instance.LevelStars.ContainsKey(LevelDescription.UniqueLevelName))
            _previousHumanStars = SingletonBehaviour<PlayerData>.Instance.LevelStars[LevelDescription.UniqueLevelName];

        if ( SingletonBehaviour<ClickCatcher>.Instance != null )
            SingletonBehaviour<ClickCatcher>.Instance.enabled = false;

        GameVisuals gameVisuals = SingletonBehaviour<GameVisuals>.Instance;

        // Creates _modelInterface and subscribes OnModelChanged to its event hub. Every step below
        // that takes the model depends on this.
        CreateModelInterface();

        if ( SingletonBehaviour<BackButtonHandler>.Instance != null )
            SingletonBehaviour<BackButtonHandler>.Instance.Enabled = false;
        _gameView = new GameView( SingletonBehaviour<GameViewRoot>.Instance._Root, LevelDescription, gameVisuals.BoardEventSystem );
        // The component receives the view before its Start call, so the view is available to it
        // from the start.
        _match3ControllerComponent.GameView = _gameView;

        // Manual landscape/portrait support
        // Landscape: Full height with aspect-based width = always 1080p
        // Portrait: Full width with aspect-based height = always 1080p
        if (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
        {
            // Landscape sizes the game camera to 80% of the screen height; portrait uses the full
            // screen width.
            SingletonBehaviour<GameViewCamera>.Instance.SetupSize( GameViewCamera.SizeType.PERCENTAGE_OF_SCREEN_HEIGHT, 0.8f );
        }
        else
        {
           SingletonBehaviour<GameViewCamera>.Instance.SetupSize( GameViewCamera.SizeType.PERCENTAGE_OF_SCREEN_WIDTH, 1.0f );
        }

        // Hooked before the component starts, so events the view reports from then on reach
        // OnViewChanged.
        _gameView.ModelChangedEventViewed += OnViewChanged;

        // DelayedSwap is the callback the component uses to ask for a swap. It runs the swap from
        // a coroutine on this object.
        _match3ControllerComponent.Start(_modelInterface, DelayedSwap);

        // Only the touch component is also given GameVisuals.
        if ( _match3ControllerComponent as TouchableGameComponent != null )
        {
            (_match3ControllerComponent as TouchableGameComponent).GameView = _gameView;
            (_match3ControllerComponent as TouchableGameComponent).GameVisuals = gameVisuals;
        }

        _tileReferenceCounts.Clear();;

        SingletonBehaviour<WindowStackController>.Instance.HideConfetti();

        // Background, setup and Show run in that order. The view then listens to the same board
        // event system GameVisuals animates, and is told when a top-row scroll completes.
        if ( gameVisuals != null )
        {
            gameVisuals.LoadBackgroundTexture( LevelDescription.BackgroundImage );

            gameVisuals.Setup( LevelDescription );
            gameVisuals.Show( _gameView, _modelInterface );

            _gameView.ListenToModelChangedEventsViewed( gameVisuals.BoardEventSystem );
            gameVisuals.BoardTopRowChangeComplete += _gameView.BoardScrollComplete;
        }
            
        // note before boosts
        SingletonBehaviour<Match3.BoostManager>.Instance.ModelInterface = _modelInterface;

        // Touches are stopped during setup. Within this class, PurchasedGameContinue and the
        // moshling unlock sequence are the places that turn them back on.
        SingletonBehaviour<GameTouchManager>.Instance.StopHandlingTouches();

        // Both handlers are subscribed before Init, so any signal Init raises reaches the
        // component and GameReadyToStart.
        _gameView.BoardIntroComplete += _match3ControllerComponent.BoardIntroComplete;
        _gameView.GameReadyToStartCallback += GameReadyToStart;
        _gameView.Init();

        if (UIWindow<TouchCancelingOverlay>.IsUIWindowOpen())
            UIWindow<TouchCancelingOverlay>.CloseUIWindow();

        FireLevelStartedAnalytic();

        // OnGameShown is raised before OnGameViewCreated.
        OnGameShown();
        OnGameViewCreated( _gameView );
    }

    void FireLevelStartedAnalytic()
    {
        // Sends the level id and the PlayUUID current at the moment of the call. Called from
        // ShowGame and RetryLevel.
        Dictionary<string, object> analyticEventData = new Dictionary<string, object>();
        analyticEventData.Add("level_id", LevelDescription.UniqueLevelName);
        analyticEventData.Add("play_uuid", PlayUUID);
        SingletonBehaviour<AnalyticManager>.Instance.PublishEvent( AnalyticDescription.GetAnalyticKey( AnalyticDescription.AnalyticType.LEVEL_STARTED ), analyticEventData );
    }

    public void HandleGameQuitFromSettings()
    {
        // Re-enables the top bar buttons, then quits as a loss with the reason quit.
        SingletonBehaviour<TopBarWindow>.Instance.ForceDisableButtons = false;
        LoseGameFlow(GameToMapExchangeData.ReasonForChange.quit);
    }

    public void HandleGameEndedEvent( GameEndedEvent gameEndedEvent )
    {
        // StopAllCoroutines cancels a pending InitialResolve or DoMoveAfterPause, so no resolve or
        // swap runs after the end. With no winning player both flags are false, so the result
        // counts as lost. IsAIPlayer decides between a human win and an AI win.
        _levelModeInfo = gameEndedEvent.LevelModeInfo;
        GameEnded = true;
        SingletonBehaviour<GameTouchManager>.Instance.StopHandlingTouches();
        StopAllCoroutines();

        bool playerWon = gameEndedEvent.WinningPlayer != null ? !IsAIPlayer( gameEndedEvent.WinningPlayer ) : false;
        bool aiWon = gameEndedEvent.WinningPlayer != null ? IsAIPlayer( gameEndedEvent.WinningPlayer ) : false;

        GameToMapExchangeData.ReasonForChange reasonForEndOfGame = playerWon ? GameToMapExchangeData.ReasonForChange.won : GameToMapExchangeData.ReasonForChange.lost;

        if ( Mode == ControllerMode.GAME )
        {
            if ( playerWon )
            {
                WinGameFlow();
            }
            else
            {
                // When the AI wins, BossWon replaces the model's failure type for the popup.
                GameEndedEvent.FailureType failureType = gameEndedEvent.Failure;
                if ( aiWon )
                    failureType = GameEndedEvent.FailureType.BossWon;

                LevelModeInfo levelModeInfo = gameEndedEvent.LevelModeInfo;

                // Automated playback only reports LevelComplete here; no popup is shown.
                if ( _match3ControllerComponent as AutomatedLevelPlaybackComponent != null )
                {
                    // Automated game always comes back as a player loss - we are just finishing the test
                    _match3ControllerComponent.LevelComplete();
                }
                else
                {
                    // A player setting picks the popup style, and both styles take the same
                    // callbacks. Quit runs LoseGameFlow with the reason fixed above. Continue runs
                    // PurchasedGameContinue. The two retry choices run the paid and free retry
                    // handlers.
                    if ( SingletonBehaviour<PlayerData>.Instance.PlayerDataSettings.ShowOldGameFailedPopup )
                    {
                        GameFailedPopup.ShowForGameMode( SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, failureType, levelModeInfo,
                        delegate() { LoseGameFlow( reasonForEndOfGame ); }, PurchasedGameContinue, PlayerSelectedRetryAfterLose, PlayerSelectedFreeRetry );
                    }
                    else
                    {
                        GameFailedSmallPopup.ShowForGameMode( SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, failureType, levelModeInfo,
                        delegate() { LoseGameFlow( reasonForEndOfGame ); }, PurchasedGameContinue, PlayerSelectedRetryAfterLose, PlayerSelectedFreeRetry );
                    }

                    if (_match3ControllerComponent as TouchableGameComponent != null)
                        SingletonBehaviour<TopBarWindow>.Instance.GameLost();
                }
            }
        }
        else
        {
            // Non-GAME modes skip the popups and leave through the quit flow, which tears the game
            // down in place.
            DoQuitForNonGameMode();
        }
    }

    void PurchasedGameContinue()
    {
        // Reverses the end state set by HandleGameEndedEvent: it clears GameEnded, lets the HUD
        // react and turns touches back on. The coroutines stopped there are not started again.
        GameEnded = false;
        if ( SingletonBehaviour<GameVisuals>.Instance != null && SingletonBehaviour<GameVisuals>.Instance._GameHUD != null )
            SingletonBehaviour<GameVisuals>.Instance._GameHUD.HandleGameContinuePurchased();

        SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();
        SingletonBehaviour<TopBarWindow>.Instance.GameContinued();
    }

    void DoQuitForNonGameMode()
    {
        //return to Map when closing any plain packaged prefab that had loaded into existing match 3 scene
        LoseGameFlow(GameToMapExchangeData.ReasonForChange.quit);
    }

    /// <summary>
    /// The analytic and recording are sent for every component type. Only the touch component is
    /// stopped and taken back to the map, with the overlay blocking taps during the transition.
    /// </summary>
    void LoseGameFlow( GameToMapExchangeData.ReasonForChange reasonForEnd )
    {
        FireGameOverAnalyticAndPublishRecording( reasonForEnd );

        if ( _match3ControllerComponent as TouchableGameComponent != null )
        {
            UIWindow<TouchCancelingOverlay>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, delegate(object o) {}, delegate(object o) {}, delegate() {});
            (_match3ControllerComponent as TouchableGameComponent).Stop();
            // The analytic is sent before the return to the map, because it reads _modelInterface,
            // which is cleared in non-game modes by DestroyGameComponents inside
            // ReturnToMapAfterLevel.
            ReturnToMapAfterLevel( reasonForEnd );
        }
    }


    /// <summary>
    /// Blocks taps and stops the touch component, then grants a life and plays the win sound.
    /// Confetti shows under the A/B flag. The callback of the win message starts GoBananas on the
    /// model.
    /// </summary>
    void WinGameFlow()
    {
        UIWindow<TouchCancelingOverlay>.OpenUIWindow(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack, delegate(object o) {}, delegate(object o) {}, delegate() {});

        if ( _match3ControllerComponent as TouchableGameComponent != null )
            (_match3ControllerComponent as TouchableGameComponent).Stop();

        // Winning the level awards a life
        SingletonBehaviour<PlayerData>.Instance.AwardLives( 1 );

        SingletonBehaviour<SoundManager>.Instance.PlaySound( SoundManager.SoundType.YOU_WIN );

        if (SingletonBehaviour<ABTestData>.Instance.UseNewLevelResultsFlow)
            SingletonBehaviour<WindowStackController>.Instance.ShowConfetti();
        
        SingletonBehaviour<GameVisuals>.Instance._GameHUD._HeroModeUI._winLoseMessage.ShowForWin (delegate() {
                // Go bananas! Show our wins and prizes now
                ModelInterface.GoBananas();
            });
    }

    /// <summary>
    /// Turns the game view root and the visuals objects on or off together. The unlock flows use it
    /// to hide the board behind the moshling screens.
    /// </summary>
    public void SetGameEnabled(bool enabled)
    {
        SingletonBehaviour<GameViewRoot>.Instance.gameObject.SetActive(enabled);
        SingletonBehaviour<GameVisuals>.Instance.gameObject.SetActive(enabled);
    }

    /// <summary>
    /// Automated playback ends here as well. For a normal win, the moshling award is decided before
    /// RegisterScore stores the new score, using the level's completion status as it stands at that
    /// moment.
    /// </summary>
    public void HandleGoBananasComplete()
    {
        if ( _match3ControllerComponent as AutomatedLevelPlaybackComponent != null )
        {
            // Automated game always comes back as a player loss - we are just finishing the test
            _match3ControllerComponent.LevelComplete();
            return;
        }

        if ( _match3ControllerComponent as TouchableGameComponent != null )
            SingletonBehaviour<TopBarWindow>.Instance.GameCompleted();

        Moshling moshlingReward = GameView.BoardView.GetMoshlingReward();
        // A moshling is awarded when a reward exists and either its level is not yet completed or
        // the cheat flag is set. With no reward, _moshlingAwarded is cleared.
        bool awardMoshling = moshlingReward != null && ( ! SingletonBehaviour<MapProgressController>.Instance.HasCompletedLevelContainingMoshling( moshlingReward.AssetName ) || Cheats.AlwaysShowMoshlingReward );
        if ( awardMoshling )
            _moshlingAwarded = moshlingReward;
        else
            _moshlingAwarded = null;

        // Gate levels record no score.
        if (!this.LevelDescription.IsGateLevel)
        {
            // Record the new score!
            RegisterScore();
        }

        // The win analytic is sent before the results screen opens.
        FireGameOverAnalyticAndPublishRecording( GameToMapExchangeData.ReasonForChange.won );

        ShowLevelResultsUI();
    }

    /// <summary>
    /// Stories and the furthest-level tag are published only on the first completion. Boss,
    /// main-path and other levels each get their own story. The score is then registered on every
    /// win, and marked as posted only when the component allows leaderboard posting and the player
    /// is logged in.
    /// </summary>
    void RegisterScore()
    {
        if ( SingletonBehaviour<PlayerData>.Instance != null && _match3ControllerComponent != null )
        {
            if ( ! SingletonBehaviour<PlayerData>.Instance.LevelCompleted( LevelDescription.UniqueLevelName ) )
            {
                if ( LevelDescription.IsBossBattle )
                    OpenGraphUtils.PublishBeatBossStory();
                else if ( LevelOrder.Instance.IsMainPath( LevelDescription.UniqueLevelName ) )
                {
                    OpenGraphUtils.PublishCompleteLevelStory( LevelDescription.UniqueLevelName );
                    AdXManager.SendCustomEvent( "LevelCompleted", LevelDescription.UniqueLevelName );
                    SingletonBehaviour<BackendServices>.Instance.SetUserTag( "match3_furthestLevel", LevelDescription.UniqueLevelName ); // Set the tag to be the furthest level
                }
                else
                    OpenGraphUtils.PublishExplorePathStory();
            }

            bool posted = _match3ControllerComponent.ShouldPostLeaderboard() && SingletonBehaviour<LoginManager>.Instance.IsLoggedIn;
            SingletonBehaviour<PlayerData>.Instance.RegisterNewScore( new Stage( LevelDescription.UniqueLevelName, GetScoreWithBonus(), _humanPlayerStars ), posted );
        }
    }

    private int GetScoreWithoutBonus()
    {
        return _humanPlayerScore;
    }

    private int GetScoreWithBonus()
    {
        return _humanPlayerScore;
    }

    /// <summary>
    /// starsBefore is read from PlayerData now, after RegisterScore has run. _previousHumanStars
    /// still holds the value captured when the play started, and both go to the results screen. The
    /// A/B flag picks which results window opens; both get the same callbacks.
    /// </summary>
    void ShowLevelResultsUI()
    {
        int starsBefore = 0;
        if(SingletonBehaviour<PlayerData>.Instance.LevelStars.ContainsKey(LevelDescription.UniqueLevelName ))
            starsBefore = SingletonBehaviour<PlayerData>.Instance.LevelStars[LevelDescription.UniqueLevelName];

        if (SingletonBehaviour<ABTestData>.Instance.UseNewLevelResultsFlow)
            LevelResultsUI.SetupAndOpen( LevelDescription.UniqueLevelName, GetScoreWithoutBonus(), starsBefore, _previousHumanStars, PlayerSelectedContinue, PlayerSelectedRetryAfterWin, PlayerSelectedReturnToMap, PlayerClosedResults );
        else
            LevelResultsUI_old.SetupAndOpen( LevelDescription.UniqueLevelName, GetScoreWithoutBonus(), starsBefore, _previousHumanStars, PlayerSelectedContinue, PlayerSelectedRetryAfterWin, PlayerSelectedReturnToMap, PlayerClosedResults );
    }
    /// <summary>
    /// Closing the results leads back to the map only when the moshling collection screen is not
    /// showing. Otherwise closing does nothing here.
    /// </summary>
    void PlayerClosedResults()
    {
        //Handles players clicking out of the results screen, but there isn't anywhere to go
        if ( SingletonBehaviour<MoshlingCollectionRoot>.Instance.Visible == false )
        {
            FireGameOverAnalyticAndPublishRecording( GameToMapExchangeData.ReasonForChange.lost );
            PlayerSelectedReturnToMap();
        }
    }

    void PlayerSelectedFreeRetry()
    {
        // A free retry reopens the same level, and RetryLevel(true) gives a life back.
        QuitGame( GameToMapExchangeData.ReasonForChange.won, AfterQuitFunctionality.FREE_RETRY_SAME_LEVEL );
    }

    void PlayerSelectedRetryAfterWin()
    {
        // Set prizes are paid on a retry after a win, as on Continue.
        AwardCompletedSetIfNecessary();
        QuitGame( GameToMapExchangeData.ReasonForChange.won, AfterQuitFunctionality.SAME_LEVEL );
    }

    void PlayerSelectedRetryAfterLose()
    {
        // The loss analytic is sent before the retry, while the model of the finished play still
        // exists.
        FireGameOverAnalyticAndPublishRecording( GameToMapExchangeData.ReasonForChange.lost );
        QuitGame( GameToMapExchangeData.ReasonForChange.lost, AfterQuitFunctionality.SAME_LEVEL );
    }

    void PlayerSelectedReturnToMap()
    {
        FireGameOverAnalyticAndPublishRecording( GameToMapExchangeData.ReasonForChange.lost );
        QuitGame( GameToMapExchangeData.ReasonForChange.won, AfterQuitFunctionality.MAP );
    }

    /// <summary>
    /// Pays the set prizes when every level of the awarded moshling's collection set is completed.
    /// Nothing is paid when there is no moshling or the group fails to load. Each Add runs even for
    /// a zero prize; the sound plays only for a positive prize.
    /// </summary>
    void AwardCompletedSetIfNecessary()
    {
        if ( _moshlingAwarded == null )
            return;

        int completedSetId = _moshlingAwarded.CollectionSet;
        bool completedSet = SingletonBehaviour<MapProgressController>.Instance.HasCompletedAllLevelsForMoshlingCollectionSet( completedSetId );
        if ( completedSet )
        {
            // The group is loaded by the set id converted to a string.
            MoshlingGroup group = MoshlingLoader.LoadMoshlingGroup( completedSetId.ToString() );
            if ( group == null )
                return;

            int completionSoftPrize = group.CollectSoftPrize;
            int completionHardPrize = group.CollectHardPrize;

            if ( completionSoftPrize > 0 )
                SingletonBehaviour<SoundManager>.Instance.PlaySound( SoundManager.SoundType.ADD_JELLYBEANS );
            SingletonBehaviour<PlayerData>.Instance.Bank.SoftCurrency.Add( completionSoftPrize, "completedMoshlingSet" );
            if ( completionHardPrize > 0 )
                SingletonBehaviour<SoundManager>.Instance.PlaySound( SoundManager.SoundType.ADD_DIAMONDS );
            SingletonBehaviour<PlayerData>.Instance.Bank.HardCurrency.Add( completionHardPrize, "completedMoshlingSet" );
        }
    }

    /// <summary>
    /// Closes whichever results window the A/B flag opened and pays any set prizes. It then either
    /// plays the moshling unlock or returns to the map.
    /// </summary>
    void PlayerSelectedContinue()
    {
        SingletonBehaviour<WindowStackController>.Instance.HideConfetti();

        if (SingletonBehaviour<ABTestData>.Instance.UseNewLevelResultsFlow)
            UIWindow<LevelResultsUI>.CloseUIWindow();
        else
            UIWindow<LevelResultsUI_old>.CloseUIWindow();

        AwardCompletedSetIfNecessary();
        if ( SingletonBehaviour<ABTestData>.Instance.UseNewLevelResultsFlow)
            LaunchMoshlingCollectionIfSetCompletedOrQuit();
        else
            LaunchMoshlingCollectionAndAwardMoshling();
        
    }

    /// <summary>
    /// In the new results flow, the unlock sequence plays only when the awarded moshling's set is
    /// complete. In every other case the player returns to the map.
    /// </summary>
    void LaunchMoshlingCollectionIfSetCompletedOrQuit()
    {
        if ( _moshlingAwarded != null )
        {
            int completedSetId = _moshlingAwarded.CollectionSet;
            bool completedSet = SingletonBehaviour<MapProgressController>.Instance.HasCompletedAllLevelsForMoshlingCollectionSet( completedSetId );
            if ( completedSet )
            {
                // The board reset, hiding the game and enabling the collection screen all run
                // inside the fade-out callback, so they happen while the screen is faded to black.
                SingletonBehaviour<CameraFader>.Instance.FadeOut( delegate()
                {
                    _gameView.BoardView.ResetForRetry();

                    if ( SingletonBehaviour<NGUITouchFallThrough>.Instance != null )
                        SingletonBehaviour<NGUITouchFallThrough>.Instance.SetEnabled( false );
                    SetGameEnabled( false );
                    SingletonBehaviour<TopBarWindow>.Instance.Hide(null);
                    if(UIWindow<BigBadBillBossPopIn>.IsUIWindowOpen())
                        SingletonBehaviour<BigBadBillBossPopIn>.Instance.Hide(delegate() {});
                    SingletonBehaviour<BigBadBillBossPopIn>.Instance.ResetForRetry();

                    SingletonBehaviour<MoshlingCollectionRoot>.Instance.EnableForEndOfGameMoshlingWin( _moshlingAwarded );


                    MoshlingUnlockRoot.ShowForMoshling( _moshlingAwarded, delegate()
                    {
                        // The fader's z is set one below the unlock root's z (4 when the root is
                        // at 5) for the fade-in. The stored z is written back when the fade-in
                        // ends; the lambda captures the local copy of the position.
                        Vector3 faderLocalPosition = CameraFader.Instance.transform.localPosition;
                        float faderZ = faderLocalPosition.z;
                        faderLocalPosition.z = MoshlingUnlockRoot.Instance.transform.localPosition.z - 1.0f;
                        CameraFader.Instance.transform.localPosition = faderLocalPosition;

                        MoshlingUnlockRoot.Instance.StartRescueAnim( delegate()
                        {
                            // Touches come back only when the rescue animation finishes.
                            SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();
                        } );

                        CameraFader.Instance.FadeIn( delegate()
                        {
                            faderLocalPosition.z = faderZ;
                            CameraFader.Instance.transform.localPosition = faderLocalPosition;
                        } );
                    } );
                }, Color.black, 0.35f );
            }
            else
            {
                QuitGame( GameToMapExchangeData.ReasonForChange.won, AfterQuitFunctionality.MAP );
            }
        }
        else
        {
            QuitGame( GameToMapExchangeData.ReasonForChange.won, AfterQuitFunctionality.MAP );
        }
    }

    /// <summary>
    /// The older results flow. It plays the unlock for any awarded moshling, with the same fade and
    /// fader-depth steps as LaunchMoshlingCollectionIfSetCompletedOrQuit, and returns to the map
    /// when there is none.
    /// </summary>
    void LaunchMoshlingCollectionAndAwardMoshling()
    {
        if ( _moshlingAwarded != null )
        {
            SingletonBehaviour<CameraFader>.Instance.FadeOut( delegate()
            {
                _gameView.BoardView.ResetForRetry();

                if ( SingletonBehaviour<NGUITouchFallThrough>.Instance != null )
                    SingletonBehaviour<NGUITouchFallThrough>.Instance.SetEnabled( false );
                SetGameEnabled( false );
                SingletonBehaviour<TopBarWindow>.Instance.Hide(null);
                if(UIWindow<BigBadBillBossPopIn>.IsUIWindowOpen())
                    SingletonBehaviour<BigBadBillBossPopIn>.Instance.Hide(delegate() {});
                SingletonBehaviour<BigBadBillBossPopIn>.Instance.ResetForRetry();

                SingletonBehaviour<MoshlingCollectionRoot>.Instance.EnableForEndOfGameMoshlingWin( _moshlingAwarded );

                MoshlingUnlockRoot.ShowForMoshling( _moshlingAwarded, delegate()
                {
                    Vector3 faderLocalPosition = CameraFader.Instance.transform.localPosition;
                    float faderZ = faderLocalPosition.z;
                    faderLocalPosition.z = MoshlingUnlockRoot.Instance.transform.localPosition.z - 1.0f;
                    CameraFader.Instance.transform.localPosition = faderLocalPosition;

                    MoshlingUnlockRoot.Instance.StartRescueAnim( delegate()
                    {
                        SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();
                    } );

                    CameraFader.Instance.FadeIn( delegate()
                    {
                        faderLocalPosition.z = faderZ;
                        CameraFader.Instance.transform.localPosition = faderLocalPosition;
                    } );
                } );
            }, Color.black, 0.35f );

        }
        else
        {
            QuitGame( GameToMapExchangeData.ReasonForChange.won, AfterQuitFunctionality.MAP );
        }
    }
    /// <summary>
    /// Where QuitGame sends the player. QuitGame has cases only for MAP, SAME_LEVEL and
    /// FREE_RETRY_SAME_LEVEL.
    /// </summary>
    enum AfterQuitFunctionality
    {
        NEXT_LEVEL,
        SAME_LEVEL,
        FREE_RETRY_SAME_LEVEL,
        MAP
    }
    /// <summary>
    /// Any open tutorial window is closed first, so it does not stay over the map or the retried
    /// board.
    /// </summary>
    void QuitGame( GameToMapExchangeData.ReasonForChange reasonForQuit, AfterQuitFunctionality afterQuitFunctionality )
    {
        if ( SingletonBehaviour<TutorialView>.Instance != null && SingletonBehaviour<TutorialView>.Instance.IsOpen() )
            UIWindow<TutorialView>.CloseUIWindow();

        switch ( afterQuitFunctionality )
        {
            case AfterQuitFunctionality.MAP:
                ReturnToMapAfterLevel( reasonForQuit );
                break;
            case AfterQuitFunctionality.SAME_LEVEL:
                RetryLevel();
                break;
            case AfterQuitFunctionality.FREE_RETRY_SAME_LEVEL:
                RetryLevel(true);
                break;
        }
    }

    // Called after everything has loaded.
    void GameReadyToStart()
    {
        // Delay to allow descending animation
        StartCoroutine( InitialResolve() );
    }

    IEnumerator InitialResolve()
    {
        // The board is resolved 0.8 seconds after the view reports ready, and OnGameStart follows
        // the resolve. HandleGameEndedEvent cancels this coroutine if it is still waiting.
        yield return new WaitForSeconds( 0.8f );

        _modelInterface.ResolveBoard();

        if ( OnGameStart != null )
            OnGameStart();
    }

    // Main Loop
    void Update()
    {
        // Nothing ticks until the pool container scene that Awake loads exists. After that, the
        // model, view and component update in that order with the same frame delta, each only if
        // it is present.
        if ( SingletonBehaviour<GameObjectPoolContainer>.Instance == null )
            return;

        // Trigger the model so it ticks the animations
		if ( _modelInterface != null )
			_modelInterface.Update( Time.deltaTime );

        // Update the friends/globals
        if ( _gameView != null )
            _gameView.Update();

        if ( _match3ControllerComponent != null )
            _match3ControllerComponent.Update( Time.deltaTime );
    }

    /// <summary>
    /// Runs as a coroutine. On regaining focus, board clipping is forced once at once and again at
    /// the end of the frame. On losing focus, the board switches to continuous clipping updates.
    /// </summary>
    IEnumerator OnApplicationFocus( bool focus )
    {
        if ( _gameView == null )
            yield break;

        if ( focus )
        {
            if ( _gameView.BoardView == null )
                yield return null;

            _gameView.BoardView.ForceBoardClippingUpdate();

            yield return new WaitForEndOfFrame();

            _gameView.BoardView.ForceBoardClippingUpdate();
        }
        else
            _gameView.BoardView.ContinuallyForceBoardClippingUpdate();
    }

    /// <summary>
    /// Disposes the view and model and resets the boost level modifiers. It then drops the
    /// references and stops and detaches the component, which leaves IsGameActive false.
    /// </summary>
    void DestroyGameComponents()
    {
        if ( _gameView != null ) {
            _gameView.Dispose();
        }

        if ( _modelInterface != null ) {
            _modelInterface.Dispose();
        }

        if ( SingletonBehaviour<Match3.BoostManager>.Instance != null )
            SingletonBehaviour<Match3.BoostManager>.Instance.ResetLevelModifiers();

        _gameView = null;
        _modelInterface = null;

        if ( _match3ControllerComponent != null )
        {
            _match3ControllerComponent.Stop();
            _match3ControllerComponent.GameView = null;
        }
        _match3ControllerComponent = null;

        GameVisuals gameVisuals = SingletonBehaviour<GameVisuals>.Instance;
        if ( gameVisuals != null && _match3ControllerComponent as TouchableGameComponent != null )
        {
            gameVisuals.Hide();
            gameVisuals.BoardTopRowChangeComplete -= _gameView.BoardScrollComplete;

            (_match3ControllerComponent as TouchableGameComponent).GameView = null;
            (_match3ControllerComponent as TouchableGameComponent).GameVisuals = null;
        }
    }

    /// <summary>
    /// With returnLife set, one life is awarded first. The board reset runs inside a camera fade
    /// placed in front of the top game window. The fader depth is pushed before the fade and popped
    /// after the fade-in has started.
    /// </summary>
    public void RetryLevel(bool returnLife = false)
    {
        if(returnLife)
            SingletonBehaviour<PlayerData>.Instance.AwardLives(1);

        GameEnded = false;

        // In-game boosts are switched off before the reset, so none carry into the new attempt.
        SingletonBehaviour<Match3.BoostManager>.Instance.DeactivateAllInGameBoosts();

        FireLevelStartedAnalytic();

        SingletonBehaviour<PlayerData>.Instance.LevelLoaded( LevelDescription.UniqueLevelName );

        SingletonBehaviour<TopBarWindow>.Instance.GameRetried();

        SingletonBehaviour<CameraFader>.Instance.PushDepth();
        SingletonBehaviour<CameraFader>.Instance.SetDepthInFrontOf(SingletonBehaviour<WindowStackController>.Instance.GameWindowStack.Peek(), SingletonBehaviour<WindowStackController>.Instance.GameWindowStack);
        SingletonBehaviour<CameraFader>.Instance.FadeOut( delegate() {
            ResetGameForRetry();
            SingletonBehaviour<CameraFader>.Instance.FadeIn( 0.35f );
            SingletonBehaviour<CameraFader>.Instance.PopDepth();
        }, UnityEngine.Color.black, 0.35f );
    }

    /// <summary>
    /// The seed comes from the level unless a recording or automated playback component supplies
    /// one, in which case the board is built from that component's seed. The game_started design
    /// event is sent only for other components.
    /// </summary>
    void CreateModelInterface()
    {
        int seed = LevelDescription.RandomSeed;

        if(_match3ControllerComponent as RecordingGameComponent != null)
            seed = (_match3ControllerComponent as RecordingGameComponent).GetSeed();
        else if ( _match3ControllerComponent as AutomatedLevelPlaybackComponent != null )
            seed = (_match3ControllerComponent as AutomatedLevelPlaybackComponent).GetSeed();
        else
            API.Design.NewEvent( string.Format( "game_started:{0}", LevelDescription.UniqueLevelName ) );

        bool connectToCannonAI = true; // Can be false if you purely want to test / debug a single player board
        _modelInterface = new ModelInterface( LevelDescription, connectToCannonAI, _recordBoardState, seed );

        // This subscription feeds OnModelChanged, which forwards every model event on to the
        // component.
        _modelInterface.EventHub.ModelChangedEventDelegate += OnModelChanged;
    }

    /// <summary>
    /// Rebuilds play on the existing GameView. It resets the view, the audio preset and the
    /// per-play state, replaces the model, and restarts the component and visuals against the new
    /// model. BoostManager is pointed at the new model because the old one is disposed.
    /// </summary>
    void ResetGameForRetry()
    {
        _gameView.ResetForRetry();

        if ( LevelDescription.IsBossBattle )
            SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.BOSS);
        else
            SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.IN_GAME);
        SingletonBehaviour<SoundManager>.Instance.PlaySound( SoundManager.SoundType.MUSIC_STOP );

        SingletonBehaviour<TopBarWindow>.Instance.BoostButtonInUse = false;

        _firstMoveMade = false;
        _gameStartTime = Time.time;
        PlayUUID = DateUtils.DateTimeToUnixTime( DateTime.Now );
        _humanPlayerScore = 0;
        _humanPlayerStars = 0;
        // The stars from before are reloaded from PlayerData on retry, as in ShowGame.
        _previousHumanStars = 0;
        if(SingletonBehaviour<PlayerData>.Instance.LevelStars.ContainsKey(LevelDescription.UniqueLevelName))
            _previousHumanStars = SingletonBehaviour<PlayerData>.Instance.LevelStars[LevelDescription.UniqueLevelName];

		// The old model is disposed before its replacement is created.
		_modelInterface.Dispose();
        _modelInterface = null;

        CreateModelInterface();

        _match3ControllerComponent.Start(_modelInterface, DelayedSwap);

        GameVisuals gameVisuals = SingletonBehaviour<GameVisuals>.Instance;
        gameVisuals.ResetBackground();
        gameVisuals.Setup( LevelDescription);
        gameVisuals.Show( _gameView, _modelInterface );

        SingletonBehaviour<WindowStackController>.Instance.HideConfetti();

        SingletonBehaviour<Match3.BoostManager>.Instance.ModelInterface = _modelInterface;
        SingletonBehaviour<Match3.BoostManager>.Instance.ResetLevelModifiers();

        if ( UIWindow<BigBadBillBossPopIn>.IsUIWindowOpen() )
            SingletonBehaviour<BigBadBillBossPopIn>.Instance.Hide(delegate() {});
        SingletonBehaviour<BigBadBillBossPopIn>.Instance.ResetForRetry();

        // Touches are stopped again and the view is reinitialised, as in ShowGame.
        SingletonBehaviour<GameTouchManager>.Instance.StopHandlingTouches();
        _gameView.Init();
        if (UIWindow<TouchCancelingOverlay>.IsUIWindowOpen())
        {
            UIWindow<TouchCancelingOverlay>.CloseUIWindow();
        }

        OnGameViewCreated( _gameView );

        ControllerReady = true;
    }

    /// <summary>
    /// Resets the board, HUD and overlay windows and hides the collection screen before raising
    /// OnGameQuit. GAME mode then loads the current map area scene, passing the reason and the
    /// level. Other modes destroy the game components in place.
    /// </summary>
    void ReturnToMapAfterLevel( GameToMapExchangeData.ReasonForChange reasonForReturn )
    {
        _gameView.BoardView.ResetForRetry();

        SingletonBehaviour<GameVisuals>.Instance._GameHUD.ResetForRetry();
        if (UIWindow<TouchCancelingOverlay>.IsUIWindowOpen())
        {
            UIWindow<TouchCancelingOverlay>.CloseUIWindow();
        }
        if(UIWindow<BoostSelectionUI>.IsUIWindowOpen())
            SingletonBehaviour<BoostSelectionUI>.Instance.CloseWindowWhenQuitting();

        if(UIWindow<BigBadBillBossPopIn>.IsUIWindowOpen())
            SingletonBehaviour<BigBadBillBossPopIn>.Instance.Hide(delegate() {});
        SingletonBehaviour<BigBadBillBossPopIn>.Instance.ResetForRetry();

        SingletonBehaviour<MoshlingCollectionRoot>.Instance.SetVisible( false );

        OnGameQuit();

        // The scene change data carries the reason and the level to the map scene.
        if ( Mode == ControllerMode.GAME )
        {
            SceneChangeData sceneChangeData = new GameToMapExchangeData( reasonForReturn, LevelDescription );

            SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.DownloadAndLoadScene( SingletonBehaviour<MapProgressController>.Instance.CurrentMapArea, sceneChangeData, true, delegate() {});
        }
        else
            DestroyGameComponents();
    }

    #endregion

    #region Action Management

    void GemSwapStarted( TileRef mainTile, TileRef secondaryTile )
    {
        IncrementTileReference( mainTile );
        IncrementTileReference( secondaryTile );
    }

    void GemSwapCompleted( TileRef mainTile, TileRef secondaryTile )
    {
        DecrementTileReference( mainTile );
        DecrementTileReference( secondaryTile );
    }

    /// <summary>
    /// Runs as the model emits each event, before the view shows it. Mode info is taken from the
    /// two event types that carry it, and tiles touched by gem moves and swaps are counted as busy.
    /// A swap with no secondary tile counts only the main tile.
    /// </summary>
    void OnModelChanged( ModelChangedEvent modelChangedEvent )
    {
        if ( modelChangedEvent is LevelModeChangedEvent )
            _levelModeInfo = ( modelChangedEvent as LevelModeChangedEvent ).LevelModeInfo;
        else if ( modelChangedEvent is ActivePlayerChangedEvent )
            _levelModeInfo = ( modelChangedEvent as ActivePlayerChangedEvent ).LevelModeInfo;
        else if ( modelChangedEvent is GemMovedEvent )
        {
            GemMovedEvent gemEvent = (GemMovedEvent)modelChangedEvent;
            IncrementTileReference( gemEvent.SourceTile );
            IncrementTileReference( gemEvent.DestinationTile );
        }
        else if ( modelChangedEvent is GemSwapEvent )
        {
            GemSwapEvent gemEvent = (GemSwapEvent)modelChangedEvent;
            IncrementTileReference( gemEvent.MainGemTile );
            if ( gemEvent.SecondaryGemTile != null )
                IncrementTileReference( gemEvent.SecondaryGemTile );
        }

        if(_match3ControllerComponent != null)
            _match3ControllerComponent.ModelChangedEventDelegate( modelChangedEvent );
    }

    /// <summary>
    /// Runs once the view has shown an event. It undoes the busy counts added in OnModelChanged,
    /// consumes a life on the first TurnCompleteEvent, and tracks score, stars and round. Every
    /// event then goes, in this order, to the registered processors, the boost manager, the
    /// component and the ModelChangedEventViewed subscribers.
    /// </summary>
    void OnViewChanged( ModelChangedEvent modelChangedEvent )
    {
        if ( modelChangedEvent is GemMovedEvent )
        {
            GemMovedEvent gemEvent = (GemMovedEvent)modelChangedEvent;
            DecrementTileReference( gemEvent.SourceTile );
            DecrementTileReference( gemEvent.DestinationTile );
        }
        else if ( modelChangedEvent is TurnCompleteEvent )
        {
            if ( _firstMoveMade == false )
            {
                _firstMoveMade = true;
                // Taken once per play, because _firstMoveMade is reset only by ShowGame and
                // ResetGameForRetry.
                SingletonBehaviour<PlayerData>.Instance.ConsumeLife();
            }
        }
        else if ( modelChangedEvent is GemSwapEvent )
        {
            GemSwapEvent gemEvent = (GemSwapEvent)modelChangedEvent;
            DecrementTileReference( gemEvent.MainGemTile );
            if ( gemEvent.SecondaryGemTile != null )
                DecrementTileReference( gemEvent.SecondaryGemTile );
        }
        else if ( modelChangedEvent is ScoreChangedEvent )
        {
            ScoreChangedEvent scoreChanged = ( ScoreChangedEvent )modelChangedEvent;
            // The event carries a running total, so the score is replaced, not added to.
            int playerScore = scoreChanged.TotalScore;
            _humanPlayerScore = playerScore;

            if ( LevelDescription.IsGateLevel == false )
                _humanPlayerStars = GetStarsFromScore( _humanPlayerScore );
        }
        else if ( modelChangedEvent is RoundCompleteEvent)
        {
            // The index is taken from the event as given.
            RoundIndex = ( modelChangedEvent as RoundCompleteEvent ).RoundIndex;
        }

        foreach ( IModelChangedEventProcessor modelChangedEventProcessor in _modelChangedEventProcessors )
            modelChangedEventProcessor.ProcessModelChangedEvent( modelChangedEvent );

        SingletonBehaviour<Match3.BoostManager>.Instance.OnGameViewChanged( modelChangedEvent );

        _match3ControllerComponent.ModelChangedEventViewed( modelChangedEvent );
        ModelChangedEventViewed( modelChangedEvent );
    }

    /// <summary>
    /// Starts at 1 and adds one for each of ScoreStarBoundaries[1] and [2] the score reaches; index
    /// 0 is not read. With boundaries 0, 1000 and 2500, a score of 1200 gives 2 stars and 3000
    /// gives 3. Any score, even 0, gives at least 1.
    /// </summary>
    int GetStarsFromScore( int score )
    {
        int starsEarned = 1;

        if ( score >= LevelDescription.ScoreStarBoundaries[1] )
            starsEarned++;
        if ( score >= LevelDescription.ScoreStarBoundaries[2] )
            starsEarned++;

        return starsEarned;
    }

    /// <summary>
    /// A null player is not an AI. Any non-zero id is.
    /// </summary>
    public static bool IsAIPlayer( PlayerRef playerRef )
    {
        return playerRef != null && playerRef.PlayerId != 0; // player 0 is the human always
    }

    /// <summary>
    /// The component calls this to make a suggested move. The swap runs from a coroutine, so
    /// StopAllCoroutines in HandleGameEndedEvent cancels it if it has not run yet.
    /// </summary>
    private void DelayedSwap( PossibleMatchInfo possibleMatchInfo )
    {
        StartCoroutine( DoMoveAfterPause( possibleMatchInfo ) );
    }

    private void Swap(Vector2Int position, Vector2Int destination)
    {
        _modelInterface.SwapGem( position, destination );
    }

    /// <summary>
    /// The zero-second wait defers the swap past the current call. The target is the moveable gem's
    /// position plus the offset for the match direction: a gem at (2,3) with offset (1,0) is
    /// swapped with (3,3).
    /// </summary>
    private IEnumerator DoMoveAfterPause( PossibleMatchInfo possibleMatchInfo )
    {
        yield return new WaitForSeconds( 0.0f );

        Vector2Int offset = BoardUtils.GetOffsetFromDirection( possibleMatchInfo.Direction );
        Vector2Int targetPosition = possibleMatchInfo.MoveableGem.Position + offset;

        _modelInterface.SwapGem( possibleMatchInfo.MoveableGem.Position, targetPosition );
    }

    private bool IsPositionBusy( Vector2Int position )
    {
        if ( _gameView == null )
            return false;
        return IsTileBusy( _gameView.BoardView.GetTileRefForPosition( position ) );
    }

    private void IncrementTileReference( TileRef tile )
    {
        // A tile seen for the first time gets a zero entry before it is counted.
        if ( !_tileReferenceCounts.ContainsKey( tile ) )
            _tileReferenceCounts.Add( tile, 0 );
        _tileReferenceCounts[tile]++;
    }

    private void DecrementTileReference( TileRef tile )
    {
        // Tiles that were never incremented are ignored. The count has no lower bound; IsTileBusy
        // treats only counts above zero as busy.
        if ( !_tileReferenceCounts.ContainsKey( tile ) )
            return;

        _tileReferenceCounts[tile]--;
    }

    private bool IsTileBusy( TileRef tile )
    {
        return _tileReferenceCounts.ContainsKey( tile ) && _tileReferenceCounts[tile] > 0;
    }

    public string GetPlayerName( int playerId )
    {
        // Player 0 is named Human and player 1 AI, in line with IsAIPlayer. Any other id throws
        // NotImplementedException.
        switch ( playerId )
        {
            case 0:
                return "Human";
            case 1:
                return "AI";
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Needs both _modelInterface and the controller component, so it must run before
    /// DestroyGameComponents. It clones the model's recording and marks it Win only for the reason
    /// won, Lose otherwise. It publishes the recording when the component allows, then sends one
    /// analytic event and four design events.
    /// </summary>
    public void FireGameOverAnalyticAndPublishRecording( GameToMapExchangeData.ReasonForChange reasonForEnd )
    {
        string recordingS3Key = string.Empty;
        Recording.Recording recording = _modelInterface.GetClonedGameRecording();
        recording.SetEndCondition( reasonForEnd == GameToMapExchangeData.ReasonForChange.won ? RecordingData.EndCondition.Win : RecordingData.EndCondition.Lose );

        // The key stays empty when the component does not allow posting.
        if ( _match3ControllerComponent.ShouldPostRecording() )
            recordingS3Key = RecordingPublisher.PublishToS3(recording); // Publish the recording

        int scoreWithBonus = GetScoreWithBonus();

        int totalStars = 0;
        List<string> areaNames = SingletonBehaviour<MapProgressController>.Instance.AreaOrderData.AreaNames;
        // new_stars_total sums the stars earned across every area in the area order; areas with 12
        // and 7 stars give 19.
        foreach ( string areaName in areaNames )
        {
            int starsEarned = 0;
            int starsAvailable;
            SingletonBehaviour<MapProgressController>.Instance.GetAreaStarData( areaName, out starsEarned, out starsAvailable );
            totalStars += starsEarned;
        }

        Dictionary<string, object> analyticEventData = new Dictionary<string, object>();
        analyticEventData.Add( "level_id", LevelDescription.UniqueLevelName);
        analyticEventData.Add( "level_type", LevelDescription.LevelMode );
        analyticEventData.Add( "result", reasonForEnd.ToString() );
        analyticEventData.Add( "score", scoreWithBonus );
        analyticEventData.Add( "play_uuid", PlayUUID );
        // Measured from the start of the current play or retry, not the first load.
        analyticEventData.Add( "time_spent", Time.time - _gameStartTime );
        analyticEventData.Add( "turns_left", _modelInterface.LevelTurnsRemaining );
        analyticEventData.Add( "recording_path", recordingS3Key ); // this is empty if not published
        // Recomputed from the score, so on gate levels it can differ from _humanPlayerStars, which
        // stays 0 there.
        analyticEventData.Add( "stars_earned", GetStarsFromScore( scoreWithBonus ) );
        analyticEventData.Add( "new_stars_total", totalStars );
        analyticEventData.Add( "distance_from_winning", GetDistanceFromWinning() );
        int friendAttempters = 0;
        // The friend count stays 0 when no leaderboard is cached for this level.
        if ( SingletonBehaviour<DataCacheManager>.Instance.Leaderboard.ContainsKey( LevelDescription.UniqueLevelName ) )
            friendAttempters = SingletonBehaviour<DataCacheManager>.Instance.Leaderboard[LevelDescription.UniqueLevelName].Data.Count;
        analyticEventData.Add( "leaderboard_friends", friendAttempters );

        API.Design.NewEvent( string.Format( "game_over:{0}:time_taken_to_finish", LevelDescription.UniqueLevelName ), Time.time - _gameStartTime );
        API.Design.NewEvent( string.Format( "game_over:{0}:turns_left_at_end", LevelDescription.UniqueLevelName ), _modelInterface.LevelTurnsRemaining );
        API.Design.NewEvent( string.Format( "game_over:{0}:reason:{1}", LevelDescription.UniqueLevelName, reasonForEnd.ToString() ) );
        API.Design.NewEvent( string.Format( "game_over:{0}:score", LevelDescription.UniqueLevelName ), GetScoreWithBonus() );

        SingletonBehaviour<AnalyticManager>.Instance.PublishEvent( AnalyticDescription.GetAnalyticKey( AnalyticDescription.AnalyticType.LEVEL_COMPLETED ), analyticEventData );
    }

    /// <summary>
    /// Returns -1 when no mode info has arrived or the mode type has no case below. Each case
    /// reports how much is left to do. Score with target 5000 and total 4200 gives 800.
    /// </summary>
    private int GetDistanceFromWinning()
    {
        if ( _levelModeInfo == null )
            return -1;

        int distance = -1;
        switch ( _levelModeInfo.LevelModeType )
        {
            case global::LevelDescription.LevelModeType.Clear:
                ClearLevelModeInfo clearInfo = _levelModeInfo as ClearLevelModeInfo;
                distance = clearInfo.ClearableLivesRemaining;
                break;
            case global::LevelDescription.LevelModeType.Dig:
                DigLevelModeInfo digInfo = _levelModeInfo as DigLevelModeInfo;
                distance = digInfo.RowsAwayFromMoshling;
                break;
            case global::LevelDescription.LevelModeType.Drop:
                DropLevelModeInfo dropInfo = _levelModeInfo as DropLevelModeInfo;
                // Targets and drops are summed over all item kinds: targets 5 and 3 with drops 2
                // and 1 give 8 - 3 = 5.
                int totalDropTargets = dropInfo.ItemTargets.ToList().Sum();
                int itemsDropped = dropInfo.ItemsDropped.ToList().Sum();
                distance = totalDropTargets - itemsDropped;
                break;
            case global::LevelDescription.LevelModeType.Harvest:
                HarvestLevelModeInfo harvestInfo = _levelModeInfo as HarvestLevelModeInfo;
                distance = harvestInfo.RemainingGems;
                break;
            case global::LevelDescription.LevelModeType.Home:
                HomeLevelModeInfo homeInfo = _levelModeInfo as HomeLevelModeInfo;
                // PathIndex is zero-based, hence the +1: with 10 path positions at index 3, the
                // distance is 10 - 4 = 6.
                distance = homeInfo.PathPositions.Count - ( homeInfo.PathIndex + 1 );
                break;
            case global::LevelDescription.LevelModeType.Score:
                ScoreLevelModeInfo scoreInfo = _levelModeInfo as ScoreLevelModeInfo;
                distance = scoreInfo.ScoreTarget - scoreInfo.TotalScore;
                break;
            case global::LevelDescription.LevelModeType.SuperMerge:
                SuperMergeLevelModeInfo superMergeInfo = _levelModeInfo as SuperMergeLevelModeInfo;
                distance = superMergeInfo.MergesRemaining;
                break;
        }

        return distance;
    }
    #endregion
#region Debugging
    /// <summary>
    /// Debug command. It toggles the GameVisuals object. While the visuals are hidden, the game
    /// camera clears to a solid colour; while they are visible, it clears nothing.
    /// </summary>
    [Opencoding.CommandHandlerSystem.CommandHandler(Name = "GameVisualsVisible", Description = "Sets the GameVisuals enabled or not")]
    void GameVisualsVisible( bool visible )
    {
        if ( SingletonBehaviour<GameVisuals>.Instance != null )
            SingletonBehaviour<GameVisuals>.Instance.gameObject.SetActive(visible);
        if ( SingletonBehaviour<GameViewRoot>.Instance != null )
        {
            Camera gameCam = SingletonBehaviour<GameViewRoot>.Instance.GetComponentInChildren<Camera>();
            if ( gameCam != null )
            {
                if ( visible )
                    gameCam.clearFlags = CameraClearFlags.Nothing;
                else
                    gameCam.clearFlags = CameraClearFlags.SolidColor;
            }
        }
    }

#endregion
}
