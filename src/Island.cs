/*
 * An island on the world map: it is built in code by Create or set up in a scene, and Activate
 * hooks up NGUI press and drag listeners and refreshes the star and moshling counts once scene
 * dependencies are ready. SetState decides which children show (chain, stats, download button,
 * glow) from the island's State and from whether its area scene is present locally. A release that
 * was not a drag either starts a bundle download, loads the area scene or plays the locked
 * animation. The unlock sequence runs as a chain of completion callbacks that ends in
 * UnlockCompleted, and Update polls download progress while a bundle reference is held.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using static Match3.MapServerProgress;
using QAAutomation.Helpers.FakeInput;

/// <summary>
/// Represents an Island on the World Map which can be opened to reveal a playable area
/// </summary>
public class Island : MonoBehaviour
{
    /// <summary>
    /// Progress states, applied from outside through SetState. Unavailable and AvailableUnseen keep
    /// the chain visible, while only AvailableSeen and Completed let a click load the area.
    /// </summary>
    public enum State
    {
        Unavailable,
      	AvailableUnseen,
        AvailableSeen,
        Completed
    }
    
    /// <summary>
    /// Screen distance in pixels from the press point beyond which a press counts as a drag. Moving
    /// 40 px makes it a drag, and moving 20 px still ends as a click.
    /// </summary>
    private const float DRAG_THRESHOLD_DISTANCE = 30f;
    /// <summary>
    /// Only the island whose Area equals this scene name can open the island-reached tutorial in
    /// UnlockCompleted.
    /// </summary>
    private const string AREA_UNLOCK_TO_SHOW_TUTORIAL = "Area2";

    public string Area
    {
        get { return _areaScene; }
    }

    public Island PreviousIsland
    {
        get { return _previousIsland; }
    }
    
    public Bounds VisibleBounds
    {
        // World-space bounds of the BoxCollider. For an island from Create this is the 2x2x1 box
        // scaled by the transform.
        get { return GetComponent<BoxCollider>().bounds ; }
    }
    
    public MapTokenCluster MapTokenCluster
    {
        get { return _mapTokenCluster; }
    }

    public Vector3? ComingSoonSignPosition
    {
        // Null when no sign transform is assigned. The cast gives both branches of the conditional
        // the same nullable type.
        get { return _comingSoonSignPosition != null ? (Vector3?)_comingSoonSignPosition.position : null; }
    }

    [SerializeField] GameObject _chainParent;
    [SerializeField] Island _previousIsland;
    
    /*
     * Region stats
     */
    [SerializeField] UILabel _starsLabel;
    [SerializeField] UILabel _moshlingsLabel;
    [SerializeField] GameObject _areaDataParent;
    
    /*
     * Region unlock
     */ 
    [SerializeField] RageSpline _unlockBoatSpline;
    [SerializeField] GameObject _unlockBoatPrefab;
    [SerializeField] GameObject _unlockParticlesPrefab;
    
    /*
     * Region state 
     */
    // Looping particles for when an area is open but not seen
    [SerializeField] GameObject _glowPrefab;
    [SerializeField] Transform _glowPosition;

    [SerializeField] MapTokenCluster _mapTokenCluster;
    
    // Completed animation
    [SerializeField] GameObject _completedParticlesPrefab;
    
    /*
     * Download button
     */
    [SerializeField] GameObject _downloadAreaButton;
    [SerializeField] LoadingBar _loadingBar;
    [SerializeField] GameObject _cancelButton;
    
    [SerializeField] Transform _comingSoonSignPosition;

    /// <summary>
    /// One name serves as the GameObject name in Create, the asset bundle name, the map area key
    /// and the scene to load.
    /// </summary>
    [SerializeField] private string _areaScene = "Area1";
    /// <summary>
    /// SetupFriends shows at most this many friend tokens. Create passes this value plus one to
    /// MapTokenCluster.Create.
    /// </summary>
    [SerializeField] private int _maxTokensToShow = 4;
    public GameObject _PathSegment;

    private State _state = State.Unavailable;
    private WorldMapBoat _worldMapBoat;
    private ParticleSystem _glowParticles;
    /// <summary>
    /// Set once a press has moved past DRAG_THRESHOLD_DISTANCE, and reset on release.
    /// </summary>
    private bool hasBeenDragged = false;
    /// <summary>
    /// Screen position of the last press down. Dragged ignores movement until a press has set it.
    /// </summary>
    private Vector2? _initialScreenTouchPosition = null;
    /// <summary>
    /// Non-null only while a bundle download is under way. Update, CancelDownload and
    /// OnAssetBundleDownloadComplete all key off it.
    /// </summary>
    private AssetBundleReference _areaBundle;
    /// <summary>
    /// Recomputed by SetState from scene availability, and cleared when the bundle finishes
    /// downloading.
    /// </summary>
    private bool _areaNeedsDownloading;

    /// <summary>
    /// An island for a world map built from the area order: its area, the island before it, a
    /// collider, labels, chain, download button, glow and a token cluster, left inactive until
    /// Activate.
    /// </summary>
    public static Island Create(Transform parent, string areaScene, Island previousIsland, Vector3 localPosition)
    {
        GameObject go = new GameObject(areaScene);
        // The object is made inactive before AddComponent<Island>, so OnEnable does not run until
        // Activate. By then the label fields it touches are assigned; otherwise OnEnable would hit
        // null labels.
        go.SetActive(false);
        go.transform.parent = parent;
        go.transform.localPosition = localPosition;
        go.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 1f);
        go.AddComponent<Animation>();
        Island island = go.AddComponent<Island>();
        island._areaScene = areaScene;
        island._previousIsland = previousIsland;
        island._chainParent = Child(go, "_chainParent");
        island._areaDataParent = Child(go, "_areaDataParent");
        island._downloadAreaButton = Child(go, "_downloadAreaButton");
        island._cancelButton = Child(go, "_cancelButton");
        island._glowPrefab = Child(go, "_glowPrefab");
        // The glow template gets a ParticleSystem so that SetState's GetComponent finds one on
        // each copy. The template itself is kept inactive.
        island._glowPrefab.AddComponent<ParticleSystem>();
        island._glowPrefab.SetActive(false);
        island._glowPosition = go.transform;
        island._starsLabel = Child(island._areaDataParent, "_starsLabel").AddComponent<UILabel>();
        island._moshlingsLabel = Child(island._areaDataParent, "_moshlingsLabel").AddComponent<UILabel>();
        island._mapTokenCluster = MapTokenCluster.Create(go.transform, island._maxTokensToShow + 1);
        // The unlock boat sails a straight course on the water below, from the island before to
        // this one.
        island._unlockBoatPrefab = (GameObject)Resources.Load("WorldMapBoat", typeof(GameObject));
        island._unlockBoatSpline = Child(go, "_unlockBoatSpline").AddComponent<RageSpline>();
        // The start point is the previous island's offset in this island's local space. With the
        // previous island at (-4,0,0) and this one at (0,0,0), the boat runs from (-3.5,-1,0) to
        // (-0.5,-1,0). The first island, having no predecessor, starts at (0.5,-1,0).
        Vector3 from = previousIsland != null ? previousIsland.transform.localPosition - localPosition : Vector3.zero;
        island._unlockBoatSpline.spline.points.Add(new RageSplinePoint { point = from + new Vector3(0.5f, -1f, 0f) });
        island._unlockBoatSpline.spline.points.Add(new RageSplinePoint { point = new Vector3(-0.5f, -1f, 0f) });
        return island;
    }

    /// <summary>
    /// Creates an empty child at the parent's origin. Create uses it for each named part.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.localPosition = Vector3.zero;
        return child;
    }

    public void Activate()
    {
        gameObject.SetActive(true);
        if (_PathSegment != null)
            _PathSegment.SetActive(true);

        // Assigning to onPress replaces any earlier handler, so calling Activate again does not
        // stack listeners. PlayUnlockSequence clears this same handler later.
        UIEventListener.Get(gameObject).onPress = (GameObject go, bool state) => Pressed(state);
        UIEventListener.Get(gameObject).onDrag = (GameObject go, Vector2 delta) => Dragged();
        UIEventListener.Get(_cancelButton).onPress = (GameObject go, bool state) => CancelDownload();

        // The stats refresh waits for scene dependencies, because it reads MapProgressController
        // and PlayerData.
        SingletonBehaviour<SceneDependencies>.Instance.WhenDependenciesReady(WhenDependenciesAreReady);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
        if (_PathSegment != null)
            _PathSegment.SetActive(false);
    }

    private void WhenDependenciesAreReady()
    {
        UpdateStatsLabels();
    }

    #region Unity_Callbacks

    void OnEnable()
    {
        // The labels are shown whenever the island is enabled. A later SetState call hides them
        // again if the area is locked or needs downloading.
        _moshlingsLabel.gameObject.SetActive(true);
        _starsLabel.gameObject.SetActive(true);
    }
    
    void OnDisable()
    {
        _moshlingsLabel.gameObject.SetActive(false);
        _starsLabel.gameObject.SetActive(false);
    }
    
    void OnDestroy()
    {
        // Disposes any bundle download still running when the island is destroyed.
        CancelDownload();
    }

    #endregion

    #region Pointer_Input

    /// <summary>
    /// On press down it records the start point. On release it either passes the touch through to
    /// the map when the press turned into a drag, or treats the press as a click.
    /// </summary>
    void Pressed(bool down)
    {
        Vector2 touchPosition = FakeInput.mousePosition;
        if (down)
        {
            _initialScreenTouchPosition = touchPosition;
        }

        if (!down)
        {
            if (hasBeenDragged)
            {
                NGUITouchFallThrough.Instance.AddTouchToFallthrough(false);
            }
            else
            {
                Clicked();
            }
            hasBeenDragged = false;
        }
    }

    /// <summary>
    /// This acts at most once per press, because it returns once hasBeenDragged is set, and it
    /// needs a recorded press position.
    /// </summary>
    void Dragged()
    {
        if (_initialScreenTouchPosition == null || hasBeenDragged)
        {
            return;
        }
        Vector2 touchPosition = FakeInput.mousePosition;

        // Pressing at (100,100) and moving to (120,125) gives a distance of about 32, which is
        // over 30, so the touch is handed to the fall-through as a drag.
        if ((touchPosition - _initialScreenTouchPosition.Value).magnitude > DRAG_THRESHOLD_DISTANCE)
        {
            hasBeenDragged = true;
            NGUITouchFallThrough.Instance.AddTouchToFallthrough(true);
        }
    }

    void Clicked()
    {
        if (!SingletonBehaviour<WorldMap>.Instance.CanBeInteractedWith)
        {
            return;
        }
        
        // The download check comes first. A seen or completed island whose scene is missing
        // therefore downloads instead of loading. AvailableUnseen islands with the scene present
        // fall through to the locked branch.
        if (_areaNeedsDownloading && _state != State.Unavailable)
        {
            DownloadAssetBundledScene();
        }
        else if (_state == State.AvailableSeen || _state == State.Completed)
        {
            SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_SELECT);
            LoadIslandArea();
        }
        else
        {
            // Locked
            SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.ISLAND_LOCKED);
            animation.Play("IslandClick");
        }
    }
    #endregion

    public void SetState(State state)
    {
        _state = state;
        // Availability is checked on each call, so a scene that arrived since the last call is
        // picked up here.
        _areaNeedsDownloading = !SceneLoader.IsSceneAvailable(_areaScene);
        
        _chainParent.SetActive(state == State.Unavailable || state == State.AvailableUnseen);
        
        // For example, AvailableSeen with the scene missing hides the chain and stats and shows
        // the download button. AvailableSeen with the scene present shows the stats instead.
        _areaDataParent.SetActive(!_areaNeedsDownloading && (state == State.AvailableSeen || state == State.Completed));
        _moshlingsLabel.gameObject.SetActive(!_areaNeedsDownloading && (state == State.AvailableSeen || state == State.Completed));
        _starsLabel.gameObject.SetActive(!_areaNeedsDownloading && (state == State.AvailableSeen || state == State.Completed));
        
        _downloadAreaButton.SetActive(_areaNeedsDownloading && (state == State.AvailableSeen || state == State.Completed));


        // The glow is instantiated once and reused on later AvailableSeen calls. Any other state
        // destroys what _glowParticles references.
        if (state == State.AvailableSeen)
        {
            // Spawn Glow
            if (_glowParticles == null)
            {
                GameObject glow = (GameObject)GameObject.Instantiate(_glowPrefab);
                _glowParticles = glow.GetComponent<ParticleSystem>();
                _glowParticles.transform.parent = transform;
                _glowParticles.transform.position = _glowPosition.position;
            }
            
            _glowParticles.Play(true);
            
            animation.Play("IslandWobble");
        }
        else if (_glowParticles != null)
        {
            Destroy(_glowParticles);
        }
    }

    private void UpdateStatsLabels()
    {
        var levelIDs = SingletonBehaviour<MapProgressController>.Instance.GetMapAreaData(_areaScene).LevelIDs;
        int totalLevels = levelIDs.Count;
        // Every level ID counts toward the maximum, gates included. Ten IDs give 30 possible
        // stars.
        int maxPossibleStars = totalLevels * 3;

        int starsCollected = 0;
        int moshlingsOnThisIsland = 0;
        int collectedMoshlingsCount = 0;
        // Stars are summed before the gate check, so a gate with a stars entry still adds to the
        // total. Moshlings are counted only for LEVEL nodes that name a moshling reward.
        foreach (var levelID in levelIDs)
        {
            if (SingletonBehaviour<PlayerData>.Instance.LevelStars.ContainsKey(levelID))
            {
                starsCollected += SingletonBehaviour<PlayerData>.Instance.LevelStars[levelID];
            }

            LevelNode level = LevelDescriptionUtils.ConstructCorrectLevelDescription(levelID);
            if (level.NodeType == LevelNode.LevelNodeType.GATE)
            {
                continue;
            }
            
            LevelDescription realLvlDesc = (LevelDescription) level;
            
            if (realLvlDesc.NodeType == LevelDescription.LevelNodeType.LEVEL)
            {
                string moshlingIDrewarded = realLvlDesc.MoshlingReward;
                if (moshlingIDrewarded != string.Empty)
                {
                    moshlingsOnThisIsland += 1;
                    if (SingletonBehaviour<MapProgressController>.Instance.HasCompletedLevelContainingMoshling(moshlingIDrewarded))
                    {
                        collectedMoshlingsCount += 1;
                    }
                }
            }
        }

        if (_starsLabel != null)
        {
            _starsLabel.FormatFromLocaKey(starsCollected, maxPossibleStars);
        }

        if (_moshlingsLabel != null)
        {
            _moshlingsLabel.FormatFromLocaKey(collectedMoshlingsCount, moshlingsOnThisIsland);
        }
    }
    
    public void SetupFriends(List<Match3.MapServerProgress.Progress> friends, PlayerMapToken mainPlayerToken)
    {
        MapTokenCluster.ClearExceptPlayer(mainPlayerToken);
        // Takes friends in list order and stops at _maxTokensToShow. With 6 friends and a limit of
        // 4, only the first 4 get tokens.
        for (var i = 0; i < _maxTokensToShow && i < friends.Count; i++)
        {
            var token = SingletonBehaviour<WorldMap>.Instance.SpawnPlayerToken(friends[i].FacebookID);
            MapTokenCluster.AddPlayerTokenAtNextPosition(token);
        }
    }
    
    #region Unlock Animation

    /// <summary>
    /// When a new Island is unlocked the animations begin to open the Island and show it.
    /// </summary>
    /// <param name="playerMapToken">The PlayerMapToken to show traveling to the island.</param>
    public void PlayUnlockSequence(PlayerMapToken playerMapToken)
    {
        // Taps are ignored for the whole sequence. UnlockCompleted restores the press handler on
        // the paths that return control to the player.
        UIEventListener.Get(gameObject).onPress = null;
        
		var boatPrefab = (GameObject)GameObject.Instantiate(_unlockBoatPrefab);
    
        _worldMapBoat = boatPrefab.GetComponent<WorldMapBoat>();
		_unlockBoatSpline.spline.PrecalcPositions(10, false);

        // Two points very close to the spline start give the initial heading. If the start lies to
        // the right of the next point, the boat is travelling left.
        var spawnPoint = _unlockBoatSpline.spline.GetPointFastInterpolated(0);
		var p2 = _unlockBoatSpline.spline.GetPointFastInterpolated(.01f);
		spawnPoint *= _unlockBoatSpline.transform.lossyScale.x;
		p2 *= _unlockBoatSpline.transform.lossyScale.x;

		// flip the boat based on direction
		var directionVector = spawnPoint - p2;
		if (directionVector.x > 0)
		    _worldMapBoat.TurnLeft();
		else
		    _worldMapBoat.TurnRight();
       
        _worldMapBoat.transform.parent = transform;
        
	    // The spline point is scaled by the x scale only, then offset by the spline's position.
	    // Its z is replaced so that the boat sits at the spline's depth.
	    var position = _unlockBoatSpline.spline.GetPoint(0, true) * _unlockBoatSpline.transform.lossyScale.x;
	    position += _unlockBoatSpline.transform.position;
	    position.z = _unlockBoatSpline.transform.position.z;
    
	    _worldMapBoat.transform.position = position;

	    SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.BOAT);
	    // The sequence continues by callbacks. The token moves to the boat in 1 s,
	    // TokenEmbarkedBoat then runs the boat along the curve in 3 s, and BoatReachedIsland
	    // follows.
	    playerMapToken.MoveToPosition(_worldMapBoat.transform.position, 1f, () => TokenEmbarkedBoat(playerMapToken));
	    playerMapToken.TweenToScale(new Vector3(0.1f, 0.1f, 0.1f), 1f);
	}
	
	public void PlayCompletedAnimation()
	{
	    if (_completedParticlesPrefab != null)
	    {
            GameObject gObj = (GameObject)GameObject.Instantiate(_completedParticlesPrefab);
            gObj.transform.parent = transform;
            gObj.transform.localPosition = new Vector3(0, 0, -1);

            var ps = gObj.GetComponent<ParticleSystem>();
            // The particles start after a 0.1 s delay, run by a coroutine on this island.
            StartCoroutine(WaitAndPlayParticles(ps, 0.1f));
        }
    }
    
    private IEnumerator WaitAndPlayParticles(ParticleSystem particleSystem, float delay)
    {
        yield return new WaitForSeconds(delay);
        particleSystem.Play(true);
    }

	void TokenEmbarkedBoat(PlayerMapToken playerMapToken)
	{
	    // The token is hidden while the boat carries it, and BoatReachedIsland shows it again.
	    playerMapToken.gameObject.SetActive(false);
	    
        _worldMapBoat.FollowCurve(_unlockBoatSpline, 3f, () => BoatReachedIsland(playerMapToken));
    }
    
    void BoatReachedIsland(PlayerMapToken playerMapToken)
    {
        MapTokenCluster.AddPlayerTokenAtPosition(playerMapToken, 0, false);

        // The token reappears at the boat's x and y but at the cluster's depth. It then moves to
        // slot 0 over 1 s, and UnlockCompleted runs when it arrives.
        Vector3 pos = _worldMapBoat.transform.position;
        pos.z = MapTokenCluster.GetPlayerTokenPosition().z;

        playerMapToken.transform.position = pos;
		playerMapToken.gameObject.SetActive(true);
		playerMapToken.MoveToPosition(MapTokenCluster.GetPlayerTokenPosition(), 1f, UnlockCompleted);
		playerMapToken.TweenToOriginalScale(1f);
        
        animation.Play("IslandExplodeChain");
        // The wobble is queued, so it starts only after the chain explosion clip ends.
        animation.PlayQueued("IslandWobble");
    }

    void Animation__PlayUnlockParticles()
    {
        // Switching to AvailableSeen hides the chain and starts the glow before the unlock
        // particles play.
        SetState(State.AvailableSeen);
        
        SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.ISLAND_UNLOCK);
        if (_unlockParticlesPrefab != null)
        {
            GameObject gObj = (GameObject)GameObject.Instantiate(_unlockParticlesPrefab);
            gObj.transform.parent = transform;
            gObj.transform.localPosition = new Vector3(0, 0, -1);
            gObj.GetComponent<ParticleSystem>().Play(true);
        }
    }

    void UnlockCompleted()
    {
        SingletonBehaviour<WorldMap>.Instance.UnlockSequenceComplete();
        
        // There are three outcomes: start the download, open the tutorial, or just restore the
        // press handler. In the tutorial branch the handler is not restored here, and the tutorial
        // is given LoadIslandArea to call.
        if (_areaNeedsDownloading)
        {
            DownloadAssetBundledScene();
            
            UIEventListener.Get(gameObject).onPress = (GameObject go, bool state) => Pressed(state);
        }
        else
        {
            TutorialData availableTutorial = SingletonBehaviour<TutorialManager>.Instance.GetUnseenTutorial("WORLD_MAP", TutorialData.TutorialDataTrigger.WORLD_MAP_ISLAND_REACHED);
            if (availableTutorial != null && Area == AREA_UNLOCK_TO_SHOW_TUTORIAL)
            {
                TutorialView.SetupFromWorldMap(availableTutorial, LoadIslandArea);
            }
            else
            {
                UIEventListener.Get(gameObject).onPress = (GameObject go, bool state) => Pressed(state);
            }
        }
    }
    
    #endregion

    void LoadIslandArea()
    {
        // Downloads on every island are cancelled before the scene load starts.
        SingletonBehaviour<WorldMap>.Instance.Islands.ForEach(island => island.CancelDownload());
        
        // Disabling the collider so we can't double click on a island while it's loading.
        collider.enabled = false;
	    
        // The moshling bundles for this area are requested in the callback, which runs after the
        // scene download and load.
        SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.DownloadAndLoadScene(_areaScene, true, () => {
                                                  SingletonBehaviour<MapProgressController>.Instance.LoadAreaMoshlingBundles(_areaScene);
                                              });
    }

    void DownloadAssetBundledScene()
    {
        // When offline, a dialog is shown and OnBundleDownloadError puts the download button back
        // without creating a bundle reference.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            NetworkErrorDialog.ShowWithMessageKey("INBOX_OFFLINE_MESSAGE", "OK", null);
            OnBundleDownloadError();
            return;
        }
        
        _downloadAreaButton.SetActive(false);
        _loadingBar.gameObject.SetActive(true);
        _cancelButton.SetActive(true);
        _areaBundle = new AssetBundleReference(_areaScene);
        // OnAssetBundleDownloadComplete runs when the bundle is ready. Until then Update drives
        // the loading bar.
        _areaBundle.WhenReady(OnAssetBundleDownloadComplete);
    }
    
    private void OnAssetBundleDownloadComplete()
    {
        _loadingBar.gameObject.SetActive(false);
        _areaNeedsDownloading = false;
        _areaBundle = null;
        // Control goes back to WorldMap to refresh this island now that the bundle has arrived.
        SingletonBehaviour<WorldMap>.Instance.RefreshIslandState(this);
    }

    void Update()
    {
        // Polls only while a bundle is held and the bar is visible. A failed download goes through
        // CancelDownload, which restores the download button.
        if(_areaBundle != null && _loadingBar.gameObject.activeSelf)
        {
            if (_areaBundle.AssetBundleInfo.FailedToDownload)
            {
                CancelDownload();
            }
            else 
            {
                _loadingBar.FillPercent = _areaBundle.DownloadProgress;
            }
        }
    }

    /// <summary>
    /// Returns at once when no bundle is held, for example after completion or an earlier cancel.
    /// This makes the repeated calls from OnDestroy and LoadIslandArea harmless.
    /// </summary>
    void CancelDownload()
    {
        if (_areaBundle == null)
        {
            return;
        }
        
        _cancelButton.SetActive(false);
        bool downloadWasInProgress = _areaBundle != null && _areaBundle.AssetBundleInfo.CancelDownload();
        _areaBundle.Dispose();
        _areaBundle = null;
        
        // The download button is restored only when the bundle reported a download still in
        // progress.
        if (downloadWasInProgress)
        {
            OnBundleDownloadError();
        }
    }
    
    private void OnBundleDownloadError()
    {
        _loadingBar.gameObject.SetActive(false);
        _downloadAreaButton.SetActive(true);
    }

    /// <summary>
    /// Draws a red line in the editor from this island to its previous island. It draws nothing for
    /// an island without one.
    /// </summary>
    void OnDrawGizmos()
    {
            if (_previousIsland == null)
            {
                return;
            }
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, _previousIsland.transform.position);
    }
}
