/*
 * Runs the node at the end of a map area, which either opens a gate screen or leads back to the
 * world map once it is unlocked. SetState stores the node's state, turns the click collider on or
 * off and refreshes which sprites show. Clicked then acts on that state. PlayUnlockSequence plays
 * an unlock animation whose animation events start particles and call the caller's callback.
 * SetupFriends places friend tokens into the node's token cluster and keeps them in a list so
 * RemoveFriends can destroy them later.
 */
using static Match3.MapServerProgress;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EndOfAreaNode : MonoBehaviour
{
    /// <summary>
    /// Taken from the object's Animation component in Awake. It plays the unlock and idle clips.
    /// </summary>
    private Animation _unlockAnimation;

    [SerializeField]
    private MapTokenCluster _mapTokenCluster;
    [SerializeField]
    private MapLevelNode _previousNode;

    [SerializeField]
    private GameObject _unlockParticlesPrefab;
    [SerializeField]
    private tk2dSprite _darkGlobe;
    [SerializeField]
    private tk2dSprite _clearGlobe;
    [SerializeField]
    private tk2dSprite _base;

    [SerializeField]
    private tk2dSprite _boat;
    [SerializeField]
    private tk2dSprite _lockedSprite;
    [SerializeField]
    private tk2dSprite _starKeySprite;
    [SerializeField]
    private string _gateDescriptionID;

    [SerializeField]
    private BoxCollider _visibleBounds;

    /// <summary>
    /// Create sets this to 4.
    /// </summary>
    [SerializeField]
    int _maxPlayerTokensToShow;
    /// <summary>
    /// Only tokens that the cluster accepted are kept here, so RemoveFriends destroys exactly
    /// those.
    /// </summary>
    private List<PlayerMapToken> _playerMapTokens = new List<PlayerMapToken>();

    [SerializeField]
    GameObject _path;
    [SerializeField]
    GameObject _ripples;
    private System.Action _animationCompleteAction;
    /// <summary>
    /// Set by PlayUnlockSequence. While it is true, SetState returns before changing anything, so
    /// the animation is not interrupted.
    /// </summary>
    private bool _playingUnlockSequence;

    private ParticleSystem _unlockParticles;

    /// <summary>
    /// Found with GetComponent in Awake. On a node built by Create this is the same collider as
    /// _visibleBounds.
    /// </summary>
    private BoxCollider _clickCollider;

    /// <summary>
    /// Built on first use by GateDescription and reused after that.
    /// </summary>
    GateDescriptionNode _cachedGateDescription;

    public enum CompletionType
    {
        Automatic,
        Gate
    }

    public enum State
    {
        Locked,
        InProgressUnseen,
        InProgressSeen,
        UnlockedUnseen,
        UnlockedSeen
    }

    public CompletionType Type
    {
        // The node counts as a gate only when it has a gate description ID and the map progress
        // reports a next area. If either is empty, it completes automatically.
        get
        {
            if (GateDescription == null)
            {
                return CompletionType.Automatic;
            }

            string nextAreaName = SingletonBehaviour<MapProgressController>.Instance.GetNextArea(SingletonBehaviour<MapArea>.Instance.AreaName);
            if(nextAreaName == string.Empty)
            {
                return CompletionType.Automatic;
            }

            return CompletionType.Gate;
        }
    }

    public Bounds VisibleBounds
    {
        get { return _visibleBounds.bounds; }
    }

    private GateDescriptionNode GateDescription
    {
        // Returns null when no gate description ID is set. Otherwise it builds the node once as a
        // Core-category description and caches it.
        get
        {
            if(_gateDescriptionID == string.Empty)
            {
                return null;
            }
            if(_cachedGateDescription == null)
            {
                _cachedGateDescription = new GateDescriptionNode(_gateDescriptionID, LevelNode.LevelCategory.Core);
            }
            return _cachedGateDescription;
        }
    }

    public string GateDescriptionID
    {
        // With no stored ID, the ID is made from the area name. For example, area "Forest" gives
        // "EndForest". In play mode the MapArea singleton must exist or this throws. In the editor
        // it falls back to searching the scene for a MapArea.
        get
        {
            if (_gateDescriptionID == string.Empty)
            {
                MapArea area;
                if(SingletonBehaviour<MapArea>.Instance == null)
                {
                    if(Application.isPlaying)
                    {
                        throw new System.InvalidOperationException("Accessing and EndOfAreaNode when not in a Map Area Scene");
                    }
                    area = FindObjectOfType<MapArea>();
                }
                else
                {
                    area = SingletonBehaviour<MapArea>.Instance;
                }
                return "End" + area.AreaName;
            }
            return _gateDescriptionID;
        }
    }

    public MapTokenCluster MapTokenCluster
    {
        get { return _mapTokenCluster; }
    }
    public MapLevelNode PreviousNode
    {
        get { return _previousNode; }
    }

    public State CurrentState
    {
        get;
        private set;
    }

    /// <summary>
    /// An end node for a map built from the area data: its gate, the node before it, its sprites,
    /// click and visible bounds and a token cluster.
    /// </summary>
    public static EndOfAreaNode Create(Transform parent, string gateDescriptionID, MapLevelNode previousNode, Vector3 localPosition)
    {
        GameObject go = new GameObject(gateDescriptionID);
        go.SetActive(false);
        go.transform.parent = parent;
        go.transform.localPosition = localPosition;
        go.AddComponent<Animation>();
        EndOfAreaNode node = go.AddComponent<EndOfAreaNode>();
        node._visibleBounds = go.AddComponent<BoxCollider>();
        node._gateDescriptionID = gateDescriptionID;
        node._previousNode = previousNode;
        node._maxPlayerTokensToShow = 4;
        node._mapTokenCluster = MapTokenCluster.Create(go.transform, node._maxPlayerTokensToShow + 1);
        node._unlockParticlesPrefab = new GameObject("_unlockParticlesPrefab");
        node._unlockParticlesPrefab.transform.parent = go.transform;
        node._unlockParticlesPrefab.SetActive(false);
        foreach (string sprite in new[] { "_lockedSprite", "_starKeySprite" })
        {
            tk2dSprite child = new GameObject(sprite).AddComponent<tk2dSprite>();
            child.transform.parent = go.transform;
            // The loop handles two names: the first fills _lockedSprite and the second fills
            // _starKeySprite.
            if (sprite == "_lockedSprite") node._lockedSprite = child; else node._starKeySprite = child;
        }
        go.SetActive(true);
        return node;
    }

    private void Awake()
    {
        _unlockAnimation = animation;
        _clickCollider = GetComponent<BoxCollider>();

        UIEventListener.Get(gameObject).onClick += (GameObject go) =>
        { Clicked(); };

        // This is a static event. OnDestroy unsubscribes so a destroyed node is not called back.
        SocialGateInviteManager.OnAcceptSocialGateTicket += UpdateSocialIndicators;
    }

    private void OnDestroy()
    {
        SocialGateInviteManager.OnAcceptSocialGateTicket -= UpdateSocialIndicators;
    }

    public void SetState(State state)
    {
        if (_playingUnlockSequence)
        {
            return;
        }

        CurrentState = state;

        // Only the two Seen states accept clicks. InProgressUnseen, UnlockedUnseen and Locked all
        // disable the collider.
        _clickCollider.enabled = CurrentState == State.InProgressSeen || CurrentState == State.UnlockedSeen;

        if (state == State.UnlockedSeen)
        {
            _unlockAnimation.Play("EndOfAreaIdle");
        }

        UpdateVisuals();
    }

    /// <summary>
    /// Each optional sprite is null-checked first. Gate nodes show the star key sprite and
    /// automatic nodes show the lock sprite, until the node is UnlockedSeen. At that point the
    /// globe, base, lock and key hide and the boat appears.
    /// </summary>
    private void UpdateVisuals()
    {
        if(_boat != null)
        {
            _boat.gameObject.SetActive(CurrentState == State.UnlockedSeen);
        }

        if (Type == CompletionType.Gate)
        {
            if (_lockedSprite != null)
            {
                _lockedSprite.gameObject.SetActive(false);
            }
            if (_starKeySprite != null)
            {
                _starKeySprite.gameObject.SetActive(CurrentState != State.UnlockedSeen);
            }
            
        }
        else
        {
            if(_starKeySprite != null)
            {
                _starKeySprite.gameObject.SetActive(false);
            }
            if (_lockedSprite != null)
            {
                _lockedSprite.gameObject.SetActive(CurrentState != State.UnlockedSeen);
            }
        }

        if (_darkGlobe != null)
        {
            _darkGlobe.gameObject.SetActive(CurrentState != State.UnlockedSeen);
        }
        if (_base != null)
        {
            _base.gameObject.SetActive(CurrentState != State.UnlockedSeen);
        }
        if (_clearGlobe != null)
        {
            _clearGlobe.gameObject.SetActive(false);
        }
        if (_path != null)
        {
            _path.SetActive(true);
        }
        if (_ripples != null)
        {
            _ripples.SetActive(true);
        }
        // Applies the same rule to the star key once more, after both branches above.
        if(CurrentState == State.UnlockedSeen || Type == CompletionType.Automatic)
        {
            _starKeySprite.gameObject.SetActive(false);
        }

        UpdateSocialIndicators();
    }

    public void UpdateSocialIndicators()
    {
        if(CurrentState == State.UnlockedSeen || Type == CompletionType.Automatic)
        {
            return;
        }
        
    }

    public void Clicked()
    {
        // In progress, a gate node opens the gate screen if the map can be interacted with and no
        // scene is loading. An automatic node only plays the touch sound.
        if (CurrentState == State.InProgressSeen)
        {
            SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.MAP_NODE_TOUCH);

            if (Type == CompletionType.Gate)
            {
                if (SingletonBehaviour<MapArea>.Instance == null 
                    || !SingletonBehaviour<MapArea>.Instance.CanBeInteractedWith
                    || SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.IsLoadingScene) 
                {
                    return;
                }
                GateUI.SetupAndOpen(GateDescription, _gateDescriptionID);
            }
        }
        else if (CurrentState == State.UnlockedSeen)
        {
            // Once unlocked, a click loads the world map scene that matches the device's
            // orientation, unless the map is not interactive or a scene is already loading.
            if (SingletonBehaviour<MapArea>.Instance == null 
                || !SingletonBehaviour<MapArea>.Instance.CanBeInteractedWith
                || SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.IsLoadingScene)
            {
                return;
            }

            SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.MAP_NODE_TOUCH);
            string levelName = SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT ?
                "WorldMap_Portrait" : "WorldMap_Landscape";

            SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.DownloadAndLoadScene(levelName, true, 
                () => { });
        }
    }

    public void PlayUnlockSequence(System.Action animationCompleteAction = null)
    {
        _playingUnlockSequence = true;
        _animationCompleteAction = animationCompleteAction;

        // The particle copy is parented to this node and stays inactive until the animation event
        // Animation_TriggerParticles turns it on.
        GameObject unlockParticles = (GameObject)Instantiate(_unlockParticlesPrefab);
        unlockParticles.transform.SetParentMaintainingTransform(transform);
        unlockParticles.transform.localPosition = new Vector3(0, 0, -5);

        _unlockParticles = unlockParticles.GetComponent<ParticleSystem>();
        unlockParticles.SetActive(false);

        _unlockAnimation.Play("EndOfAreaUnlock");

        SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.AREA_BOAT_UNLOCK);

        // Neither sprite is null-checked here, unlike in UpdateVisuals.
        _starKeySprite.gameObject.SetActive(false);
        _lockedSprite.gameObject.SetActive(false);
    }

    public void SetupFriends(List<Match3.MapServerProgress.Progress> friends)
    {
        // Removes the local player's own ID from the list, then keeps only the friends' IDs in
        // their original order.
        List<string> friendsList = friends.Where((Progress score) => { return score.FacebookID != SingletonBehaviour<PlayerData>.Instance.FacebookUserId; }).Select(score => score.FacebookID).ToList();

        RemoveFriends();

        // Spawns at most _maxPlayerTokensToShow tokens. Each accepted token's border gets a deeper
        // negative depth: the first gets -1, the second -2, and so on.
        for (int michelangelo = 0; michelangelo < _maxPlayerTokensToShow && michelangelo < friendsList.Count; michelangelo++)
        {
            PlayerMapToken mapToken = SingletonBehaviour<MapArea>.Instance.SpawnPlayerToken(friendsList[michelangelo]);
            if (MapTokenCluster.AddPlayerTokenAtNextPosition(mapToken))
            {
                mapToken._Border.depth = -(michelangelo + 1);
                _playerMapTokens.Add(mapToken);
            }
        }
    }

    public void RemoveFriends()
    {
        // The null check skips tokens that Unity has already destroyed elsewhere.
        foreach (var token in _playerMapTokens)
        {
            if (token != null)
            {
                Destroy(token.gameObject);
            }
        }
        _playerMapTokens.Clear();
    }


#region AnimationEvents
    /// <summary>
    /// Called from the unlock clip. It does nothing unless PlayUnlockSequence has created the
    /// particles.
    /// </summary>
    private void Animation_TriggerParticles()
    {
        if (_unlockParticles != null)
        {
            _unlockParticles.gameObject.SetActive(true);
            _unlockParticles.Play(true);
        }
    }

    /// <summary>
    /// Called from the unlock clip when it ends, and runs the callback passed to
    /// PlayUnlockSequence, if there is one.
    /// </summary>
    private void Animation__Complete()
    {
        if (_animationCompleteAction != null)
        {
            _animationCompleteAction();
        }
    }
#endregion AnimationEvents

    /// <summary>
    /// In the scene view, draws a red line from this node to the node before it.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (_previousNode == null)
        {
            return;
        }

        Gizmos.color = Color.red;
        Gizmos.DrawLine(transform.position, _previousNode.transform.position);
    }
}
