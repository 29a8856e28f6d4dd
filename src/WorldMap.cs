/*
 * Drives the world map scene: it builds or takes the islands, works out each island's state from
 * area progress, and places the camera and the player token. Awake makes islands if none were
 * assigned, then waits for scene dependencies. DependenciesAreReady sets island states, camera
 * bounds and focus, and opens the top bar. TopBarLoaded then records the view and plays any
 * pending unlock sequence. Progress events only set flags, and Update acts on them on a later
 * frame. _unlockSequencePlaying blocks interaction from Awake until the unlock sequence finishes
 * or turns out not to be needed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using static Match3.MapServerProgress;
using Match3;
using Opencoding.CommandHandlerSystem;

/// <summary>
/// Controls the world map scene.
/// Sets up the camera and puts the player and friends progress on the correct positions.
/// </summary>
[Dependency(typeof(SoundManager))]
[Dependency(typeof(AUDIO_WorldMap))]
[Dependency(typeof(GameTouchManager))]
[Dependency(typeof(TopBarWindow))]
public class WorldMap : SingletonBehaviour<WorldMap>
{
    [SerializeField]
    private List<Island> _islands;
    [SerializeField]
    private GameObject _playerMapTokenPrefab;
    [SerializeField]
    private BoxCollider _cameraBounds;
    [SerializeField]
    private GameObject _nguiObjectsPanel;
    [SerializeField]
    private GameObject _comingSoonSign;

    /// <summary>
    /// Set by login and friend-progress callbacks; Update keeps it set and retries each frame until
    /// friend progress is non-empty.
    /// </summary>
    private bool _shouldUpdateUserLevelProgress = false;
    private bool _shouldUpdateIslandStates = false;
    /// <summary>
    /// Starts true so CanBeInteractedWith is false until PlayUnlockSequence or
    /// UnlockSequenceComplete clears it.
    /// </summary>
    private bool _unlockSequencePlaying = true;
    private PlayerMapToken _playerMapToken;
    /// <summary>
    /// Set when an island is found to be newly available, and read by PlayUnlockSequence to decide
    /// whether to animate.
    /// </summary>
    private Island _justUnlockedIsland;
    /// <summary>
    /// Caches each island's position in the area order for Comparison; once cached, an island's
    /// index doesn't follow later changes to that order.
    /// </summary>
    private Dictionary<Island, int> _islandIndeces = new Dictionary<Island, int>();

    public bool CanBeInteractedWith
    {
        get { return !_unlockSequencePlaying; }
    }

    protected override void Awake()
    {
        base.Awake();

        // A scene without its designer's islands gets one per area of the area order, in a row.
        if (_islands.Count == 0)
        {
            Island previous = null;
            foreach (string area in MapProgressController.Instance.AreaOrderData.AreaNames)
            {
                // Each island is chained to the one before and spaced 3 units along x, so 4 areas
                // give x = 0, 3, 6 and 9.
                previous = Island.Create(transform, area, previous, new Vector3(3f * _islands.Count, 0f, 0f));
                _islands.Add(previous);
            }
            // The bounds span the whole row, so 4 islands give a 12 by 3 by 1 box.
            _cameraBounds.size = new Vector3(3f * _islands.Count, 3f, 1f);
        }

        _unlockSequencePlaying = true;

        // The map setup needs the sound, touch and top-bar singletons named in the Dependency
        // attributes, so it runs only once they are ready.
        SceneDependencies.Instance.WhenDependenciesReady(DependenciesAreReady);

        MapProgressController.Instance.OnNewCurrentLevel += UpdateIslandStateNextFrame;
		CommandHandlers.RegisterCommandHandlers(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        MapProgressController.Instance.OnNewCurrentLevel -= UpdateIslandStateNextFrame;
        CommandHandlers.UnregisterCommandHandlers(typeof(WorldMap));
    }

    /// <summary>
    /// Sums star counts over islands 0 to HighestUnlockedMapArea inclusive. With the highest area
    /// at 2, islands 0, 1 and 2 count, and the loop breaks at the fourth.
    /// </summary>
    private void MapUILoaded(MapUI mapUI)
    {
        mapUI.SetupForMetaMap();

        int totalStarTotal = 0;
        int starCurrent = 0;

        int mapArea = 0;

        foreach (Island island in _islands)
        {
            if (mapArea > FeatureUnlockManager.Instance.HighestUnlockedMapArea)
            {
                break;
            }

            mapArea++;

            string area = island.Area;

            int current;
            int total;

            MapProgressController.Instance.GetAreaStarData(area, out current, out total);

            starCurrent += current;
            totalStarTotal += total;
        }

        mapUI.SetMetaMapCurrentStarCount(starCurrent);
        mapUI.SetMetaMapMaxStarCount(totalStarTotal);
    }

    private void DependenciesAreReady()
    {
        // Select the sound preset for this state change.
        SoundManager.Instance.SwitchPreset(SoundManager.Presets.WORLDMAP);
        SoundManager.Instance.PlaySound(SoundManager.SoundType.WORLD_MAP_AMBIENCE);

        UpdateIslandStates();

        FriendStatusRefresh.AddFriendProgressUpdateListener(UpdateFriendsOnMap);
        FriendStatusRefresh.ShouldRefresh = true;

        // A default Bounds sits at the origin with zero size, so the origin is always inside the
        // camera area.
        Bounds newCameraBounds = new Bounds();

        newCameraBounds.Encapsulate(_cameraBounds.bounds);

        float topBarHeight = MapCamera.Instance._TopBarHeight;
        
        var extendedCenter = newCameraBounds.center;
        extendedCenter.y += topBarHeight/2;

        // This strip runs from the box's center up to topBarHeight above it, at full width. It
        // only grows the box when it is taller than the box's upper half.
        var extendedBounds = new Bounds(extendedCenter, new Vector3(newCameraBounds.size.x, topBarHeight));

        newCameraBounds.Encapsulate(extendedBounds);

        // add extra room on the top, since the top bar is sort of transparent

        for (int index = 0; index < _islands.Count; index++)
        {
            Island island = _islands[index];

            // Includes one island past the highest unlocked area, so the next locked island stays
            // in view. With the highest area at 1, islands 0, 1 and 2 are included.
            if (index > FeatureUnlockManager.Instance.HighestUnlockedMapArea + 1)
            {
                break;
            }

            newCameraBounds.Encapsulate(island.VisibleBounds);
        }

        Island focusedIsland = _islands.FirstOrDefault((island) => island.Area == MapProgressController.Instance.CurrentMapArea);

        if (focusedIsland == null)
        {
            string firstAreaName = MapProgressController.Instance.AreaOrderData.AreaNames[0];

            // If the current area has no island, focus falls back to the first area in the order.
            // First throws when no island matches it either.
            focusedIsland = _islands.First((island) => island.Area == firstAreaName);
        }

        MapCamera.Instance.SetCameraBoundaries( newCameraBounds );
        MapCamera.Instance.LookAtLargeObject( focusedIsland.VisibleBounds, instant: true );

        if (!TopBarWindow.Instance.IsOpen())
        {
            // Whether the window is newly opened or already open, TopBarLoaded runs, and the
            // unlock sequence waits on it.
            TopBarWindow.OpenUIWindow(WindowStackController.Instance.GameWindowStack, (a) => {}, (obj) => { TopBarLoaded(); }, () =>{});
        }
        else
        {
            TopBarLoaded();
        }

        TopBarWindow.Instance.UpdateBar();

        MapUIRoot.WaitForMapUI(MapUILoaded);

        LoginManager.Instance.OnLoginSuccess += OnLoginSuccess;
    }

    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            return;
        }

        if (!TopBarWindow.Instance.IsOpen())
        {
            return;
        }
    }

    private void TopBarLoaded()
    {
        TopBarWindow.Instance.Show();

        // Only landscape shows star totals in the top bar; other orientations get them through
        // MapUILoaded.
        if (DeviceManager.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
        {
            int starCurrent = 0;
            int totalStarCount = 0;

            foreach (Island island in _islands)
            {
                if (!island.gameObject.activeSelf)
                {
                    //we've reached the island that has not been unlocked
                    //don't include it in the total star count since its not activated yet.

                    continue;
                }

                string area = island.Area;

                int current;
                int total;

                MapProgressController.Instance.GetAreaStarData(area, out current, out total);

                starCurrent += current;
                totalStarCount += total;
            }

            TopBarWindow.Instance.SetState(TopBarWindow.TopBarState.META_MAP);
            TopBarWindow.Instance.SetMetaMapCurrentStarCount(starCurrent);
            TopBarWindow.Instance.SetMetaMapMaxStarCount(totalStarCount);
        }

        // The view time is recorded before the unlock sequence, which then runs from the top-bar
        // callback.
        MapViewed();

        PlayUnlockSequence();
    }

    private void SetupPlayerTokenOnIsland(Island island)
    {
        if (_playerMapToken == null)
        {
            _playerMapToken = SpawnPlayerToken(PlayerData.Instance.FacebookUserId);
            _playerMapToken.transform.name = "MainPlayerMapToken";
        }
        
        // Position 0 in the island's token cluster is used for the player.
        island.MapTokenCluster.AddPlayerTokenAtPosition(_playerMapToken, 0, true);
    }

    private void OnLoginSuccess()
    {
        UpdateFriendsProgressNextFrame();
        UpdatePlayerTokenPicture();
    }

    private void UpdatePlayerTokenPicture()
    {
        if (_playerMapToken != null)
        {
            _playerMapToken.FacebookID = PlayerData.Instance.FacebookUserId;
        }
    }
   
    void Update()
    {
        // Friends are regrouped only once progress has arrived; an empty list leaves the flag set
        // for the next frame.
        if (_shouldUpdateUserLevelProgress && MapProgressController.Instance.FriendsProgress.Count > 0)
        {
            _shouldUpdateUserLevelProgress = false;

            foreach(Island island in _islands)
            {
                // Get the friends progress that is contained within the island
                List<Progress> islandFriendsProgress = MapProgressController.Instance.FriendsProgress.Where(progress => 
                    MapProgressController.Instance.GetMapAreaForLevel(progress.Value) == island.Area).ToList();

                // Setup the island with its progress
                island.SetupFriends(islandFriendsProgress, _playerMapToken);
            }
        }

        if (_shouldUpdateIslandStates)
        {
            UpdateIslandStates();
            _shouldUpdateIslandStates = false;
        }
    }

    public PlayerMapToken SpawnPlayerToken(string facebookID = "")
    {
        GameObject go = GameObject.Instantiate(_playerMapTokenPrefab) as GameObject;

        PlayerMapToken token = go.GetComponent<PlayerMapToken>();

        token.transform.parent = transform;

        // An empty ID leaves whatever ID the prefab already has.
        if (facebookID != string.Empty)
        {
            token.FacebookID = facebookID;
        }

        return token;
    }

    /// <summary>
    /// Orders islands by their area's position in the area order, looking each index up once and
    /// then reusing the cache.
    /// </summary>
    private int Comparison(Island first, Island second)
    {
        int firstIndex = 0;
        int secondIndex = 0;

        if (_islandIndeces.ContainsKey(first))
        {
            firstIndex = _islandIndeces[first];
        }
        else
        {
            firstIndex = MapProgressController.Instance.AreaOrderData.AreaNames.IndexOf(first.Area);

            _islandIndeces[first] = firstIndex;
        }

        if (_islandIndeces.ContainsKey(second))
        {
            secondIndex = _islandIndeces[second];
        }
        else
        {
            secondIndex = MapProgressController.Instance.AreaOrderData.AreaNames.IndexOf(second.Area);

            _islandIndeces[second] = secondIndex;
        }

        return firstIndex.CompareTo(secondIndex);
    }

    private void UpdateFriendsProgressNextFrame()
    {
        _shouldUpdateUserLevelProgress = true;
    }

    public void UpdateIslandStateNextFrame()
    {
        _shouldUpdateIslandStates = true;
    }

    /// <summary>
    /// Walks islands in order. Those past HighestUnlockedMapArea are deactivated. The rest are
    /// marked completed, newly available, seen or unavailable. The player token ends on the last
    /// island reached through a run of completed islands.
    /// </summary>
    private void UpdateIslandStates()
    {
        Island lastReachedIsland = null;

        for (int islandIndex = 0; islandIndex < _islands.Count; islandIndex++)
        {
            Island island = _islands[islandIndex];

            if (islandIndex > FeatureUnlockManager.Instance.HighestUnlockedMapArea)
            {
                // Remaining islands in the array are locked
                island.Deactivate();

                continue;
            }

            island.Activate();

            // The coming-soon sign goes on the highest unlocked island, if that island defines a
            // spot for it.
            if (islandIndex == FeatureUnlockManager.Instance.HighestUnlockedMapArea)
            {
                if (island.ComingSoonSignPosition.HasValue)
                {
                    _comingSoonSign.transform.position = island.ComingSoonSignPosition.Value;
                }
            }

            if (MapProgressController.Instance.AreaIsCompleted(island.Area))
            {
                // A completed island only moves the token forward if it directly follows the last
                // reached island, so a gap in completion stops the run.
                if (lastReachedIsland == null || island.PreviousIsland == lastReachedIsland)
                {
                    lastReachedIsland = island;
                }

                island.SetState(Island.State.Completed);
            }
            else if (MapProgressController.Instance.AreaIsCompleted(island.PreviousIsland.Area))
            {
                if (MapProgressController.Instance.IslandToUnlock == island.Area)
                {
                    // For an island still to be unlocked, the token stays on the previous island
                    // so the unlock sequence can take it over.
                    lastReachedIsland = island.PreviousIsland;

                    island.SetState(Island.State.AvailableUnseen);

                    _justUnlockedIsland = island;
                }
                else
                {
                    island.SetState(Island.State.AvailableSeen);

                    lastReachedIsland = island;
                }
            }
            else
            {
                // Remaining islands in the array are locked
                island.SetState(Island.State.Unavailable);
            }
        }

        // The token is placed once, after the whole walk, on whichever island was reached last.
        SetupPlayerTokenOnIsland(lastReachedIsland);
    }

    /// <summary>
    /// Applies the same state rules as UpdateIslandStates to one island, but doesn't move the
    /// player token or the coming-soon sign.
    /// </summary>
    public void RefreshIslandState(Island island)
    {
        for (int i = 0; i < _islands.Count; i++)
        {
            if (_islands[i] == island && i > FeatureUnlockManager.Instance.HighestUnlockedMapArea)
            {
                island.Deactivate();
                return;
            }
        }

        island.Activate();


        if (MapProgressController.Instance.AreaIsCompleted(island.Area))
        {
            island.SetState(Island.State.Completed);
        }
        else if (MapProgressController.Instance.AreaIsCompleted(island.PreviousIsland.Area))
        {
            if (MapProgressController.Instance.IslandToUnlock == island.Area)
            {
                island.SetState(Island.State.AvailableUnseen);

                _justUnlockedIsland = island;
            }
            else
            {
                island.SetState(Island.State.AvailableSeen);
            }
        }
        else
        {
            // Remaining islands in the array are locked
            island.SetState(Island.State.Unavailable);
        }
    }

    private void MapViewed()
    {
        // Set the gameController to indicate the map has been viewed. Saving occurs in gamecontroller.
        MapProgressController.Instance.LastTimeMapViewed = TimeManager.Now;
    }

    private void UpdateFriendsOnMap(List<Progress> friendsProgress)
    {
        UpdateFriendsProgressNextFrame();
    }

    private void PlayUnlockSequence()
    {
        // The game-complete check runs before the early return, so it happens whether or not an
        // island was just unlocked.
        TryToShowGameComplete();

        if (_justUnlockedIsland == null)
        {
            _unlockSequencePlaying = false;

            return;
        }

        _unlockSequencePlaying = true;

        // The achievement index is that of the area just completed, the one before the unlocked
        // island; an unlocked island at position 2 gives index 1.
        int index = _islands.IndexOf(_justUnlockedIsland) - 1;

        GooglePlayHelper.Instance.ShowAreaAchievement(index);

        // The camera jumps to the new island, the previous island plays its completion, and the
        // player token is handed to the unlock animation.
        MapCamera.Instance.LookAtLargeObject(_justUnlockedIsland.VisibleBounds, instant: true);

        _justUnlockedIsland.PreviousIsland.PlayCompletedAnimation();

        _justUnlockedIsland.PlayUnlockSequence(_playerMapToken);

        // Reports the unlock as played to MapProgressController; UnlockSequenceComplete clears the
        // local state afterwards.
        MapProgressController.Instance.IslandUnlockPlayed();
    }

    public void UnlockSequenceComplete()
    {
        _unlockSequencePlaying = false;
        _justUnlockedIsland = null;
        _unlockSequencePlaying = false;
    }

    private void TryToShowGameComplete()
    {
        // Continues only when every active island's area is completed.
        if (_islands.Any((island) => island.gameObject.activeSelf && !MapProgressController.Instance.AreaIsCompleted(island.Area)))
        {
            //There exists at least one uncompleted island, don't show game complete screen.

            return;
        }

        string area = _islands[FeatureUnlockManager.Instance.HighestUnlockedMapArea].Area;

        // Recording the highest unlocked area means the screen and achievement show once per area,
        // and Commit saves that right away.
        if (!MapProgressController.Instance.SeenGameCompleteIslands.Contains(area))
        {
            GooglePlayHelper.Instance.ShowAreaAchievement(FeatureUnlockManager.Instance.HighestUnlockedMapArea);

            MapProgressController.Instance.SeenGameCompleteIslands.Add(area);

            GameCompleted.Show();

            SaveManager.Instance.Commit();
        }
    }

    public GameObject GetIslandGO(int islandId)
    {
        // islandId counts from 1, so islandId 1 returns the first island.
        return _islands[islandId-1].gameObject;
    }

    public IList<Island> Islands
    {
        get { return _islands.AsReadOnly(); }
    }

    public void ClearPlayerMapTokens()
    {
        if (_playerMapToken != null)
        {
            _playerMapToken.ClearFacebookPhoto();
        }

        foreach (Island island in _islands)
        {
            // Friend tokens are removed from every island, and the player's own token stays in
            // place.
            island.MapTokenCluster.ClearExceptPlayer(_playerMapToken);
        }
    }

    [CommandHandler(Name = "ForceUnlockAnimation")]
	void ForceUnlockAnimation(string areaName)
	{
        // Area names match without regard to case. An unknown name does nothing, and island states
        // are left as they are.
        Island island = _islands.FirstOrDefault((i) => i.Area.ToLower() == areaName.ToLower());

        if (island == null)
        {
            return;
        }

        island.PlayUnlockSequence(_playerMapToken);
	}
}
