/*
 * Drives one area map scene. It finds or builds the level nodes under this object and orders them
 * into a main path plus branch nodes. It gives each node a state from the player's scores and seen
 * lists, places the player's token, and plays the unlock and end-of-area sequences. Start-up runs
 * from Awake into WhenDependenciesAreReady, which builds the path before the first state pass and
 * camera setup, then opens the top bar, and only after that (and after any daily tasks) starts the
 * unlock sequence. Score, login, current-level and friend events only set flags, which Update
 * turns into at most one state pass and one friend refresh per frame. Shared flags block
 * interaction and state passes while the timed sequences play.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using GA;
using System.Linq;

[Dependency(typeof(SoundManager))]
[Dependency(typeof(AUDIO_Map))]
[Dependency(typeof(GameTouchManager))]
[Dependency(typeof(TopBarWindow))]
[Dependency(typeof(MapLevelPortraitPopup))]
public class MapArea : SingletonBehaviour<MapArea>
{
	// Area numbers as the scene names give them ("Area1" is 1), in the order of the map sound presets.
	public enum MapAreaId { forest = 1, beach, candyCaves, lalalane, crashSite, sleepyHarbour, funfair, moshtropolis }
	
	/// <summary>
	/// Main-path nodes ordered from the first level to the last, found by BuildPathInformation
	/// walking _PreviousNode links back from the node that nothing points to.
	/// </summary>
	private List<MapLevelNode>	_pathNodes;
	/// <summary>
	/// Nodes whose _IsMainPath is false; they are left out of the walk and appended after the path
	/// in _allNodes.
	/// </summary>
	private List<MapLevelNode>	_branchNodes;
	/// <summary>
	/// Path nodes first, then branch nodes. UpdateSeenNotSeenState relies on this order: a node's
	/// state depends on its previous node's state, and a previous node earlier in the list has
	/// already been updated in the same pass.
	/// </summary>
	private List<MapLevelNode>	_allNodes;
	/// <summary>
	/// Nodes found available but not yet seen during a state pass; no node is added twice, and
	/// PlayUnlockLevelNodesSequence marks them seen and empties the list.
	/// </summary>
	private List<MapLevelNode>	_justUnlockedLevelNodes = new List<MapLevelNode>();
	
	/// <summary>
	/// Stays false until the first PlayUnlockSequence runs. Until then, state passes (including the
	/// one at start-up) only collect unlocked nodes, and playing them is left to the sequence
	/// started from TopBarOpened.
	/// </summary>
	private bool _hasPlayedInitialUnlockSequence = false;
	
	/// <summary>
	/// Which entry of the shared highlight array is showing; portrait taps advance it round-robin.
	/// </summary>
	private int _highlightIndex = 0;
	
	[SerializeField]
	private float _portraitMapMenuLowerBound = 0.75f;
	
	private bool _playerHasInteracted = false;
	/// <summary>
	/// Set on a node tap so that a second tap on the same node is ignored; closing or hiding the
	/// popups resets it so the node can be tapped again.
	/// </summary>
	private MapLevelNode _lastTappedMapLevelNode;
	
	
	private PlayerMapToken	_playerMapToken;
	
	/// <summary>
	/// Set by event handlers and consumed in Update, so several events in one frame cause a single
	/// UpdateMapState.
	/// </summary>
	private bool _shouldUpdateState = false;
	
	[SerializeField]
	private GameObject _mapCommonElementsPrefab;
	
	[SerializeField]
	private List<BoxCollider> _sectorBoundaries;
	
	private MapCommonElements _mapCommonElements;
	
	[SerializeField]
	private GameObject _startingBoat;
	
	/// <summary>
	/// Found in Awake; the state pass, token placement and friend display all read it.
	/// </summary>
	private EndOfAreaNode _endOfAreaNode;

	/// <summary>
	/// Runs the pool-container load, the optional build and the end-node lookup in that order; the
	/// lookup comes after the build so that an end node created there can be found. The rest of the
	/// set-up waits for the scene's dependencies and continues in WhenDependenciesAreReady.
	/// </summary>
	protected override void Awake()
	{
		if(SingletonBehaviour<GameObjectPoolContainer>.Instance == null)
		{
			Application.LoadLevelAdditiveAsync("GameObjectPoolContainer");
		}
		
		base.Awake();
		if(GetComponentInChildren<MapLevelNode>() == null)
		{
			BuildFromAreaData();
		}
		_endOfAreaNode = GetComponentInChildren<EndOfAreaNode>();
		SingletonBehaviour<MapProgressController>.Instance.CurrentlyShownMapArea = AreaName;
		
		SingletonBehaviour<SceneDependencies>.Instance.WhenDependenciesReady(WhenDependenciesAreReady);
	}
	
	/// <summary>
	/// A scene without its designer's nodes gets them from the area's map data: a node per level
	/// one unit apart up the path, linked to its previous level, the end node after the last one,
	/// and one sector boundary around them all.
	/// </summary>
	private void BuildFromAreaData()
	{
		MapAreaData data = SingletonBehaviour<MapProgressController>.Instance.GetMapAreaData(AreaName);
		Dictionary<string, MapLevelNode> nodes = new Dictionary<string, MapLevelNode>();
		// Nodes go up the path three units apart, so the path is taller than the camera's view.
		float y = 0f;
		// Every id except the end node gets a node. A repeated id still gets a node and a y step,
		// but the dictionary keeps only the last one, so only that one takes part in linking.
		foreach(string id in data.AllNodes.Where(id => id != data.EndNode))
		{
			nodes[id] = MapLevelNode.Create(transform, id, new Vector3(0f, y, 0f));
			y += 3f;
		}
		MapLevelNode previous;
		foreach(KeyValuePair<string, MapLevelNode> item in nodes)
		{
			// A node whose previous level has no node here keeps no previous node, and
			// BuildPathInformation and the state pass treat it as a start node.
			if(nodes.TryGetValue(data.GetPreLoadPreviousLevelForLevelID(item.Key), out previous))
			{
				item.Value._PreviousNode = previous;
			}
		}
		// TryGetValue leaves previous null when the end node's previous level has no node here.
		nodes.TryGetValue(data.GetPreLoadPreviousLevelForLevelID(data.EndNode), out previous);
		EndOfAreaNode.Create(transform, data.EndNode, previous, new Vector3(0f, y, 0f));
		
		// Worked example: three level nodes sit at y 0, 3 and 6, and the end node sits at 9. The
		// box is centred at 4.5 with height 11, so it reaches from -1 to 10, one unit past both
		// ends, and it is 4 units wide.
		BoxCollider bounds = new GameObject("SectorBoundary").AddComponent<BoxCollider>();
		bounds.transform.parent = transform;
		bounds.transform.localPosition = new Vector3(0f, y / 2f, 0f);
		bounds.size = new Vector3(4f, y + 2f, 1f);
		_sectorBoundaries.Add(bounds);
	}
	
	/// <summary>
	/// False during the area-end sequence, during the half-second wait before an unlock sequence,
	/// and while a ClickCatcher exists and is enabled.
	/// </summary>
	public bool CanBeInteractedWith
	{
		get
		{
			return !_areaEndSequencePlaying && 
				!_aboutToPlayUnlockSequence &&
				(SingletonBehaviour<ClickCatcher>.Instance == null || 
				!SingletonBehaviour<ClickCatcher>.Instance.enabled);
		}
	}
	
	protected override void OnDestroy()
	{
		// Undoes the subscriptions made in WhenDependenciesAreReady; in C# removing a handler that
		// was never added has no effect, so this also holds if the dependencies never became
		// ready.
		Match3.FriendStatusRefresh.RemoveFriendProgressUpdateListener(FriendsMapProgressUpdated);
		SingletonBehaviour<LoginManager>.Instance.OnLoginSuccess -= OnLoginSuccess;
		SingletonBehaviour<PlayerData>.Instance.OnScoresChanged -= UpdateMapStateNextFrame;
		SingletonBehaviour<MapProgressController>.Instance.OnNewCurrentLevel -= UpdateMapStateNextFrame;
		
		// A portrait popup that is still open is closed together with the map.
		if(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT &&
		UIWindow<MapLevelPortraitPopup>.IsUIWindowOpen())
		{
			UIWindow<MapLevelPortraitPopup>.CloseUIWindow();
		}
		
		base.OnDestroy();
	}
	
	private void SetupCamera()
	{
		// Merges every sector boundary into one box; encapsulating entry 0 again after starting
		// from it changes nothing.
		BoxCollider collider = _sectorBoundaries[0];
		Bounds totalBounds = new Bounds(collider.bounds.center, collider.bounds.size);
		foreach(BoxCollider item in _sectorBoundaries)
		{
			totalBounds.Encapsulate(item.bounds);
		}
		
		SingletonBehaviour<MapCamera>.Instance.SetCameraBoundaries(totalBounds);
		
		
		
		// Focus choice: the node of the last uncompleted level attempted. When there is no such
		// node, or when the scene was entered from a game, the current level's node is used
		// instead, and failing both, the first path node. If the path is empty too, the camera is
		// not moved.
		MapLevelNode mapLevelNode = GetMapLevelNode(SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted);
		
		if(mapLevelNode == null || SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.LastLoadedSceneChangeData is GameToMapExchangeData)
		{
			mapLevelNode = GetMapLevelNode(SingletonBehaviour<MapProgressController>.Instance.CurrentLevelID);
		}
		
		if(mapLevelNode == null)
		{
			mapLevelNode = _pathNodes.FirstOrDefault();
		}
		
		if(mapLevelNode != null)
		{
			SingletonBehaviour<MapCamera>.Instance.LookAtObject(mapLevelNode.gameObject, true, false);
		}
	}
	
	private void UpdateMapStateNextFrame()
	{
		// Only sets a flag; the state pass runs in the next Update.
		_shouldUpdateState = true;
	}
	
	private bool _shouldUpdateUserLevelProgress;
	
	
	private void UpdateFriendProgressNextFrame()
	{
		_shouldUpdateUserLevelProgress = true;
	}
	
	private void Update()
	{
		if(_shouldUpdateUserLevelProgress)
		{
			// UpdateFriendsProgress clears this flag only once friend progress data exists, so it
			// retries every frame until then.
			UpdateFriendsProgress();
		}
		
		if(!_shouldUpdateState)
		{
			return;
		}
		
		UpdateMapState();
		// The flag is cleared even when UpdateMapState returned early, so a skipped pass waits for
		// the next event.
		_shouldUpdateState = false;
	}
	
	private void UpdateFriendsProgress()
	{
		// Each node gets the friends whose progress value equals its level name, found by
		// filtering the whole friend list per node; the end node gets those at its gate id.
		if(SingletonBehaviour<MapProgressController>.Instance.FriendsProgress.Count > 0)
		{
			_shouldUpdateUserLevelProgress = false;
			
			foreach(MapLevelNode item in _allNodes)
			{
				List<Match3.MapServerProgress.Progress> friends = 
					SingletonBehaviour<MapProgressController>.Instance.FriendsProgress.Where(
						progress => progress.Value == item._UniqueLevelName).ToList();
				
				item.SetupFriends(friends, _playerMapToken);
			}
			
			List<Match3.MapServerProgress.Progress> endOfAreaFriends = 
				SingletonBehaviour<MapProgressController>.Instance.FriendsProgress.Where(
					progress => progress.Value == _endOfAreaNode.GateDescriptionID).ToList();
			_endOfAreaNode.SetupFriends(endOfAreaFriends);
		}
	}
	
	/// <summary>
	/// The main-path node that no other node names as its previous node is the last level. The walk
	/// goes back from it through _PreviousNode links, and the list is then reversed. Example: with
	/// A ← B ← C, C has no successor, the walk gives C, B, A and the reverse gives A, B, C. Branch
	/// nodes also count as successors, and if several path nodes have none, the last one in child
	/// order is used.
	/// </summary>
	public void BuildPathInformation()
	{
		_pathNodes = new List<MapLevelNode>();
		_branchNodes = new List<MapLevelNode>();
		
		MapLevelNode[] nodes = GetComponentsInChildren<MapLevelNode>();
		
		MapLevelNode startNode = null;
		
		foreach(MapLevelNode item in nodes)
		{
			if(item._IsMainPath == false)
			{
				_branchNodes.Add(item);
			}
			else
			{
				MapLevelNode foundNextNode = null;
				foreach(MapLevelNode checkItem in nodes)
				{
					// foundNextNode only records that some node points back to item.
					if(item == checkItem._PreviousNode)
					{
						foundNextNode = item;
					}
				}
				
				if(foundNextNode == null)
				{
					startNode = item;
				}
			}
		}
		
		// If no main-path node was found, _pathNodes stays empty.
		if(startNode != null)
		{
			_pathNodes.Add(startNode);
			while(startNode._PreviousNode != null)
			{
				startNode = startNode._PreviousNode;
				_pathNodes.Add(startNode);
			}
		}
		
		
		_pathNodes.Reverse();
		
		
		_allNodes = new List<MapLevelNode>(_pathNodes);
		_allNodes.AddRange(_branchNodes);
		
		// Every node, on the path or on a branch, reports taps to MapLevelNodeTapped.
		foreach(MapLevelNode item in _allNodes)
		{
			item.OnNodeTapped += MapLevelNodeTapped;
		}
	}
	
	private bool _wasPressed = false;		/// record if pressed
	private bool _cameraHasMoved = false;	/// tell if the camera has moved or not
	
	/// <summary>
	/// Only a move during a press counts, which lets MapPressed tell a drag from a tap when the
	/// press ends.
	/// </summary>
	public void CameraMoved()
	{
		if(_wasPressed && _cameraHasMoved == false)
		{
			_cameraHasMoved = true;
		}
	}
	
	/// <summary>
	/// On a release with no camera move in between (a tap on the map), hides the landscape popup
	/// and returns to the area sound preset. On a press, closes an open portrait popup and its
	/// highlight. Both forget the last tapped node, and every call resets the camera-moved flag for
	/// the next press.
	/// </summary>
	public void MapPressed(bool pressed)
	{
		if(pressed == false)
		{
			if(_cameraHasMoved == false)
			{
				if(SingletonBehaviour<MapLevelLandscapePopup>.Instance != null)
				{
					SetMapPreset();
					SingletonBehaviour<MapLevelLandscapePopup>.Instance.Show(false);
					
					_lastTappedMapLevelNode = null;
				}
			}
		}
		
		if(pressed == true)
		{
			if(UIWindow<MapLevelPortraitPopup>.IsUIWindowOpen())
			{
				ClearHighlights();
				SetMapPreset();
				UIWindow<MapLevelPortraitPopup>.CloseUIWindow();
				
				_lastTappedMapLevelNode = null;
			}
		}
		
		PlayerHasInteracted = true;
		_wasPressed = pressed;
		_cameraHasMoved = false;
	}
	
	/// <summary>
	/// Creates a token from the shared prefab under this object. _mapCommonElements must already
	/// exist, so tokens can only be spawned after WhenDependenciesAreReady has created it.
	/// </summary>
	public PlayerMapToken SpawnPlayerToken(string facebookID = "")
	{
		GameObject go = (GameObject)Instantiate(_mapCommonElements.PlayerMapTokenPrefab);
		PlayerMapToken token = go.GetComponent<PlayerMapToken>();
		
		token.transform.parent = transform;
		
		// move to a hidden place
		token.transform.localPosition = new Vector3(token.transform.localPosition.x + 1500f,
			token.transform.localPosition.y, token.transform.localPosition.z);
		
		// A null id is not equal to string.Empty, so it is assigned as well.
		if(facebookID != string.Empty)
		{
			token.FacebookID = facebookID;
		}
		
		return token;
	}
	
	/// <summary>
	/// Clears the player's photo and removes other tokens from path-node clusters only; branch
	/// nodes and the end node keep theirs.
	/// </summary>
	public void ClearPlayerMapTokens()
	{
		if(_playerMapToken != null)
		{
			_playerMapToken.ClearFacebookPhoto();
		}
		foreach(MapLevelNode item in _pathNodes)
		{
			item.MapTokenCluster.ClearExceptPlayer(_playerMapToken);
		}
	}
	
	public void ClearHighlights()
	{
		if(_mapCommonElements.MapNodeHighlights.Length > 0)
		{
			_mapCommonElements.MapNodeHighlights[_highlightIndex].HideHighlight();
		}
	}
	
	/// <summary>
	/// A repeat tap on the same node is ignored until _lastTappedMapLevelNode is reset. Only
	/// AvailableSeen and Completed nodes switch to the node-touch sound preset, and only
	/// descriptions of node type move the camera.
	/// </summary>
	private void MapLevelNodeTapped(MapLevelNode mapLevelNode)
	{
		if(mapLevelNode == _lastTappedMapLevelNode)
		{
			return;
		}
		
		_lastTappedMapLevelNode = mapLevelNode;
		
		if(	mapLevelNode.CurrentState == MapLevelNode.State.AvailableSeen ||
			mapLevelNode.CurrentState == MapLevelNode.State.Completed)
		{
			SetPreLevelPreset();
		}
		SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_SELECT);
		
		PlayerHasInteracted = true;
		
		LevelNode desc = LevelDescriptionUtils.ConstructCorrectLevelDescription(mapLevelNode._UniqueLevelName);

		// Compares the two enums by their numeric values.
		if((int)desc.NodeType == (int)LevelType.Node)
		{
			if(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
			{
				SingletonBehaviour<MapCamera>.Instance.LookAtLargeObject(
					SingletonBehaviour<MapLevelLandscapePopup>.Instance.VisibleBounds,
					false, false
				);
			}
			else
			{
				// Example: a node at y 6 with the default bound of 0.75 puts the camera target at
				// y 6.375.
				Vector2 position = mapLevelNode.transform.position;
				position.y += _portraitMapMenuLowerBound / 2;
				SingletonBehaviour<MapCamera>.Instance.LookAtPosition(position, false, false);
				
				// With two highlights, the first tap hides index 0 and shows 1, and the next hides
				// 1 and shows 0. If the popup is not open, the highlight is cleared and the node
				// is forgotten so that tapping it again is not ignored.
				if(UIWindow<MapLevelPortraitPopup>.IsUIWindowOpen())
				{
					_mapCommonElements.MapNodeHighlights[_highlightIndex].HideHighlight();
					_highlightIndex = (_highlightIndex + 1) % _mapCommonElements.MapNodeHighlights.Length;
					_mapCommonElements.MapNodeHighlights[_highlightIndex].ShowHighlight(mapLevelNode.transform.position);
				}
				else
				{
					ClearHighlights();
					_lastTappedMapLevelNode = null;
				}
			}
		}		
	}
	
	private void SetMapPreset()
	{
		// The part of AreaName after its first four characters is parsed as the area number:
		// "Area3" gives 3. A name of four characters or fewer, or with a non-numeric tail, makes
		// this throw.
		int currentArea = int.Parse(AreaName.Substring(4));
		SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SingletonBehaviour<SoundManager>.Instance.GetPresetForMapArea(currentArea));
	}
	
	private void SetPreLevelPreset()
	{
		SingletonBehaviour<SoundManager>.Instance.SwitchPreset(SoundManager.Presets.TOUCH_NODE);
	}
	
	/// <summary>
	/// Shows or hides the shared map elements; disabling also closes the portrait popup.
	/// </summary>
	public void SetEnabled(bool enabled)
	{
		if(SingletonBehaviour<MapCommonElements>.Instance != null)
		{
			SingletonBehaviour<MapCommonElements>.Instance.gameObject.SetActive(enabled);
		}
		
		if(!enabled)
		{
			ClosePopups();
		}
	}
	
	/// <summary>
	/// Closes the portrait popup the same way a map press does, but leaves the sound preset as it
	/// is.
	/// </summary>
	public void ClosePopups()
	{
		if(UIWindow<MapLevelPortraitPopup>.IsUIWindowOpen())
		{
			if(_mapCommonElements.MapNodeHighlights.Length > 0)
			{
				_mapCommonElements.MapNodeHighlights[_highlightIndex].HideHighlight();
			}
			UIWindow<MapLevelPortraitPopup>.CloseUIWindow();
			
			_lastTappedMapLevelNode = null;
		}
	}
		
	/// <summary>
	/// Skipped while the area-end sequence plays or the token is moving. States are set before the
	/// token is placed because placement checks the node's state. After the first unlock sequence
	/// has run, each pass starts another one to play the nodes it just found unlocked.
	/// </summary>
	private void UpdateMapState()
	{
		if(_areaEndSequencePlaying)
		{
			return;
		}
		
		if(_playerMapToken != null && _playerMapToken.IsMoving)
		{
			return;
		}
		
		UpdateSeenNotSeenState();
		UpdatePlayerMapTokenPosition();
		
		// An empty current level is taken from the last uncompleted level attempted.
		if(SingletonBehaviour<MapProgressController>.Instance.CurrentLevelID == string.Empty)
		{
			SingletonBehaviour<MapProgressController>.Instance.CurrentLevelID = SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted;
		}
		
		if(_hasPlayedInitialUnlockSequence)
		{
			StartCoroutine(PlayUnlockSequence());
		}
	}
	
	/// <summary>
	/// The token goes on the node of the last uncompleted level attempted, else on the end node
	/// when that level is the gate, else it is removed. A first node (no previous node) that is
	/// available but unseen gets the token at the starting boat, from where DoStartingNodeUnlock
	/// later moves it.
	/// </summary>
	private void UpdatePlayerMapTokenPosition()
	{
		// set token on level node
		MapLevelNode mapLevelNode = GetMapLevelNode(SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted);
		if(mapLevelNode != null)
		{
			SetupPlayerToken();
			if(mapLevelNode.CurrentState == MapLevelNode.State.AvailableUnseen &&
				mapLevelNode._PreviousNode == null)
			{
				SetupPlayerTokenForStartingNodeUnlock(mapLevelNode);
				mapLevelNode.MapTokenCluster.AddPlayerTokenAtPosition(_playerMapToken, 0, false);
			}
			else
			{
				mapLevelNode.MapTokenCluster.AddPlayerTokenAtPosition(_playerMapToken, 0);
			}
			return;
		}
		
		// Player can be in two places. On the current node or on end of area node
		if(mapLevelNode == null && _endOfAreaNode.GateDescriptionID == SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted)
		{
			SetupPlayerToken();
			_endOfAreaNode.MapTokenCluster.AddPlayerTokenAtPosition(_playerMapToken);
			return;
		}
		
		// The field is left set; Unity reports a destroyed object as equal to null, so
		// SetupPlayerToken spawns a new token on a later pass.
		DestroyPlayerToken();
	}

	private void SetupPlayerTokenForStartingNodeUnlock(MapLevelNode mapLevelNode)
	{
		// Keeps the boat's x and y but takes z from the node's cluster, so the token starts at the
		// boat at the node's depth.
		_startingBoat.SetActive(true);
		Vector3 startingBoatPosition = _startingBoat.transform.position;
		startingBoatPosition.z = mapLevelNode.MapTokenCluster.GetPlayerTokenPosition().z;
		_playerMapToken.transform.position = startingBoatPosition;
	}
	
	private void DestroyPlayerToken()
	{
		if(_playerMapToken == null)
		{
			return;
		}

		GameObject.Destroy(_playerMapToken.gameObject);
	}
	
	/// <summary>
	/// Spawns at most one token, named "MainPlayerMapToken" and carrying the player's Facebook id.
	/// </summary>
	private void SetupPlayerToken()
	{
		if(_playerMapToken != null)
		{
			return;
		}
		
		_playerMapToken = SpawnPlayerToken(SingletonBehaviour<PlayerData>.Instance.FacebookUserId);
		_playerMapToken.transform.name = "MainPlayerMapToken";
	}
	
	/// <summary>
	/// After a login, the state and the friend display are refreshed next frame, and the token's
	/// picture switches to the logged-in id.
	/// </summary>
	private void OnLoginSuccess()
	{
		UpdateMapStateNextFrame();
		UpdateFriendProgressNextFrame();
		
		UpdatePlayerTokenPicture();
	}
	
	private void UpdatePlayerTokenPicture()
	{
		if(_playerMapToken != null)
		{
			_playerMapToken.FacebookID = SingletonBehaviour<PlayerData>.Instance.FacebookUserId;
		}
	}
	
	private void UpdateSeenNotSeenState()
	{
		for(int nodeIndex = 0; nodeIndex < _allNodes.Count; ++nodeIndex)
		{
			MapLevelNode item = _allNodes[nodeIndex];
			
			// A score or star count above zero marks a level completed; a missing entry counts as
			// zero.
			int score = 0;
			if(SingletonBehaviour<PlayerData>.Instance.LevelScores.ContainsKey(item._UniqueLevelName))
			{
				score = SingletonBehaviour<PlayerData>.Instance.LevelScores[item._UniqueLevelName];
			}
			
			int stars = 0;
			if(SingletonBehaviour<PlayerData>.Instance.LevelStars.ContainsKey(item._UniqueLevelName))
			{
				stars = SingletonBehaviour<PlayerData>.Instance.LevelStars[item._UniqueLevelName];
			}
			
			if(score > 0 || stars > 0)
			{
				item.SetupState(MapLevelNode.State.Completed);
			}
			else
			{
				// Level "001" is available and seen whenever it is not completed, whatever its
				// previous node.
				if(item._UniqueLevelName == "001")
				{
					item.SetupState(MapLevelNode.State.AvailableSeen);
					continue;
				}
				bool prevNodNull = item._PreviousNode == null;
				bool prevNodCompleted = item._PreviousNode != null && 
					item._PreviousNode.CurrentState == MapLevelNode.State.Completed;
				
				// Available when the node has no previous node or its previous node is completed.
				// It is seen if its name is in SeenUnlockedNodes; otherwise it is unseen and
				// queued for the unlock sequence. Anything else is unavailable.
				if(prevNodNull || prevNodCompleted)
				{
					if(SingletonBehaviour<MapProgressController>.Instance.SeenUnlockedNodes.Contains(item._UniqueLevelName))
					{
						item.SetupState(MapLevelNode.State.AvailableSeen);
					}
					else
					{
						item.SetupState(MapLevelNode.State.AvailableUnseen);
						// add just unlocked nodes
						if(_justUnlockedLevelNodes != null &&
							!_justUnlockedLevelNodes.Contains(item))
						{
							_justUnlockedLevelNodes.Add(item);
						}
					}
				}
				else
				{
					item.SetupState(MapLevelNode.State.Unavailable);
				}
			}
		}
		
		// The end node opens once its previous node is completed. It counts as unlocked and seen
		// if this area was already seen completed or the next area has been played. Otherwise an
		// automatic gate is unlocked but unseen, and a manual gate is in progress, seen or unseen
		// depending on whether its gate id is in SeenUnlockedNodes.
		if(_endOfAreaNode.PreviousNode.CurrentState == MapLevelNode.State.Completed)
		{
			string nextArea = SingletonBehaviour<MapProgressController>.Instance.GetNextArea(AreaName);
			
			if(SingletonBehaviour<MapProgressController>.Instance.SeenCompletedAreas.Contains(AreaName) ||
				SingletonBehaviour<MapProgressController>.Instance.AreaHasBeenPlayed(nextArea))
			{
				_endOfAreaNode.SetState(EndOfAreaNode.State.UnlockedSeen);
			}
			else if(_endOfAreaNode.Type == EndOfAreaNode.CompletionType.Automatic)
			{
				_endOfAreaNode.SetState(EndOfAreaNode.State.UnlockedUnseen);
			}
				else if(SingletonBehaviour<MapProgressController>.Instance.SeenUnlockedNodes.Contains(_endOfAreaNode.GateDescriptionID))
			{
				_endOfAreaNode.SetState(EndOfAreaNode.State.InProgressSeen);
			}
			else
			{
				_endOfAreaNode.SetState(EndOfAreaNode.State.InProgressUnseen);
			}
		}
		else
		{
			_endOfAreaNode.SetState(EndOfAreaNode.State.Locked);
		}
	}
	
	private bool _areaEndSequencePlaying = false;
	private bool _aboutToPlayUnlockSequence = false;

	/// <summary>
	/// Waits half a second while CanBeInteractedWith is false, then first tries to move the token
	/// to the end of the area. Nodes unlocked in the same pass still play their animations, but
	/// they move the token only if it did not go to the end. Popups are hidden and progress saved
	/// only when a node unlock moved the token.
	/// </summary>
	private IEnumerator PlayUnlockSequence()
	{
		_aboutToPlayUnlockSequence = true;
		
		yield return new WaitForSeconds(0.5f);
		_aboutToPlayUnlockSequence = false;
		
		_hasPlayedInitialUnlockSequence = true;

		bool playedUnlockSequence = false;
		
		bool playerTokenMoving = MoveTokenToEndOfArea();
		playedUnlockSequence = PlayUnlockLevelNodesSequence(!playerTokenMoving);
		
		if(playedUnlockSequence)
		{
			if(SingletonBehaviour<MapLevelLandscapePopup>.Instance != null)
			{
				SingletonBehaviour<MapLevelLandscapePopup>.Instance.Show(false);
			}
			
			if(UIWindow<MapLevelPortraitPopup>.IsUIWindowOpen())
			{
				UIWindow<MapLevelPortraitPopup>.CloseUIWindow();
			}
			
			SingletonBehaviour<SaveManager>.Instance.Commit();
		}
	}

	/// <summary>
	/// Returns true whenever the end node is open and a token exists, even when the token is only
	/// placed, so the caller keeps node unlocks from moving it. A seen gate just receives the
	/// token; an unseen one makes the token walk from the previous node's slot with a duration of
	/// 1.0.
	/// </summary>
	private bool MoveTokenToEndOfArea()
	{
		if(_endOfAreaNode.CurrentState == EndOfAreaNode.State.Locked)
		{
			return false;
		}
		
		if(_playerMapToken == null)
		{
			return false;
		}
		
		SingletonBehaviour<MapCamera>.Instance.LookAtLargeObject(_endOfAreaNode.VisibleBounds, false, false);
		if(_endOfAreaNode.CurrentState == EndOfAreaNode.State.InProgressSeen ||
			_endOfAreaNode.CurrentState == EndOfAreaNode.State.UnlockedSeen)
		{
			_endOfAreaNode.MapTokenCluster.AddPlayerTokenAtPosition(_playerMapToken);
		}
		else
		{
			_endOfAreaNode.MapTokenCluster.AddPlayerTokenAtPosition(_playerMapToken, 0, false);
			
			Vector3 previousNodeMapTokenPosition = _endOfAreaNode.PreviousNode.MapTokenCluster.GetPlayerTokenPosition();
			Vector3 endOfAreaMapTokenPosition = _endOfAreaNode.MapTokenCluster.GetPlayerTokenPosition();
			_playerMapToken.transform.position = previousNodeMapTokenPosition;
			
			Action moveCompleteAction;
			if(_endOfAreaNode.Type == EndOfAreaNode.CompletionType.Automatic)
			{
				// Automatic completion records a score for the gate, completes the area and sets
				// _areaEndSequencePlaying, which makes UpdateMapState return early and blocks
				// interaction; on arrival the end-of-area sequence plays.
				SingletonBehaviour<PlayerData>.Instance.RegisterNewScore(new Stage(_endOfAreaNode.GateDescriptionID, 1, 0), true);
				
				SingletonBehaviour<MapProgressController>.Instance.AreaCompleted(AreaName);
				
				_areaEndSequencePlaying = true;
				moveCompleteAction = PlayEndOfAreaCompleteSequence;
			}
			else
			{
				// For a manual gate, the gate becomes the last uncompleted level, progress goes to
				// the server and an analytics event is sent; on arrival the gate UI opens.
				SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted = _endOfAreaNode.GateDescriptionID;
				SelfInstantiatingSingleton<Match3.MapServerProgress>.Instance.UpdateMapProgressOnServer(_endOfAreaNode.GateDescriptionID);
				                                                 
				moveCompleteAction = OpenGateUI;
				
				// Level analytics
				SingletonBehaviour<AnalyticManager>.Instance.SendGateReachedEvent(_endOfAreaNode.GateDescriptionID);
			}
			
			// Marked seen now, so on the next state pass a manual gate is in progress and seen.
			SingletonBehaviour<MapProgressController>.Instance.SeenUnlockedNodes.Add(_endOfAreaNode.GateDescriptionID);
			_playerMapToken.MoveToPosition(endOfAreaMapTokenPosition, 1.0f, moveCompleteAction);
		}
		
		return true;
	}
	
	private void PlayEndOfAreaCompleteSequence()
	{
		// Set here too because AreaCompletedFromGateUnlock arrives without passing through
		// MoveTokenToEndOfArea. Nothing in this class clears it, and the end node's sequence
		// finishes by loading the world map.
		_areaEndSequencePlaying = true;
		
		_endOfAreaNode.PlayUnlockSequence(EndOfAreaUnlockComplete);
	}

	/// <summary>
	/// Lets a gate complete the area, then plays the same end sequence as an automatic completion.
	/// </summary>
	public void AreaCompletedFromGateUnlock()
	{
		SingletonBehaviour<MapProgressController>.Instance.AreaCompleted(AreaName);

		PlayEndOfAreaCompleteSequence();
	}	
	
	/// <summary>
	/// Opens the gate as if clicked unless the player is dragging the map at that moment;
	/// _cameraHasMoved is true only between a dragging press and its release.
	/// </summary>
	private void OpenGateUI()
	{
		_endOfAreaNode.SetState(EndOfAreaNode.State.InProgressSeen);
		if(_cameraHasMoved == false)
		{
			_endOfAreaNode.Clicked();
		}
	}
	
	private void EndOfAreaUnlockComplete()
	{
		// Loads the portrait or landscape world-map scene to match the device orientation.
		string currentSceneToLoad = SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == 
			DeviceManager.OrientationType.PORTRAIT ? "WorldMap_Portrait" : "WorldMap_Landscape";
		
		SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.DownloadAndLoadScene(currentSceneToLoad, true, delegate() {
		});
	}
	
	/// <summary>
	/// Marks every just-unlocked node seen and plays its animation. Without token movement, or with
	/// no nodes, it empties the list, opens the furthest level's popup unless the map was entered
	/// from a game, and returns false. Otherwise it picks one node (the first main-path one when
	/// several unlocked) and moves the token to it. That node then becomes the last uncompleted and
	/// current level and is sent to the server. Returns true only in this case.
	/// </summary>
	private bool PlayUnlockLevelNodesSequence(bool movePlayerToken)
	{
		if(_justUnlockedLevelNodes == null)
		{
			return false;
		}
		
		foreach(MapLevelNode node in _justUnlockedLevelNodes)
		{
			SingletonBehaviour<MapProgressController>.Instance.SeenUnlockedNodes.Add(node._UniqueLevelName);
			
			node.PlayUnlockSequence();
		}
		
		if(movePlayerToken == false || _justUnlockedLevelNodes.Count == 0)
		{
			_justUnlockedLevelNodes.Clear();
			if(!(SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.LastLoadedSceneChangeData is GameToMapExchangeData))
			{
				ShowFurthestLevelPopup();
			}
			return false;
		}
		
		MapLevelNode unlockedNode;
		if(_justUnlockedLevelNodes.Count > 1)
		{
			unlockedNode = _justUnlockedLevelNodes.FirstOrDefault(node => node._IsMainPath);
		}
		else
		{
			unlockedNode = _justUnlockedLevelNodes.FirstOrDefault();
		}
		
		if(unlockedNode == null)
		{
			return false;
		}
		
		if(unlockedNode._PreviousNode == null)
		{
			DoStartingNodeUnlock(unlockedNode);
		}
		else
		{
			DoNormalNodeUnlock(unlockedNode);
		}
		
		// Set after the unlock call so that DoNormalNodeUnlock still sees the level the player
		// stood on.
		SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted = unlockedNode._UniqueLevelName;
		SingletonBehaviour<MapProgressController>.Instance.CurrentLevelID = unlockedNode._UniqueLevelName;
		SelfInstantiatingSingleton<Match3.MapServerProgress>.Instance.UpdateMapProgressOnServer(unlockedNode._UniqueLevelName);
		
		_justUnlockedLevelNodes.Clear();
		return true;
	}

	/// <summary>
	/// When this node is the last uncompleted level, UpdatePlayerMapTokenPosition has already
	/// placed the token at the boat; from there it walks to the node with a duration of 1.0.
	/// </summary>
	private void DoStartingNodeUnlock(MapLevelNode unlockedNode)
	{
		SingletonBehaviour<MapCamera>.Instance.LookAtObject(unlockedNode.gameObject, false, false);
		if(_playerMapToken != null)
		{
			Vector3 boatMapTokenPosition = _startingBoat.transform.position;
			boatMapTokenPosition.z = unlockedNode.MapTokenCluster.GetPlayerTokenPosition().z;
			
			Vector3 endOfAreaMapTokenPosition = unlockedNode.GetPlayerTokenPosition();
			
			_playerMapToken.MoveToPosition(endOfAreaMapTokenPosition, 1.0f, delegate() {
				PlayerTokenMovedFromUnlockSequence(unlockedNode);
			});
		}
	}
	
	/// <summary>
	/// If the player's level is not this node's previous level, the token is put on the new node
	/// without walking. Otherwise it starts at the previous node's slot and walks to the new node.
	/// </summary>
	private void DoNormalNodeUnlock(MapLevelNode unlockedNode)
	{
		if(unlockedNode._PreviousNode._UniqueLevelName != SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted)
		{
			SingletonBehaviour<MapCamera>.Instance.LookAtObject(unlockedNode.gameObject, true, false);
			if(_playerMapToken != null)
			{
				unlockedNode.MapTokenCluster.AddPlayerTokenAtPosition(_playerMapToken);
			}
			return;
		}
		
		SingletonBehaviour<MapCamera>.Instance.LookAtObject(unlockedNode.gameObject, false, false);
		if(_playerMapToken != null)
		{
			Vector3 prevMapTokenPosition = unlockedNode._PreviousNode.MapTokenCluster.GetPlayerTokenPosition();
			Vector3 unlockedNodeMapTokenPosition = unlockedNode.GetPlayerTokenPosition();
			
			unlockedNode.MapTokenCluster.AddPlayerTokenAtPosition(_playerMapToken, 0, false);
			_playerMapToken.transform.position = prevMapTokenPosition;
			
			_playerMapToken.MoveToPosition(unlockedNodeMapTokenPosition, 1.0f, delegate() {
				PlayerTokenMovedFromUnlockSequence(unlockedNode);
			});
		}
	}
	
	private void PlayerTokenMovedFromUnlockSequence(MapLevelNode mapLevelNode)
	{
		// Opens the node's popup after the walk only if the player has not pressed the map or
		// tapped a node; nothing in this class sets PlayerHasInteracted back to false.
		if(!PlayerHasInteracted)
		{
			mapLevelNode.Clicked();
		}
	}
	
	/// <summary>
	/// Opens the last uncompleted level's popup as if it were clicked; the first time ever, it also
	/// sets HasSeenMapPopup and saves.
	/// </summary>
	private void ShowFurthestLevelPopup()
	{
		MapLevelNode mapLevelNode = GetMapLevelNode(SingletonBehaviour<PlayerData>.Instance.LastUncompletedLevelAttempted);
		if(mapLevelNode != null)
		{
			mapLevelNode.Clicked();
			
			if(SingletonBehaviour<PlayerData>.Instance.HasSeenMapPopup == false)
			{
				SingletonBehaviour<PlayerData>.Instance.HasSeenMapPopup = true;
				SingletonBehaviour<SaveManager>.Instance.Commit();
			}
		}
	}

	/// <summary>
	/// Linear search of _allNodes that returns null when no node has that name; it needs
	/// BuildPathInformation to have run.
	/// </summary>
	private MapLevelNode GetMapLevelNode(string levelId)
	{
		return _allNodes.FirstOrDefault(node => node._UniqueLevelName == levelId);
	}
	
	/// <summary>
	/// The object's name: a four-character prefix followed by the area number, as in "Area3", which
	/// SetMapPreset relies on.
	/// </summary>
	public string AreaName
	{
		get
		{
			return gameObject.name;
		}
	}

	/// <summary>
	/// The list passed in is not used; friends are read from MapProgressController on the next
	/// frame.
	/// </summary>
	public void FriendsMapProgressUpdated(List<Match3.MapServerProgress.Progress> friendsProgress)
	{
		UpdateFriendProgressNextFrame();
	}

	/// <summary>
	/// Order matters here. The shared elements are created before the first state pass because
	/// spawning the token needs their prefab, and the boat is hidden before that pass may show it
	/// again. The path is built before the state pass and camera setup, which both read the node
	/// lists. The unlock sequence then waits for the top bar.
	/// </summary>
	private void WhenDependenciesAreReady()
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.MAIN_MENU_MUSIC);
		SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.AREA_AMBIENCE);
		
		SetMapPreset();
		SettingsGA.SetCustomArea("Map");
		
		Match3.FriendStatusRefresh.AddFriendProgressUpdateListener(FriendsMapProgressUpdated);
		
		SingletonBehaviour<LoginManager>.Instance.OnLoginSuccess += OnLoginSuccess;
		SingletonBehaviour<PlayerData>.Instance.OnScoresChanged += UpdateMapStateNextFrame;
		SingletonBehaviour<MapProgressController>.Instance.OnNewCurrentLevel += UpdateMapStateNextFrame;
		
		GameObject mapCommonElementsGo = (GameObject)Instantiate(_mapCommonElementsPrefab);
		_mapCommonElements = mapCommonElementsGo.GetComponent<MapCommonElements>();
		
		if(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
		{
			Instantiate(_mapCommonElements.LandscapeMapPopupPrefab);
			SingletonBehaviour<MapLevelLandscapePopup>.Instance.Show(false);
		}

		_startingBoat.SetActive(false);
		
		BuildPathInformation();
		UpdateMapState();
		SetupCamera();
		
		List<int> moshlingCollectionSetsForMapArea = SingletonBehaviour<MapProgressController>.Instance.GetMapAreaMoshlingCollectionSets(AreaName);
		SingletonBehaviour<MoshlingCollectionRoot>.Instance.MoshlingCollectionSetsToShow = moshlingCollectionSetsForMapArea;

		// The top bar's open callback and the already-open case both lead to TopBarOpened.
		if(!SingletonBehaviour<TopBarWindow>.Instance.IsOpen())
		{
			UIWindow<TopBarWindow>.OpenUIWindow(
				SingletonBehaviour<WindowStackController>.Instance.GameWindowStack,
				delegate(object a)
				{
				},
				delegate(object obj)
				{
					TopBarOpened();
				},
				delegate()
				{
				});
		}
		else
		{
			TopBarOpened();
		}
		
		SingletonBehaviour<TopBarWindow>.Instance.UpdateBar();
	}
	
	/// <summary>
	/// Fills the map UI with the area's earned and maximum star counts.
	/// </summary>
	private void MapUILoaded(MapUI mapUI)
	{
		mapUI.SetupForAreaMap();
		int currentStarCount, maxStarCount;
		SingletonBehaviour<MapProgressController>.Instance.GetAreaStarData(
			AreaName, out currentStarCount, out maxStarCount);
		mapUI.SetAreaMapCurrentStarCount(currentStarCount);
		mapUI.SetAreaMapMaxStarCount(maxStarCount);
	}
	
	/// <summary>
	/// In landscape the top bar also shows the star counts. The unlock sequence starts from the
	/// daily tasks' callback when those tasks run, otherwise at once.
	/// </summary>
	private void TopBarOpened()
	{
		SingletonBehaviour<TopBarWindow>.Instance.Show();
		
		if(SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE)
		{
			int currentStarCount, maxStarCount;
			SingletonBehaviour<MapProgressController>.Instance.GetAreaStarData(
				AreaName, out currentStarCount, out maxStarCount);
			SingletonBehaviour<TopBarWindow>.Instance.SetState(TopBarWindow.TopBarState.AREA_MAP);
			SingletonBehaviour<TopBarWindow>.Instance.SetAreaMapCurrentStarCount(currentStarCount);
			SingletonBehaviour<TopBarWindow>.Instance.SetAreaMapMaxStarCount(maxStarCount);
		}
		
		MapUIRoot.WaitForMapUI(MapUILoaded);
		
		MapViewed();
		
		Match3.FriendStatusRefresh.ShouldRefresh = true;
		
		bool didPerformDailyTasks = SingletonBehaviour<DailyTaskManager>.Instance.PerformMapDailyTasks(delegate() {
			StartCoroutine(PlayUnlockSequence());
		});
		
		if(!didPerformDailyTasks)
		{
			StartCoroutine(PlayUnlockSequence());
		}
	}
	
	private void OnApplicationPause(bool paused)
	{
		// resumed
		if(paused)
		{
			return;
		}

		if(!SingletonBehaviour<TopBarWindow>.Instance.IsOpen())
		{
			return;
		}
	}

	/// <summary>
	/// Records when the map was last viewed, using TimeManager's clock.
	/// </summary>
	private void MapViewed()
	{
		SingletonBehaviour<MapProgressController>.Instance.LastTimeMapViewed = TimeManager.Now;
	}

	/// <summary>
	/// Set by map presses and node taps; once true, unlock walks no longer open the node popup on
	/// arrival.
	/// </summary>
	public bool PlayerHasInteracted
	{
		get
		{
			return _playerHasInteracted;
		}
		set
		{
			_playerHasInteracted = value;
		}
	}
}
