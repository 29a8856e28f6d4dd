/*
 * A Unity component that runs one level node on a map. It tracks the node's state, redraws its
 * stars, level number, gummy sprite, moshling reward and animations, and turns taps into a level
 * popup whose callback starts the level. SetupState and the unlock coroutine only set a refresh
 * flag, and Update applies the visuals on the next frame, so several state changes in one frame
 * are drawn once. Pressed and Dragged work as a pair: a press stores the screen position, a move
 * past the drag threshold marks the touch as a drag, and a release without a drag calls Clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QAAutomation.Helpers.FakeInput;

public class MapLevelNode : MonoBehaviour
{
	/// <summary>
	/// Stars in display order; each refresh activates the first n, where n is the player's recorded
	/// star count for this level. For example, 2 stars shows indices 0 and 1 and hides the rest.
	/// </summary>
	public List<GameObject> _Stars = new List<GameObject>();
	/// <summary>
	/// Seconds WaitAndPlayUnlock waits before playing the unlock particles and moving the node to
	/// AvailableSeen.
	/// </summary>
	public float _UnlockDelay = 1f;
	/// <summary>
	/// Caps how many friend tokens SetupFriends spawns, and is passed to the token cluster in
	/// Create.
	/// </summary>
	public int _MaxPlayerTokensToShow = 4;
	/// <summary>
	/// Key used to build LevelNode, look up stars in PlayerData, and pass to the popups and the
	/// scene load.
	/// </summary>
	public string _UniqueLevelName = string.Empty;
	/// <summary>
	/// Main-path nodes show the level's display name; other nodes show "!".
	/// </summary>
	public bool _IsMainPath = true;
	/// <summary>
	/// Multiplied component-wise with the original moshling scale while the node is Completed.
	/// </summary>
	public Vector3 _MoshlingScaleUpWhenReleased = Vector3.one;
	public List<LevelDescription.LevelModeType> _LevelModeTypes = new List<LevelDescription.LevelModeType>();

	/// <summary>
	/// Starts as an empty delegate so it can be invoked without a null check; OnDestroy resets it
	/// to drop all subscribers.
	/// </summary>
	public event Action<MapLevelNode> OnNodeTapped = delegate { };

	/// <summary>
	/// Distance in FakeInput.mousePosition units beyond which a touch counts as a drag rather than
	/// a tap.
	/// </summary>
	private const float DRAG_THRESHOLD_DISTANCE = 30f;
	/// <summary>
	/// Cached so the moshling asset is loaded at most once per node while it stays assigned;
	/// OnDestroy clears it.
	/// </summary>
	private Texture loadedMoshlingTexture;

	public tk2dSprite _GummySprite;
	public tk2dSprite _EyesSprite;
	public GameObject _BubbleParent;
	public Transform _GummyRoot;
	public MapLevelNode _PreviousNode;
	public UILabel _LevelNumber;
	private MapTokenCluster _mapTokenCluster;

	public bool _IsGateNode;

	public UITexture _Moshling;

	public GameObject _UnlockParticlesPrefab;
	public GameObject _HighlightParticlesPrefab;

	private List<string> _friendIDs;
	private ParticleSystem _unlockParticles;
	private ParticleSystem _highlightParticles;

	/// <summary>
	/// Set by SetupState and WaitAndPlayUnlock and cleared by Update after it redraws.
	/// </summary>
	private bool nodeNeedsRefresh;
	/// <summary>
	/// True once the current touch has passed the drag threshold; reset on every release.
	/// </summary>
	private bool hasBeenDragged;

	/// <summary>
	/// Null until the first press, so Dragged ignores drag events that arrive before any press.
	/// </summary>
	private Vector2? _initialScreenTouchPosition;

	/// <summary>
	/// Captured in Awake so each refresh returns the gummy root to its starting scale and position.
	/// </summary>
	private Vector3 _originalScale = Vector3.one;
	private Vector3 _originalPosition = Vector3.zero;
	/// <summary>
	/// Stays zero when _Moshling is unassigned; ShowMoshling returns before using it in that case.
	/// </summary>
	private Vector3 _originalMoshlingScale = Vector3.zero;

	private LevelNode _levelNode;

	private List<PlayerMapToken> _playerMapTokens = new List<PlayerMapToken>();

	public LevelNode LevelNode
	{
		get
		{
			// Built on first access. If construction returns null, the next access tries again,
			// and Update disables the component.
			if( _levelNode == null )
			{
				_levelNode = LevelDescriptionUtils.ConstructCorrectLevelDescription( _UniqueLevelName );
			}
			return _levelNode;
		}
	}

	public Animation _PulsingAnimation;
	public Animation _BlinkingAnimation;

	public bool HasMoshling
	{
		get;
		private set;
	}

	public State CurrentState
	{
		get;
		private set;
	}

	public MapTokenCluster MapTokenCluster
	{
		get
		{
			// Searched once among children, including this object. It throws if none is found,
			// which is why Create builds a cluster for every generated node.
			if( _mapTokenCluster == null )
			{
				_mapTokenCluster = this.GetComponentInChildren<MapTokenCluster>();
			}
			if( _mapTokenCluster == null )
			{
				throw new InvalidOperationException( "Map level node " + this.name + " is missing its token cluster" );
			}

			return _mapTokenCluster;
		}
	}

	/// <summary>
	/// A node for a map built from the area data: collider, level number, three stars and a token
	/// cluster.
	/// </summary>
	public static MapLevelNode Create( Transform parent, string levelId, Vector3 localPosition )
	{
		// The object is named after the level id. The BoxCollider gives the node a collider so
		// touch events can reach it.
		GameObject go = new GameObject( levelId );
		go.transform.parent = parent;
		go.transform.localPosition = localPosition;
		go.AddComponent<BoxCollider>();
		MapLevelNode node = go.AddComponent<MapLevelNode>();
		node._UniqueLevelName = levelId;
		node._LevelNumber = new GameObject( "_LevelNumber" ).AddComponent<UILabel>();
		node._LevelNumber.transform.parent = go.transform;
		for( int i = 1; i <= 3; i++ )
		{
			GameObject star = new GameObject( "Star" + i );
			star.transform.parent = go.transform;
			// Stars start hidden; Update turns on as many as the player has earned.
			star.SetActive( false );
			node._Stars.Add( star );
		}
		// Receives the field's default value, because nothing changes it between AddComponent and
		// this call.
		MapTokenCluster.Create( go.transform, node._MaxPlayerTokensToShow );
		return node;
	}

	void Awake()
	{
		if( _GummyRoot != null )
		{
			_originalScale = _GummyRoot.localScale;
			_originalPosition = _GummyRoot.localPosition;
		}

		if( _Moshling != null )
		{
			_originalMoshlingScale = _Moshling.transform.localScale;
		}

		// Routes this object's press and drag events into the tap-versus-drag logic below.
		UIEventListener.Get( gameObject ).onPress = delegate(GameObject go, bool state) { Pressed( state ); };
		UIEventListener.Get( gameObject ).onDrag = delegate(GameObject go, Vector2 delta) { Dragged(); };

		// Replaces any inspector-assigned pulsing animation with the first Animation found on this
		// object or its children.
		_PulsingAnimation = GetComponentInChildren<Animation>();
	}

	void OnEnable()
	{
		// Reapplies the animations for the current state whenever the node is re-enabled.
		SetupAnimations();
	}

	void Update()
	{
		if( nodeNeedsRefresh )
		{
			if( LevelNode == null )
			{
				// Disabling the component stops further Update calls, so a node without level data
				// is never redrawn until it is re-enabled.
				enabled = false;
				return;
			}
			if( _GummyRoot != null )
			{
				_GummyRoot.localScale = _originalScale;
				_GummyRoot.localPosition = _originalPosition;
			}
			SetupLevelNumber();
			int stars = 0;
			// Stars default to 0, hiding them all, when there is no player data or no entry for
			// this level.
			if( PlayerData.Instance != null && PlayerData.Instance.LevelStars != null && PlayerData.Instance.LevelStars.ContainsKey( _UniqueLevelName ) )
			{
				stars = PlayerData.Instance.LevelStars[_UniqueLevelName];
			}
			for( int i = 0; i < _Stars.Count; i++ )
			{
				GameObject star = _Stars[i];
				star.gameObject.SetActive( i < stars );
			}

			SetupGummy();

			SetupAnimations();
			nodeNeedsRefresh = false;
		}
	}

	/// <summary>
	/// Shows or hides the reward bubble and the moshling texture. The moshling is shown only when a
	/// reward name exists, and a failed texture load throws.
	/// </summary>
	void ShowMoshling( bool showMoshling, bool showBubble )
	{
		if( _BubbleParent != null )
		{
			_BubbleParent.SetActive( showBubble );
		}

		if( _Moshling == null )
		{
			return;
		}

		if( !showMoshling )
		{
			_Moshling.enabled = false;
			return;
		}

		if( showMoshling && !showBubble )
		{
			// Without a bubble, the moshling's parent is shrunk to 0.1 and a randomly chosen idle
			// animation starts.
			_Moshling.transform.parent.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			StartCoroutine(ShowRandomMoshlingAnimation());
		}


		if( LevelNode is LevelDescription == false )
		{
			throw new Exception( "Trying to set a moshling on a level node that isn't a Level Description" );
		}
		
		LevelDescription levelNodeDescription = LevelNode as LevelDescription;
		string moshlingName = levelNodeDescription.MoshlingReward;

		// An empty reward name hides both the moshling and the bubble.
		if( moshlingName != string.Empty )
		{
			if( loadedMoshlingTexture == null )
			{
				string path = string.Format( "Textures/Moshlings/{0}", moshlingName );
				string bundleName = string.Format( "Moshling_{0}", moshlingName );
				// The asset key has the form "bundle:path". For reward Foo it is
				// "Moshling_Foo:Textures/Moshlings/Foo".
				loadedMoshlingTexture = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<Texture>( string.Format( "{0}:{1}", bundleName, path ) );
				
				if( !loadedMoshlingTexture )
				{
					throw new Exception( "Moshling Texture Not Loaded" );
				}
			}

			_Moshling.mainTexture = loadedMoshlingTexture;
			_Moshling.enabled = true;
			if( CurrentState == State.Completed )
			{
				_Moshling.transform.localScale = Vector3.Scale(_originalMoshlingScale, _MoshlingScaleUpWhenReleased);
			}
			else
			{
				_Moshling.transform.localScale = _originalMoshlingScale;

			}

		}
		else
		{
			_Moshling.enabled = false;

			if( _BubbleParent != null )
			{
				_BubbleParent.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Chooses the gummy, eyes and moshling visuals for the current state. Locked or unseen nodes
	/// show the inactive sprite, and eyes only when there is a reward. Seen or completed nodes show
	/// a mode-coloured gummy when there is no reward, and otherwise the moshling.
	/// </summary>
	void SetupGummy()
	{
		switch( CurrentState )
		{
			case State.Unavailable:
			case State.AvailableUnseen:
				if( _GummySprite != null )
				{
					_GummySprite.SetSprite( "node_inactive" );
					_GummySprite.gameObject.SetActive( true );
				}

				if( LevelNode is LevelDescription == false )
				{
					throw new Exception( "Trying to set a moshling on a level node that isn't a Level Description" );
				}
				
				LevelDescription levelDescription = LevelNode as LevelDescription;
				if( _EyesSprite != null )
				{
					_EyesSprite.gameObject.SetActive( !string.IsNullOrEmpty( levelDescription.MoshlingReward ) );
				}

				ShowMoshling( false, false );

				break;
			case State.AvailableSeen:
			case State.Completed:
				if( _GummySprite != null )
				{
					if( LevelNode is LevelDescription == false )
					{
						throw new Exception( "Trying to set a moshling on a level node that isn't a Level Description" );
					}
					LevelDescription node = LevelNode as LevelDescription;

					if( node.MoshlingReward == string.Empty )
					{
						string spriteName = GetGummySpriteForGameMode( node.LevelMode );
						_GummySprite.SetSprite( spriteName );
						_GummySprite.gameObject.SetActive( true );
					}
					else
					{
						_GummySprite.gameObject.SetActive( false );
					}
				}
				if( _EyesSprite != null )
				{
					_EyesSprite.gameObject.SetActive( false );
				}
					
				// The bubble stays visible only until the level is completed.
				ShowMoshling( true, CurrentState != State.Completed );
					break;
		}
	}

	void SetupAnimations()
	{
		if( _BlinkingAnimation != null )
		{
			if( CurrentState == State.Unavailable )
			{
				// A random start point keeps neighbouring locked nodes from blinking in unison.
				_BlinkingAnimation[ "EyeBlink" ].normalizedTime = UnityEngine.Random.Range( 0f, 1f );
				_BlinkingAnimation.Play();
			}
			else
			{
				_BlinkingAnimation.Stop();
			}
		}

		if( _PulsingAnimation != null )
		{
			if( CurrentState == State.AvailableSeen )
			{
				_PulsingAnimation.Play();
			}
			else
			{
				_PulsingAnimation.Stop();
			}
		}

		if( CurrentState == State.AvailableSeen )
		{
			// Highlight particles are created once on entering AvailableSeen and destroyed on
			// leaving it, so repeated refreshes never stack copies.
			if( _HighlightParticlesPrefab != null && _highlightParticles == null )
			{
				GameObject highlightParticles = (GameObject)Instantiate( _HighlightParticlesPrefab );
				highlightParticles.transform.SetParentMaintainingTransform( transform );
				_highlightParticles = highlightParticles.GetComponent<ParticleSystem>();
				_highlightParticles.Play();
			}
		}
		else
		{
			if( _highlightParticles != null )
			{
				_highlightParticles.Stop();
				Destroy( _highlightParticles.gameObject );
				_highlightParticles = null;
			}
		}
	}

	void SetupLevelNumber()
	{
		if( LevelNode is LevelDescription == false )
		{
			throw new Exception( "Trying to set a level number on a level node that isn't a Level Description" );
		}
		LevelDescription levelNodeDescription = LevelNode as LevelDescription;
		
		if( _LevelNumber != null )
		{
			if(_IsMainPath)
			{
				_LevelNumber.FormatFromLocaKey(levelNodeDescription.DisplayLevelName);
			}
			else
			{
				_LevelNumber.FormatFromLocaKey("!");
			}
		}
	}

	void Pressed( bool down )
	{
		// The position is read on both press and release, but only a press stores it.
		Vector2 screenPosition = FakeInput.mousePosition;

		if( down )
		{
			_initialScreenTouchPosition = screenPosition;
		}

		if( !down )
		{
			if( hasBeenDragged )
			{
				// A touch that turned into a drag is released without opening anything.
				NGUITouchFallThrough.Instance.AddTouchToFallthrough(false);
			}
			else
			{
				Clicked();
			}
			
			hasBeenDragged = false;
		}
	}

	void Dragged()
	{
		if( _initialScreenTouchPosition == null || hasBeenDragged == true )
		{
			return;
		}

		Vector2 screenPosition = FakeInput.mousePosition;

		// For example, a press at (100,100) and a current position of (120,125) give a distance of
		// about 32, which exceeds 30, so the touch becomes a drag.
		float dragDistance = ((Vector2) screenPosition - _initialScreenTouchPosition.Value).magnitude;
		if( dragDistance > DRAG_THRESHOLD_DISTANCE )
		{
			hasBeenDragged = true;
			NGUITouchFallThrough.Instance.AddTouchToFallthrough(true);
		}
	}

	/// <summary>
	/// Public so it can also be called directly. It does nothing while the map cannot be interacted
	/// with or has no level data. Only LEVEL nodes that are not Unavailable open a popup, landscape
	/// or portrait depending on device orientation, and then send analytics and raise OnNodeTapped.
	/// </summary>
	public void Clicked()
	{
		if( !MapArea.Instance.CanBeInteractedWith )
		{
			return;	
		}

		if( LevelNode == null )
		{
			return;
		}

		if( LevelNode.NodeType == LevelNode.LevelNodeType.LEVEL )
		{
			if( CurrentState != State.Unavailable )
			{
				if( SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE )
				{
					MapLevelLandscapePopup.Instance.Setup( _UniqueLevelName, PlayLevel, gameObject );
					MapLevelLandscapePopup.Instance.Show( true );
				}
				else
				{
					MapLevelPortraitPopup.SetupAndOpen( _UniqueLevelName, PlayLevel );
				}

				ButtonAnalyticsSender.SendAnalyticsEvent( transform.GetHierachyPath() );

				OnNodeTapped(this);
			}
		}
	}

	/// <summary>
	/// Callback handed to the level popups. It closes open windows, records the level as loaded and
	/// current, caches the area's moshling bundle, then loads the Game scene with the level data.
	/// It returns silently when the object pool container does not exist.
	/// </summary>
	void PlayLevel()
	{
		if( LevelNode is LevelDescription == false )
		{
			throw new Exception( "Trying to play a level that isn't a level node that isn't a Level Description" );
		}

		if( GameObjectPoolContainer.Instance == null )
		{
			return;
		}
			
		LevelDescription levelToPlay = LevelNode as LevelDescription;

		if( WindowStackController.IsReady )
		{
			WindowStackController.Instance.GameWindowStack.CloseAllWindows();
		}

		PlayerData.Instance.LevelLoaded( _UniqueLevelName );
		MenuToGameExchangeData sceneData = new MenuToGameExchangeData( levelToPlay );

		MapProgressController.Instance.CurrentLevelID = _UniqueLevelName;

		MapProgressController.Instance.CacheCurrentAreasMoshlingBundle();
		SelfInstantiatingSingletonBehaviour<SceneLoader>.Instance.DownloadAndLoadScene( "Game", sceneData, true, () => { } );
	}

	public void SetupFriends( List<Match3.MapServerProgress.Progress> friends, PlayerMapToken mainPlayerToken )
	{
		// The player's own Facebook id is excluded, so only friends get tokens.
		_friendIDs = friends.Where( score => score.FacebookID != PlayerData.Instance.FacebookUserId ).Select( score => score.FacebookID ).ToList();
		
		// Remove any previous player tokens we may have added when we go back to the same node.
		MapTokenCluster.ClearExceptPlayer( mainPlayerToken );

		// Spawns min(max, friend count) tokens. For example, 6 friends with a max of 4 gives 4
		// tokens with border depths -1 to -4, so earlier friends draw with higher depth.
		for( int i = 0; i < _MaxPlayerTokensToShow && i < _friendIDs.Count; i++ )
		{
			PlayerMapToken token = MapArea.Instance.SpawnPlayerToken( _friendIDs[i] );
			
			if( MapTokenCluster.AddPlayerTokenAtNextPosition( token ) )
			{
				token._Border.depth = -( i + 1 );
				// Only tokens the cluster accepted are tracked.
				_playerMapTokens.Add( token );
			}
		}
	}

	/// <summary>
	/// Records the new state and flags a redraw. Nodes without a level description are forced to
	/// Unavailable. HasMoshling is true only for LEVEL nodes in Dig or Drop mode.
	/// </summary>
	public void SetupState( State currentState )
	{
		LevelDescription levelNodeDescription = LevelNode as LevelDescription;
		
		CurrentState = currentState;
		nodeNeedsRefresh = true;
		HasMoshling = false;

		if( levelNodeDescription == null )
		{
			CurrentState = State.Unavailable;
		}
		else if( levelNodeDescription.NodeType == LevelNode.LevelNodeType.LEVEL )
		{
			HasMoshling = levelNodeDescription.LevelMode == LevelDescription.LevelModeType.Dig || levelNodeDescription.LevelMode == LevelDescription.LevelModeType.Drop;
		}
	}

	private static string GetNumberBackgroundSpriteForGameMode( LevelDescription.LevelModeType levelModeType )
	{
		switch(levelModeType)
		{
		case LevelDescription.LevelModeType.Dig:
			return "disc_orange";
		case LevelDescription.LevelModeType.Clear:
			return "disc_scarlet";
		case LevelDescription.LevelModeType.Harvest:
			return "disc_cyan";
		case LevelDescription.LevelModeType.Home:
			return "disc_burgundy";
		case LevelDescription.LevelModeType.Score:
			return "disc_lime";
		case LevelDescription.LevelModeType.SuperMerge:
			return "disc_purple";
		case LevelDescription.LevelModeType.Drop:
			return "disc_navy";
		default:
			return "disc_navy";
		}
	}

	/// <summary>
	/// Throws for any mode without a sprite, so a new mode needs an entry here before a seen or
	/// completed node of that mode without a reward is refreshed.
	/// </summary>
	private static string GetGummySpriteForGameMode( LevelDescription.LevelModeType levelModeType )
	{
		switch(levelModeType)
		{
		case LevelDescription.LevelModeType.Dig:
			return "node_orange";
		case LevelDescription.LevelModeType.Clear:
			return "node_scarlet";
		case LevelDescription.LevelModeType.Harvest:
			return "node_cyan";
		case LevelDescription.LevelModeType.Home:
			return "node_burgundy";
		case LevelDescription.LevelModeType.Score:
			return "node_lime";
		case LevelDescription.LevelModeType.SuperMerge:
			return "node_purple";
		case LevelDescription.LevelModeType.Drop:
			return "node_navy";
		default:
			throw new InvalidOperationException( "No sprite set for level mode " + levelModeType );
		}
	}
	
	private static Color GetParticleColorForGameMode( LevelDescription.LevelModeType levelModeType )
	{
		switch(levelModeType)
		{
			case LevelDescription.LevelModeType.Dig:
				return Color.red;
			case LevelDescription.LevelModeType.Score:
				return Color.blue;
			case LevelDescription.LevelModeType.Clear:
				return Color.yellow;
			case LevelDescription.LevelModeType.Harvest:
				return Color.red;
		case LevelDescription.LevelModeType.SuperMerge:
				return Color.magenta;
			case LevelDescription.LevelModeType.Drop:
				return Color.green;
			case LevelDescription.LevelModeType.Home:
				return Color.cyan;
			default:
				throw new InvalidOperationException( "No color set for level mode " + levelModeType );
		}
	}

	/// <summary>
	/// Particles are instantiated at once but played only after _UnlockDelay.
	/// </summary>
	public void PlayUnlockSequence()
	{
		if( _UnlockParticlesPrefab != null )
		{
			GameObject unlockParticles = (GameObject)Instantiate( _UnlockParticlesPrefab );
			unlockParticles.transform.SetParentMaintainingTransform( transform );
			_unlockParticles = unlockParticles.GetComponent<ParticleSystem>();
		}
		
		StartCoroutine( WaitAndPlayUnlock( _UnlockDelay ) );
	}

	IEnumerator WaitAndPlayUnlock( float delay )
	{
		yield return new WaitForSeconds( delay );
		
		// Particles are tinted by level mode only for LEVEL nodes, and the cast assumes the node
		// is a LevelDescription.
		if( LevelNode.NodeType == LevelNode.LevelNodeType.LEVEL && _unlockParticles != null )
		{
			_unlockParticles.startColor = MapLevelNode.GetParticleColorForGameMode(( (LevelDescription)LevelNode ).LevelMode);
		}

		if( _unlockParticles != null )
		{
			_unlockParticles.Play();
		}
		
		SoundManager.Instance.PlaySound(SoundManager.SoundType.UI_UNLOCK);
		// The state changes after the delay, and the next Update redraws the node as
		// AvailableSeen.
		CurrentState = State.AvailableSeen;
		nodeNeedsRefresh = true;
	}
	
	public Vector3 GetPlayerTokenPosition()
	{
		return MapTokenCluster.GetPlayerTokenPosition();
	}
	
	/// <summary>
	/// Drops the texture references and all OnNodeTapped subscribers.
	/// </summary>
	void OnDestroy()
	{
		if( _Moshling != null )
		{
			_Moshling.mainTexture = null;
		}

		loadedMoshlingTexture = null;

		OnNodeTapped = delegate { };
	}

	IEnumerator ShowRandomMoshlingAnimation()
	{
		Animation moshlingAnimation = _Moshling.GetComponent<Animation>();
		moshlingAnimation.enabled = true;
		// A random 0–1 second wait staggers the start of idle animations across nodes.
		yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 1f));
		// The upper bound of Range(int, int) is exclusive, so with 3 clips the index is 1 to 3,
		// giving "MoshlingCollectionIdle01" to "MoshlingCollectionIdle03".
		int index = UnityEngine.Random.Range(1, moshlingAnimation.GetClipCount() + 1);
		string animationName = "MoshlingCollectionIdle0" + index;
		moshlingAnimation.Play(animationName);
		moshlingAnimation[animationName].speed = UnityEngine.Random.Range(0.8f, 1.5f);
	}

	/// <summary>
	/// Draws a red line to the previous node in the scene view, showing the path between nodes.
	/// </summary>
	void OnDrawGizmos()
	{
		if( _PreviousNode == null ) return;

		Gizmos.color = Color.red;
		Gizmos.DrawLine(transform.position, _PreviousNode.transform.position);
	}

	public enum State
	{
		//Not yet available, in map backlog
		Unavailable,
		
		/// <summary>
		/// Pulses and shows highlight particles; the unlock sequence ends in this state.
		/// </summary>
		AvailableSeen,
		
		/// <summary>
		/// Drawn like Unavailable, with the inactive gummy, but a tap still opens the level popup.
		/// </summary>
		AvailableUnseen,
		
		//Level completed
		Completed
	}
}
