/*
 * Builds and drives the on-screen object for one board gem. The constructor creates a root
 * GameObject with a "Main Sprite" child, borrows a Jelly from a pool, picks a sprite from the
 * gem's type and colour, and adds helmet or dig-target overlays. Pooled dirt fringe planes are
 * added later on request. Every move goes through DoMoveToPosition, which starts a Go tween on
 * forcePosition, or on SpecialMoveProgress for hops; each tween step also rewrites _basePosition,
 * and MovementComplete snaps to it and runs the queued callback. Update must run every frame: once
 * a move ends it plays the landing or swap animation, reapplies _basePosition when flagged, and
 * ticks the Jelly.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Match3;
using CommonTypes;

namespace Match3
{
	/// <summary>
	/// Owns one root GameObject and borrows a Jelly, up to four fringe planes and short-lived
	/// sludge forms from pools; Dispose and RemoveFringes hand the borrowed pieces back.
	/// </summary>
	public class GemView : IDisposable
	{
		/// <summary>
		/// Chooses the speed setting in DoMoveToPosition and the post-move animation in
		/// ShowMovementAnim: FALL leads to Bounce, SWAP to Swap, and OTHER to nothing.
		/// </summary>
		public enum GemMoveType
		{
			SWAP,
			FALL,
			OTHER
		}
		
		/// <summary>
		/// HOP is set only when IsBounceMove picks a hop; UpdateSpecialMove does nothing while the
		/// type is NONE.
		/// </summary>
		public enum SpecialMoveType
		{
			NONE,
			HOP
		}
		
		protected const float SELECTED_ANIM_TIME = 0.1f;
		protected const float UNSELECTED_ANIM_TIME = 0.05f ;

		protected const float END_OF_MOVEMENT_ANIM_THRESHOLD = 0.1f;
		private const float SLUDGE_SCALE_TIME = 1;
		private const float SLUDGE_SCALE_DELAY_TIME = 0.25f;
		private const float SLUDGE_MOVE_TIME = 0.5f;

		public const float DIRT_TILE_PIXEL_TO_BOARD_UNITS = 0.008333334f;
		private const float TILE_FRINGE_SIZE_MULTIPLIER_OFFSET = 0.0033333336f;

		/// <summary>
		/// Where the current move began; UpdateHop interpolates from here toward
		/// _targetMovePosition.
		/// </summary>
		protected UnityEngine.Vector2 _startMovePosition = UnityEngine.Vector2.zero;
		/// <summary>
		/// Scale of the squishable Jelly when a hop starts; the hop's squash factors multiply it,
		/// and the landing phase returns to it.
		/// </summary>
		protected UnityEngine.Vector3 _startLocalScale = UnityEngine.Vector3.one;
		/// <summary>
		/// Resting position. MovementComplete and a flagged Update write it back into the
		/// transform, and the forcePosition setter updates it, so a tween on forcePosition keeps it
		/// in step with the gem.
		/// </summary>
		protected Vector2 _basePosition = Vector2.zero;

		/// <summary>
		/// Only one move tween is kept; DoMoveToPosition and RemovedFromBoard destroy it before
		/// dropping it.
		/// </summary>
		protected GoTween _moveTween = null;
		/// <summary>
		/// Non-null while a move is under way. Update treats null as "not moving" and then lets
		/// ShowMovementAnim run.
		/// </summary>
		protected Vector2? _targetMovePosition = null;
		protected bool _wasMovingLastFrame = false;
		/// <summary>
		/// Callbacks are added with +=, so when a new move starts before the last one has
		/// completed, both callers' callbacks run together at the next MovementComplete.
		/// </summary>
		protected Action _moveCompletedCallback;

		/// <summary>
		/// Starts true so that no bounce or swap plays before the first move. DoMoveToPosition
		/// clears it, and ShowMovementAnim sets it again after playing once.
		/// </summary>
		protected bool _playedMovementAnim = true;

		/// <summary>
		/// Keeps MoveImpactCallback to one call per move: the hop sets it on landing, and plain
		/// tweens set it on completion.
		/// </summary>
		private bool _moveImpactPlayed = false;
		
		/// <summary>
		/// Starts as an empty delegate so it can be invoked without a null check.
		/// </summary>
		public Action MoveImpactCallback = delegate {};

		protected BoardView _boardView = null;
		protected GemMoveType _gemMoveType;
		protected CommonTypes.Direction _gemMoveDirection;

		/// <summary>
		/// When true, the next Update copies _basePosition into the transform and then clears the
		/// flag.
		/// </summary>
		protected bool _updatePosition = false;

		public Animation _Animation = null;

		public GameObject _GameObject = null;
		private GameObject _parentGO = null;
		private GameObject _mainSpriteGO = null;
		/// <summary>
		/// Order matters here: the root GameObject must exist before AddToParent reparents it, and
		/// the Jelly must exist before SetSprite, Enable and SetDesaturation, which all call into
		/// it.
		/// </summary>
		public GemView(BoardView boardView, GemInfo gemInfo, 
		               Vector2 startPosition, GameObject parent, RenderTexture clippingMask, 
		               float desaturation, GameObjectPoolContainer gameObjectPoolContainer) 
		{
			this.GemInfo = gemInfo;
			
			ReadyToDestroy = false;
			IsFromInitialBoardFill = false;
			
			_clippingMask = clippingMask;
			
			_boardView = boardView;
			
			//what tyle do we are on right know..
			var baseTileType = TileType.NORMAL;
			// A position with no tile view falls back to NORMAL, and that value is what
			// Jelly.Setup receives as the base tile type.
			var baseTile = _boardView.GetTileViewForPosition(gemInfo.Position);
			if(baseTile != null)
			{
				baseTileType = baseTile.TileType;
			}
			
			_GameObject = new GameObject("GemView");
			
			_mainSpriteGO = new GameObject("Main Sprite");
			_mainSpriteGO.transform.SetParentMaintainingTransform(_GameObject.transform);
			
			AddToParent(parent);
			
			// The Jelly object comes from the shared pool for the Jelly prefab and goes back there
			// in Dispose. It is parented under Main Sprite so the gem-size scale set below applies
			// to it.
			var pool = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(SingletonBehaviour<BoardViewSetup>.Instance._JellyPrefab);
			_animatedGemGO = pool.GetPooledObject() as GameObject;
			_jelly = _animatedGemGO.GetComponent<Jelly>();
			_jelly.Setup(gemInfo, baseTileType);
			_animatedGemGO.transform.SetParentMaintainingTransform(_mainSpriteGO.transform); //Have the Jelly as a scaleable child of GameObject
			_animatedGemGO.SetLayerRecursively(Defines.GemsLayer);

			_Animation = _animatedGemGO.GetComponentInChildren<Animation> ();

			// These delegates let the Jelly report back: it can mark this view or the view being
			// replaced ready to destroy, hide the overlays, swap the sprite, or report an FX it
			// played.
			_jelly.JellyReadyToDestroy = JellyReadyToDestroy;
			_jelly.ReplacedGemCanBeRemoved = ReplacedGemCanBeRemoved;
			_jelly.HideGemComponents = HideGemComponents;
			_jelly.ChangeSprite = ChangeSprite;
			_jelly.JellyPlayedFX = JellyPlayedFXType;
			_sludgeFormPool = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(SingletonBehaviour<BoardViewSetup>.Instance._SludgeFormPrefab);
			
			// Gem size goes on the Main Sprite child rather than the root, so SetScale on the root
			// multiplies on top of it.
			_mainSpriteGO.transform.localScale = new UnityEngine.Vector3(Defines.GemWidth, Defines.GemHeight, 1);
		
			_spriteName = string.Empty;
			_spriteAtlas = Jelly.SpriteAtlasType.JELLY;
			UnityEngine.Vector2 gemSpriteScale = Vector2.one;

			// Moshling-style targets use the board's reward asset and the MOSHLING atlas only when
			// a reward exists; otherwise they take the normal sprite lookup in the else branch.
			if ((gemInfo.Type == GemType.DIG_VICTORY
			    || gemInfo.Type == GemType.DROPPABLE_MOSHLING
			    || gemInfo.Type == GemType.HOME_TARGET)
			    && boardView.GetMoshlingReward() != null)
			{
				_spriteName = boardView.GetMoshlingReward().AssetName;
				_spriteAtlas = Jelly.SpriteAtlasType.MOSHLING;
			}
			else
			{
				// A random value is passed to GemSpriteName, so two gems of the same type and
				// colour may get different sprite names.
				_spriteName = GemUtils.GemSpriteName(gemInfo.Type, gemInfo.Color, UnityEngine.Random.value);
				gemSpriteScale = GemUtils.GetGemUVScale(gemInfo.Type);
			}

			// The desaturation argument reaches _desaturation only through SetSprite; with an
			// empty name that field keeps its default of 0, and that is the value SetDesaturation
			// below receives.
			if(_spriteName != string.Empty)
			{
				SetSprite(_spriteName, _spriteAtlas, desaturation, gemSpriteScale);
			}

			// The z of -0.1 is set once here; SetPosition later changes only x and y, so it keeps
			// this z.
			var newPos = new Vector3(startPosition.x, startPosition.y, -0.1f);
			_GameObject.transform.localPosition = newPos;
			// Reads back the local position just set, so the first MovementComplete or flagged
			// Update leaves the gem where it started.
			_basePosition = position;

			if(gemInfo.Type == GemType.BOMB)
			{
				SetCounter(gemInfo.BombTurnsRemaining);
			}

			// For these types TouchDown still plays its sound switch but skips the touch
			// animation.
			if(gemInfo.Type == GemType.ROCK || 
			   gemInfo.Type == GemType.DIG_TARGET || 
			   gemInfo.Type == GemType.DIG_VICTORY ||
			   gemInfo.Type == GemType.DROPPABLE_MOSHLING ||
			   gemInfo.Type == GemType.HOME_TARGET	||
			   gemInfo.Type == GemType.BLOCKER_1_LIFE ||
			   gemInfo.Type == GemType.BLOCKER_2_LIVES ||
			   gemInfo.Type == GemType.BLOCKER_3_LIVES ||
			   gemInfo.Type == GemType.BLOCKER_4_LIVES ||
			   gemInfo.Type == GemType.BLOCKER_5_LIVES ||
			   gemInfo.Type == GemType.CREEP ||
			   gemInfo.Type == GemType.CREEP_SPAWNER)
			{
				ShouldAnimateOnTouch = false;
			}
			else
			{
				ShouldAnimateOnTouch = true;
			}
			
			_jelly.SetIdleType(Jelly.IdleAnimationType.STANDARD);
			
			// RenderingOnBoard starts false, so this first Enable always runs its body.
			Enable();

			// Overlays are built after the root has been parented, because they copy its layer.
			SetupVisualExtras(gemInfo.Type);
			
			SetDesaturation(_desaturation);
		}
		
		public bool RenderingOnBoard
		{
			get; set;
		}
		
		/// <summary>
		/// Recomputed on every read from the current world position, so during a tween it reports
		/// the cell the gem is passing over.
		/// </summary>
		public CommonTypes.Vector2Int ModelPosition
		{
			get
			{
				return _boardView.GetModelPositionFromWorldPosition(GetWorldPosition());
			}
		}
		
		public bool IsWithinVisibleBounds
		{
			get
			{
				return _boardView.IsWithinVisibleBounds(ModelPosition);
			}
		}

		/// <summary>
		/// Set only in the constructor from the first gem type; ChangeGemInfo and RefreshVisual
		/// leave it as it was.
		/// </summary>
		bool ShouldAnimateOnTouch { get; set; }
		
		/// <summary>
		/// The fringes and the Jelly sit under _GameObject, so they are handed back to their pools
		/// before the root is destroyed.
		/// </summary>
		public void Dispose()
		{
			RemoveFringes();
			
			if (_animatedGemGO)
			{
				var pool = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(SingletonBehaviour<BoardViewSetup>.Instance._JellyPrefab);
				pool.ReturnToPool(_animatedGemGO);
			}

			if (_jelly != null)
			{
				_jelly.Reset();
				_animatedGemGO = null;
				_jelly = null;
			}
			
			if(_GameObject != null)
			{
				GameObject.Destroy(_GameObject);
			}
		}
		
		/// <summary>
		/// The mask is stored so that fringes created later get it in their Setup; the pieces that
		/// already exist receive it now.
		/// </summary>
		public void SetClippingMask(RenderTexture clippingMask)
		{
			_clippingMask = clippingMask;
			
			if (_jelly)
			{
				_jelly.SetClippingMask(clippingMask);
			}

			if (_northFringePlane)
			{
				_northFringePlane.SetClippingMask(clippingMask);
			}
			
			if (_eastFringePlane) 
			{
				_eastFringePlane.SetClippingMask(clippingMask);
			}
			
			if (_southFringePlane)
			{
				_southFringePlane.SetClippingMask(clippingMask);
			}

			if (_westFringePlane)
			{
				_westFringePlane.SetClippingMask(clippingMask);
			}
		}
		
		/// <summary>
		/// Only the Jelly is told about the new info here; this view's own sprite selection,
		/// overlays and ShouldAnimateOnTouch are not rerun.
		/// </summary>
		public void ChangeGemInfo(GemInfo gemInfo)
		{
			this.GemInfo = gemInfo;
			
			var baseTileType = TileType.NORMAL;
			var baseTile = _boardView.GetTileViewForPosition(gemInfo.Position);
			if(baseTile != null)
			{
				baseTileType = baseTile.TileType;
			}

			if(_jelly != null)
			{
				_jelly.ChangeGemInfo(gemInfo, baseTileType);
			}
		}
		
		/// <summary>
		/// The setter goes through MoveDirectlyToPosition, so it also sets _basePosition and flags
		/// the next Update. The Go tweens in DoMoveToPosition name this property by the string
		/// "forcePosition", so renaming it breaks plain moves.
		/// </summary>
		public Vector2 forcePosition
		{
			get
			{ 
				return GetPosition();
			}
			set
			{
				MoveDirectlyToPosition(value);
			}
		}

		
		/// <summary>
		/// The setter only moves the transform, keeping its z; _basePosition is untouched, so a
		/// later MovementComplete or flagged Update can move the gem back.
		/// </summary>
		public Vector2 position
		{
			get
			{ 
				return GetPosition();
			}
			set
			{
				SetPosition(value);
			}
		}
		
		/// <summary>
		/// Each setter reads position for the other axis; for example, positionX = 3 on a gem at
		/// (1, 2) gives (3, 2).
		/// </summary>
		public float positionX
		{
			get
			{ 
				return position.x;
			}
			set
			{
				position = new Vector2(value, position.y);
			}
		}
		
		public float positionY
		{
			get
			{
				return position.y;
			}
			set
			{
				position = new Vector2(position.x, value);
			}
		}
		
		/// <summary>
		/// Uniform scale of the root; the getter reports only the x component.
		/// </summary>
		public float scale
		{
			get
			{ 
				return GetScale();
			}
			set
			{
				SetScale(value);
			}
		}
		
		/// <summary>
		/// Set by the Jelly's JellyReadyToDestroy callback, by Explode when the Jelly is inactive,
		/// or by the replacing view's ReplacedGemCanBeRemoved.
		/// </summary>
		public bool ReadyToDestroy
		{
			get; set;
		}

		public GemInfo GemInfo
		{
			get; protected set;
		}

		/// <summary>
		/// The first Bounce clears it, so only the first landing after an initial fill is silent.
		/// </summary>
		public bool IsFromInitialBoardFill
		{
			get; set;
		}
		
		/// <summary>
		/// Calls straight into the Jelly, so it needs the Jelly to be present, as it is between
		/// construction and Dispose.
		/// </summary>
		public void SetPlaybackSpeed(float playBackSpeed)
		{
			_jelly.PlayBackSpeed = playBackSpeed;
		}

		/// <summary>
		/// Position relative to the parent set in AddToParent; returns zero once the root is gone.
		/// </summary>
		public Vector2 GetPosition()
		{
			if(_GameObject != null)
			{
				return new Vector2(_GameObject.transform.localPosition.x, _GameObject.transform.localPosition.y);
			}
			
			return Vector2.zero;
		}

		public Vector2 GetWorldPosition()
		{
			if(_GameObject != null)
			{
				return new Vector2(_GameObject.transform.position.x, _GameObject.transform.position.y);
			}
			
			return Vector2.zero;
		}
		
		/// <summary>
		/// Keeps the current z, so a depth offset such as the temporary -0.2 used for sludge
		/// survives 2D moves.
		/// </summary>
		public void SetPosition(Vector2 _position)
		{
			if(_GameObject != null)
			{
				var pos = _GameObject.transform.localPosition;
				var newPos = new Vector3(_position.x, _position.y, pos.z);
				_GameObject.transform.localPosition = newPos;
			}
		}

		public float GetScale()
		{
			if(_GameObject != null)
			{
				return _GameObject.transform.localScale.x;
			}
			
			return 1.0f;
		}
		
		/// <summary>
		/// The clamp is a floor: SetScale(0) and SetScale(-2) both give a scale of 0.0001.
		/// </summary>
		public void SetScale(float _scale)
		{
			if(_scale <= 0.0001)
				_scale = 0.0001f;

			var newScale = new Vector3(_scale, _scale, 1);
			if(_GameObject != null)
			{
				_GameObject.transform.localScale = newScale;
			}
		}

		public void SetCounter(int counter)
		{
		}
		
		/// <summary>
		/// GemInfo is replaced before RefreshVisual runs, so the type comparison inside
		/// RefreshVisual finds the types equal and no blocker-explosion FX plays through this path.
		/// </summary>
		protected virtual void TileUnlocked(GemInfo gemInfo)
		{
			GemInfo = gemInfo;

			RefreshVisual(gemInfo);
		}
		
		/// <summary>
		/// Also serves as the forcePosition setter, so every frame of a plain move tween lands
		/// here.
		/// </summary>
		public virtual void MoveDirectlyToPosition(Vector2 targetPosition)
		{
			position = targetPosition;
			_basePosition = targetPosition;
			_updatePosition = true;
		}

		/// <summary>
		/// Sets up a move: it records the target and start, queues the callback, derives a duration
		/// from the distance and the speed for the move type, and picks a direction for the later
		/// swap animation. It then either completes at once, starts a hop tween, or starts a
		/// position tween. Both tweens end in MovementComplete.
		/// </summary>
		protected virtual void DoMoveToPosition(Vector2 targetPosition, Action moveCompletedCallback, GoEaseType easeType, GemMoveType gemMoveType, bool refreshHalfWay)
		{
			// Arms ShowMovementAnim to play once after this move ends.
			_playedMovementAnim = false;
			_gemMoveType = gemMoveType;

			_targetMovePosition = targetPosition;
			// Captured before any tween runs; UpdateHop interpolates from this point.
			_startMovePosition = forcePosition;
			_moveImpactPlayed = false;
			_moveCompletedCallback += moveCompletedCallback;

			// Speed is in board units per second: a distance of 2 at speed 4 gives a duration of
			// 0.5 seconds.
			float speed = 1;
			switch(gemMoveType)
			{
			case GemMoveType.FALL:
				speed = ViewSettings.Instance.GemFallSpeed;
				break;
			case GemMoveType.SWAP:
				speed = ViewSettings.Instance.GemSwapSpeed;
				break;
			case GemMoveType.OTHER:
			default:
				speed = ViewSettings.Instance.GemDefaultMoveSpeed;
				break;
			}

			var moveVector = targetPosition - forcePosition;
			float distance = moveVector.magnitude;
			float duration = distance / speed;

			// Destroying the old tween stops two tweens from writing forcePosition at the same
			// time.
			if(_moveTween != null)
			{
				_moveTween.destroy();
				_moveTween = null;
			}

			// x is checked first, so a move of (1, -1) records RIGHT. A zero vector leaves the
			// direction from the previous move.
			if(moveVector.x > 0.0f)
			{
				_gemMoveDirection = CommonTypes.Direction.RIGHT;
			}
			else if(moveVector.x < 0.0f)
			{
				_gemMoveDirection = CommonTypes.Direction.LEFT;
			}
			else if(moveVector.y > 0.0f)
			{
				_gemMoveDirection = CommonTypes.Direction.UP;
			}
			else if(moveVector.y < 0.0f)
			{
				_gemMoveDirection = CommonTypes.Direction.DOWN;
			}
				
			// A zero distance, or a negative duration from a negative speed, completes at once, so
			// the callback runs before this method returns.
			if(distance <= 0 || duration <= 0)
			{
				_targetMovePosition = null;
				MovementComplete();
			}
			else
			{
				// Hops ignore the computed duration and the caller's ease: SpecialMoveProgress
				// goes from 0 to 1 linearly over 0.4 seconds, and each step runs UpdateHop.
				bool useBounceMove = IsBounceMove(_gemMoveType);
				if (useBounceMove)
				{
					UnityEngine.GameObject squashablePart = GetSquishablePart();
					// Read before the first hop frame so that the squash factors scale from the
					// resting size.
					_startLocalScale = squashablePart.transform.localScale;
					_specialMoveType = SpecialMoveType.HOP;
					duration = 0.4f;
					SpecialMoveProgress = 0.0f;
					_moveTween = Go.to(this, duration, new GoTweenConfig()
					                   .floatProp("SpecialMoveProgress", 1, false)
					                   .setEaseType(GoEaseType.Linear)
					                   .onComplete((AbstractGoTween obj) =>
					{
						_targetMovePosition = null; 
						MovementComplete();
					}));
				}
				else
				{
					// A plain move tweens forcePosition with the caller's ease. On completion it
					// clears the target, fires the impact callback and then MovementComplete,
					// which snaps to the last tweened point held in _basePosition.
					_moveTween = Go.to(this, duration, new GoTweenConfig()
					                   .vector2Prop("forcePosition", _targetMovePosition.Value, false)
					                   .setEaseType(easeType)
					                   .onComplete((AbstractGoTween obj) => { _targetMovePosition = null; MoveImpactCallback(); _moveImpactPlayed = true; MovementComplete(); }));
				}
			}

			// The visual refresh runs immediately for an instant move; otherwise it is scheduled
			// at half the duration, so a 0.5 second move refreshes at 0.25 seconds.
			if(refreshHalfWay)
			{
				if(distance <= 0 || duration <= 0)
				{
					RefreshVisualFromGemInfo();
				}
				else
				{
					float halfWayTime = duration / 2;
					SingletonBehaviour<DefferredCallbackManager>.Instance.WaitAndCallback(halfWayTime, RefreshVisualFromGemInfo);
				}
			}
		}

		/// <summary>
		/// HOME_TARGET hops only when swapping; glump types hop on SWAP and OTHER moves. FALL never
		/// hops.
		/// </summary>
		private bool IsBounceMove(GemMoveType moveType)
		{
			if (this.GemInfo.Type == Match3.GemType.HOME_TARGET && moveType == GemMoveType.SWAP)
			{
				return true;
			}
			else if (GemUtils.IsGlumpGem(this.GemInfo.Type))
			{
				if (moveType == GemView.GemMoveType.OTHER || moveType == GemView.GemMoveType.SWAP)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Left at HOP after a hop ends; it only has an effect while the hop tween drives
		/// SpecialMoveProgress.
		/// </summary>
		private SpecialMoveType _specialMoveType = SpecialMoveType.NONE;
		private float _specialMoveProgress = 0.0f;
		
		/// <summary>
		/// The hop tween names this property by the string "SpecialMoveProgress"; each write runs
		/// UpdateSpecialMove.
		/// </summary>
		public float SpecialMoveProgress
		{
			get 
			{
				return _specialMoveProgress;
			}
			set
			{
				_specialMoveProgress = value;
				UpdateSpecialMove();
			}
		}

		private void UpdateSpecialMove()
		{
			SpecialMoveType type = _specialMoveType;

			switch(type)
			{
			case SpecialMoveType.HOP:
			{
				UpdateHop(_specialMoveProgress);
				break;
			}
			default:
				break;
			}
		}
		
		/// <summary>
		/// Splits progress 0..1 into three parts of 0.3, 0.4 and 0.3. In the first part the gem
		/// squashes wide and dips; in the middle part it travels horizontally to the target with a
		/// tall, narrow scale; in the last part it lands, fires the impact once and returns to its
		/// resting scale and height.
		/// </summary>
		private void UpdateHop(float progress)
		{
			float durationDivide = 0.3f;
			float moveVerticalHeight = Defines.TileHeight * 0.5f;
			float moveVerticalOffset = -Defines.TileHeight * 0.15f;

			// 1 - 2 × 0.3 = 0.4, the length of the middle part.
			float midPartDuration = 1.0f - (2.0f * durationDivide);

			// Horizontal travel happens only in the middle part: progress 0.5 gives (0.5 - 0.3) /
			// 0.4 = 0.5, halfway. Before 0.3 the clamp holds it at 0, and after 0.7 at 1.
			float moveHorProgress = (progress - durationDivide) / (midPartDuration);
			moveHorProgress = Mathf.Clamp(moveHorProgress, 0.0f, 1.0f);

			Vector2 newPos = (_startMovePosition + (_targetMovePosition.Value - _startMovePosition) * moveHorProgress);
			float localY = 0f;

			var squashablePart = GetSquishablePart();

			// Wind-up squash is 1.15 × width and 0.85 × height; the mid-air stretch is 0.95 ×
			// width and 1.05 × height, both taken from the scale at the start of the hop.
			var xScaleUp = _startLocalScale;
			xScaleUp.x *= 1.15f;
			xScaleUp.y *= 0.85f;
			var xScaleDown = _startLocalScale;
			xScaleDown.x *= 0.95f;
			xScaleDown.y *= 1.05f;

			// Progress 0.15 gives startProgress 0.5, so the scale is halfway to the wind-up squash
			// and the dip is half of -0.15 × TileHeight.
			float startProgress = Mathf.Max(0.0f, progress / durationDivide);
			// Negative until progress reaches 0.7; progress 0.85 gives (0.85 - 0.7) / 0.3 = 0.5,
			// halfway back to the resting scale and height.
			float endProgress = Mathf.Min((progress - (durationDivide + midPartDuration)) / durationDivide, 1.0f);
			float progressY = 0.0f;
			var newScale = _startLocalScale;

			if(startProgress < 1.0f)
			{
				newScale = (_startLocalScale + (xScaleUp - _startLocalScale) * startProgress);
				float tmp = startProgress * moveVerticalOffset;
				localY = tmp;
			}
			else if(endProgress >= 0.0f)
			{
				// The first frame of the landing part fires the impact callback; the flag stops
				// any repeat for the rest of this hop.
				if(!_moveImpactPlayed)
				{
					_moveImpactPlayed = true;
					MoveImpactCallback();
				}

				newScale = (xScaleUp + (_startLocalScale - xScaleUp) * endProgress);
				float tmp = (1.0f - endProgress) * moveVerticalOffset;
				localY = tmp;
			}
			else
			{
				float tmp = moveHorProgress * 0.0f;
				if(tmp > 1.0f)
				{
					tmp = 2.0f - tmp;
				}
				progressY = tmp * moveVerticalHeight;
				newScale = xScaleDown;
			}

			// The squash goes on the Jelly object, the dip on the Main Sprite child, and the
			// travel on the root through forcePosition.
			squashablePart.transform.localScale = newScale;

			newPos.y += progressY;
			// Going through forcePosition also updates _basePosition, so MovementComplete at the
			// end of the hop leaves the gem at the last interpolated point, which is the target.
			forcePosition = newPos;
			
			var mainSpriteGO = GetMainSpriteGO();
			if(mainSpriteGO != null)
			{
				var currentLocalPos = mainSpriteGO.transform.localPosition;
				
				// Only the child's y changes, so the dip never moves the root or its fringes.
				currentLocalPos.y = localY;
				
				mainSpriteGO.transform.localPosition = currentLocalPos;
			}
		}

		public GameObject GetMainSpriteGO()
		{
			return _mainSpriteGO;
		}

		/// <summary>
		/// Returns the Jelly's object, so it needs the Jelly to be present; the hop uses it for
		/// squash and stretch.
		/// </summary>
		public GameObject GetSquishablePart()
		{
			return _jelly.gameObject;
		}

		/// <summary>
		/// Defaults to an OTHER move, which sets no animation for ShowMovementAnim but can still
		/// hop for glump types.
		/// </summary>
		public virtual void MoveToPosition(Vector2 targetPosition, Action moveCompletedCallback, GoEaseType easeType = GoEaseType.Linear, GemMoveType gemMoveType = GemMoveType.OTHER, bool refreshHalfWay = false)
		{
			DoMoveToPosition(targetPosition, moveCompletedCallback, easeType, gemMoveType, refreshHalfWay);
		}

		/// <summary>
		/// FALL moves use GemFallSpeed and end with Bounce through ShowMovementAnim.
		/// </summary>
		public virtual void FallToPosition(Vector2 targetPosition, Action moveCompletedCallback, GoEaseType easeType = GoEaseType.Linear)
		{
			DoMoveToPosition(targetPosition, moveCompletedCallback, easeType, GemMoveType.FALL, false);
		}
		
		/// <summary>
		/// SWAP moves use GemSwapSpeed and end with the directional Swap animation, or a hop for
		/// HOME_TARGET and glumps.
		/// </summary>
		public virtual void SwapToPosition(Vector2 targetPosition, Action moveCompletedCallback, GoEaseType easeType = GoEaseType.Linear)
		{
			DoMoveToPosition(targetPosition, moveCompletedCallback, easeType, GemMoveType.SWAP, false);
		}
		
		/// <summary>
		/// Plays a type-dependent sound only on press, then the touch-down or touch-up animation
		/// for types that animate on touch.
		/// </summary>
		public virtual void TouchDown(bool down)
		{
			switch(GemInfo.Type)
			{
			case GemType.NORMAL:
			case GemType.HORIZONTAL_CLEARER:
			case GemType.VERTICAL_CLEARER:
			case GemType.NUKE:
			case GemType.AREA:
			case GemType.AREA_NUKE:
			case GemType.CROSS_CLEARER:
			case GemType.AREA_ROW:
			case GemType.SUPER_AREA:
			case GemType.SUPER_NUKE:
			case GemType.NUKE_ROWCOL:
				// Matchable and special gems click only on press; the release is silent.
				if (down)
					SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.TOUCH_DOWN);
				break;

			case GemType.DROPPABLE_1:
			case GemType.WALL:
			case GemType.BLOCKER_1_LIFE:
			case GemType.BLOCKER_2_LIVES:
			case GemType.BLOCKER_3_LIVES:
			case GemType.BOMB:
			case GemType.CREEP:
			case GemType.CREEP_SPAWNER:
			case GemType.DROPPABLE_2:
			case GemType.DROPPABLE_3:
			case GemType.UNMATCHABLE:
			case GemType.EXTRA_MATCHES:
			case GemType.DIG_TARGET:
			case GemType.DIG_VICTORY:
			case GemType.ROCK:
			case GemType.SMALL_SUPER_MERGE:
			case GemType.MEDIUM_SUPER_MERGE:
			case GemType.LARGE_SUPER_MERGE:
			case GemType.LARGEST_SUPER_MERGE:
			case GemType.DROPPABLE_MOSHLING:
			case GemType.HOME_TARGET:
			case GemType.BLOCKER_4_LIVES:
			case GemType.BLOCKER_5_LIVES:
			default:
				break;

				// These glump cases come after default in the switch; C# still matches them by
				// value, so glumps get their own press sound.
				case GemType.GLUMP:
				case GemType.GLUMP_2_LIVES:
				case GemType.GLUMP_3_LIVES:
				case GemType.GLUMP_4_LIVES:
					if (down)
						SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.GLUMP_TOUCH);
					break;
			}

			// The sound switch above runs even for types that skip the animation.
			if(!ShouldAnimateOnTouch) return;
			
			if(_jelly != null)
			{
				_jelly.PlayActionAnimation(down ? Jelly.ActionAnimationType.TOUCH_DOWN : Jelly.ActionAnimationType.TOUCH_UP);
			}
		}
		
		public virtual void LastTouchedGem(bool active)
		{
		}
		
		/// <summary>
		/// Called once after a FALL move: droppables play the item sound every time, while other
		/// gems play the drop sound unless they came from the initial fill.
		/// </summary>
		public virtual void Bounce()
		{
			switch (GemInfo.Type)
			{
			case GemType.DROPPABLE_2:
			case GemType.DROPPABLE_3:
			case GemType.DROPPABLE_1:
			case GemType.DROPPABLE_MOSHLING:
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.ITEM_DROP);
				break;
			default:
				//Initial gem refills happen too quickly when examples to be heard, so only play when we have them from a match
				if (!IsFromInitialBoardFill)
				{
					SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.DROP);
				}
				// Cleared here, so only the first landing after an initial fill is silenced.
				IsFromInitialBoardFill = false;
				break;
			}

			// The landing animation plays only for types GemUtils marks as bouncing; the sounds
			// above do not depend on this.
			if(_jelly != null && GemUtils.DoesGemBounce(GemInfo.Type))
			{
				_jelly.PlayActionAnimation(Jelly.ActionAnimationType.FALL_END);
			}
		}
		
		/// <summary>
		/// Stops any running move without completing it: the tween is destroyed and pending
		/// callbacks are dropped, so MovementComplete never runs for that move.
		/// </summary>
		public virtual void RemovedFromBoard()
		{
			if(_moveTween != null)
			{
				_moveTween.destroy();
				_moveTween = null;
			}

			_targetMovePosition = null;
			// An empty delegate rather than null, so a later move's += combines with nothing left
			// over from earlier moves.
			_moveCompletedCallback = delegate {};
		}

		/// <summary>
		/// Only stored in _color; nothing in this class draws with it.
		/// </summary>
		public Color Color 
		{ 
			get { return GetColor(); } 
			set { SetColor(value); }
		}

		public void Shake()
		{
			_jelly.PlayActionAnimation(Jelly.ActionAnimationType.SHAKE, delegate {});
		}
		
		/// <summary>
		/// Plays a removal sound for the gem type, then either finishes at once or plays the
		/// explode animation, which calls animationCompleteAction when it ends.
		/// </summary>
		public virtual void Explode(Action animationCompleteAction)
		{	
			switch (GemInfo.Type)
			{
			case GemType.ROCK:
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.DIG);
				break;
				
			case GemType.DIG_TARGET:
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.JELLYPINO_BANG);
				break;
				
			case GemType.GLUMP:
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.GLUMP_DEATH);
				break;
				
			case GemType.HOME_TARGET:
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.GLUMP_CATCH_MOSHLING);
				break;
				
			case GemType.BLOCKER_1_LIFE:
			case GemType.BLOCKER_2_LIVES:
			case GemType.BLOCKER_3_LIVES:
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.BLOCKER_DESTROY);
				break;
				
			case GemType.DROPPABLE_2:
			case GemType.DROPPABLE_3:
			case GemType.DROPPABLE_1:
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.ITEM_COLLECT);
				break;
				
			case GemType.CREEP:
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.SLUDGE_DESTROY);
				break;
			default: 
				break;
			}

			if(!_jelly.gameObject.activeSelf) //If we never properly initiated the board (ie: will be destroyed) then Jelly will be disabled
			{
				RemoveFringes();

				// The callback runs synchronously here, before Explode returns.
				animationCompleteAction();
				ReadyToDestroy = true;
				return;
			}
			
			// Line clearers use CLEAR_LINE and AREA uses BUBBLE_EXPLODE; every other type uses
			// EXPLODE.
			Jelly.ActionAnimationType animType = Jelly.ActionAnimationType.EXPLODE;
			if(GemInfo.Type == GemType.VERTICAL_CLEARER || GemInfo.Type == GemType.HORIZONTAL_CLEARER)
			{
				animType = Jelly.ActionAnimationType.CLEAR_LINE;
			}
			
			else if(GemInfo.Type == GemType.AREA)
			{
				animType = Jelly.ActionAnimationType.BUBBLE_EXPLODE;
			}
			
			
			if(_jelly != null)
			{
				_jelly.PlayActionAnimation(animType, animationCompleteAction);
			}
			
			// The fringes go back to the pool right after the animation starts, so they disappear
			// while the Jelly is still animating.
			RemoveFringes();
		}
		
		/// <summary>
		/// Only the three hero-mode causes are accepted; any other cause throws before the sound or
		/// animation runs.
		/// </summary>
		public void HeroModeEffect(GemRemovedEvent.CauseOfRemoval causeOfRemoval, Action completeCallback)
		{			
			// Colour is cleared on GemInfo before the cause is checked, so it stays cleared even
			// when the method throws.
			GemInfo.Color = GemColor.NOT_APPLICABLE;
						
			Jelly.ActionAnimationType actionType;
			switch(causeOfRemoval)
			{
				case GemRemovedEvent.CauseOfRemoval.HeroMode1:
				case GemRemovedEvent.CauseOfRemoval.HeroMode2:
				case GemRemovedEvent.CauseOfRemoval.HeroMode3:
					actionType = Jelly.ActionAnimationType.FIREWORKS;
					break;
				default:
					throw new InvalidOperationException("Trying to trigger Hero Mode effect for a gem being removed due to " + causeOfRemoval);
			}
			
			if(_jelly != null)
			{
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.HERO_EXPLODE);
				_jelly.PlayActionAnimation(actionType, completeCallback);
			}
		}

		/// <summary>
		/// This view is the new gem and gemViewToReplace is the old one at the same spot. The
		/// branches are tested in order, so a creep replacement never reaches the later checks, and
		/// the first branch wins for boss and reshuffle causes whatever the types are.
		/// </summary>
		public void ReplaceGem(GemReplacedEvent replacedEvent, GemView gemViewToReplace, Action completeDelegate)
		{
			_gemBeingReplaced = gemViewToReplace;
			
			// Boss and reshuffle replacements skip animation: the old view is marked ready to
			// destroy and the caller is told at once.
			if (replacedEvent.Cause == GemReplacedEvent.CauseOfReplacement.BossAction || replacedEvent.Cause == GemReplacedEvent.CauseOfReplacement.ReshuffleCheat)
			{
				ReplacedGemCanBeRemoved();
				completeDelegate();
			}
			else if (this.GemInfo.Type == GemType.CREEP)
			{
				DoSludgeGem(replacedEvent, gemViewToReplace, completeDelegate);
			}
			else if ((this.GemInfo.Type == GemType.HOME_TARGET || this.GemInfo.Type == GemType.DIG_VICTORY) && GemUtils.IsGlumpGem(gemViewToReplace.GemInfo.Type))
			{
				if (_jelly != null)
				{
					_jelly.Animation__HideJelly();

					// The old glump's root may carry a GlumpGemAnimation, which plays the unsplat
					// onto this view's Jelly.
					GlumpGemAnimation glumpAnim = gemViewToReplace._GameObject.GetComponent<GlumpGemAnimation>();
					if (glumpAnim != null)
					{
						glumpAnim.UnSplat(this._jelly, completeDelegate);
					}
					else
					{
						// no glump anims so fall back to the default unstick animation
						_jelly.PlayActionAnimation(Jelly.ActionAnimationType.SPECIAL_GEM_FORM, completeDelegate, Jelly.PlayActionExtraReason.DEGLUMP);
					}
				}
			}
			else if ((this.GemInfo.Type == GemType.HOME_TARGET ||
			          this.GemInfo.Type == GemType.DIG_VICTORY) &&
			         gemViewToReplace.GemInfo.Type == GemType.CREEP)
			{
				if (_jelly != null)
				{
					_jelly.Animation__HideJelly();
					_jelly.PlayActionAnimation(Jelly.ActionAnimationType.SPECIAL_GEM_FORM, completeDelegate, Jelly.PlayActionExtraReason.DESLUDGE);
				}
			}
			else if (gemViewToReplace.GemInfo.Type == GemType.HORIZONTAL_CLEARER || gemViewToReplace.GemInfo.Type == GemType.VERTICAL_CLEARER) 
			{
				// In this branch and the next the old gem's Jelly plays the animation, while the
				// null check is on this view's Jelly.
				if(_jelly != null)
				{
					gemViewToReplace._jelly.PlayActionAnimation(Jelly.ActionAnimationType.CLEAR_LINE, completeDelegate);
				}
			}
			else if (gemViewToReplace.GemInfo.Type == GemType.AREA)
			{
				if(_jelly != null)
				{
					gemViewToReplace._jelly.PlayActionAnimation(Jelly.ActionAnimationType.BUBBLE_EXPLODE, completeDelegate);
				}
			}			
			else 
			{
				if(_jelly != null)
				{
					_jelly.PlayActionAnimation(Jelly.ActionAnimationType.SPECIAL_GEM_FORM, completeDelegate);
				}
			}
		}

		public void ClearLine()
		{
			if(_jelly != null)
			{
				_jelly.PlayActionAnimation(Jelly.ActionAnimationType.CLEAR_LINE);
			}
		}
		
		public void Shine()
		{
			// Plays only while the gem is enabled on the board.
			if(_jelly != null && RenderingOnBoard)
			{
				_jelly.PlayActionAnimation(Jelly.ActionAnimationType.ATTENTION_SHINE);
			}
		}
		
		public void Swap(CommonTypes.Direction swapDirection)
		{
			if(_jelly == null)
			{
				return;
			}

			// Only types GemUtils marks for swap bounce animate; any direction other than the four
			// listed plays nothing.
			if(GemUtils.DoesGemHaveSwapBounce(GemInfo.Type))
			{
				switch(swapDirection)
				{
				case CommonTypes.Direction.DOWN:
					_jelly.PlayActionAnimation(Jelly.ActionAnimationType.SWAP_DOWN);
					break;
					
				case CommonTypes.Direction.UP:
					_jelly.PlayActionAnimation(Jelly.ActionAnimationType.SWAP_UP);
					break;
					
				case CommonTypes.Direction.LEFT:
					_jelly.PlayActionAnimation(Jelly.ActionAnimationType.SWAP_LEFT);
					break;
					
				case CommonTypes.Direction.RIGHT:
					_jelly.PlayActionAnimation(Jelly.ActionAnimationType.SWAP_RIGHT);
					break;
				}
			}
		}
		
		public void ShowTreasureWin()
		{
			if(_jelly != null)
			{
				_jelly.PlayActionAnimation(Jelly.ActionAnimationType.TREASURE, delegate{});
			}
		}

		public Color GetColor()
		{
			return _color;
		}
		
		public void SetColor(Color newColor)
		{
			_color = newColor;
		}
		
		/// <summary>
		/// Must run every frame: it detects the end of a move, reapplies a flagged _basePosition,
		/// and ticks the Jelly.
		/// </summary>
		public virtual void Update()
		{
			//begin to move.
			if(_targetMovePosition != null)
			{
				_wasMovingLastFrame = true;
			}
			else
			{
				//just ended movement.
				ShowMovementAnim();

				_wasMovingLastFrame = false;
			}
			
			if(_updatePosition)
			{
				position = _basePosition;
				_updatePosition = false;
			}
			
			if(_jelly != null)
			{
				_jelly.UpdateExternal();
			}
		}

		/// <summary>
		/// Passed to the Jelly as HideGemComponents; deactivates the helmet or dig-target overlay.
		/// Nothing happens when no overlay was built.
		/// </summary>
		private void HideGemComponents()
		{
			if (_visualExtras == null)
			{
				return;
			}

			for (int i = _visualExtras.Count - 1; i >= 0; --i)
			{
				GameObject visualExtraGO = _visualExtras[i];
				visualExtraGO.SetActive(false);
			}
		}


		/// <summary>
		/// DIG_TARGET and armoured glumps get a new list holding one overlay; other types leave
		/// _visualExtras as it was.
		/// </summary>
		private void SetupVisualExtras(GemType gemType)
		{
			switch (gemType)
			{
			case GemType.DIG_TARGET:
				_visualExtras = new List<GameObject>();
				
				GameObject digTargetGO = new GameObject("DigTarget");
				digTargetGO.transform.SetParentMaintainingTransform(_GameObject.transform);
				var localPos = digTargetGO.transform.localPosition;
				// The dig-target overlay sits 0.1 further along z than the root; the helmet below
				// sits 0.12 higher and 0.1 nearer along z.
				localPos.z += 0.1f;
				digTargetGO.transform.localPosition = localPos;
				digTargetGO.SetLayerRecursively(_GameObject.layer);
				SpriteSheetMesh digTargetSSM = digTargetGO.AddComponent<SpriteSheetMesh>();
				digTargetSSM.Setup(SingletonBehaviour<BoardViewSetup>.Instance.SharedJellyMaterial, 
				                   SingletonBehaviour<BoardViewSetup>.Instance._BoardAtlas, "jellypeno", new Vector2(0.98f, 0.98f));
						
				_visualExtras.Add(digTargetGO);
				break;
			case GemType.GLUMP_2_LIVES:
			case GemType.GLUMP_3_LIVES:
			case GemType.GLUMP_4_LIVES:
				var armouredGlumpHelmetSpriteName = GemUtils.GetArmouredGlumpHelmetSpriteName(gemType);
				_visualExtras = new List<GameObject>();

				var helmetGO = new GameObject("Helmet");
				helmetGO.transform.SetParentMaintainingTransform(_GameObject.transform);
				var helmetPos = helmetGO.transform.localPosition;
				helmetPos.y += 0.12f;
				helmetPos.z -= 0.1f;
				helmetGO.transform.localPosition = helmetPos;
				helmetGO.SetLayerRecursively(_GameObject.layer);
				var helmetSSM = helmetGO.AddComponent<SpriteSheetMesh>();
				helmetSSM.Setup(SingletonBehaviour<BoardViewSetup>.Instance.SharedJellyMaterial, 
					SingletonBehaviour<BoardViewSetup>.Instance._BoardAtlas, armouredGlumpHelmetSpriteName, new Vector2(0.98f, 0.98f));
				
				_visualExtras.Add(helmetGO);
				break;
			}
		}

		/// <summary>
		/// Passed to the Jelly as JellyReadyToDestroy, so the Jelly's animation end can mark this
		/// view for removal.
		/// </summary>
		protected void JellyReadyToDestroy()
		{
			ReadyToDestroy = true;
		}

		private void ReplacedGemCanBeRemoved()
		{
			//The view GOs will kill the Jelly GO which is what ends up extending the life of the GameObjects pooled like the View GO (parent)
			if(_gemBeingReplaced != null)
			{
				_gemBeingReplaced.ReadyToDestroy = true;
				_gemBeingReplaced = null;
			}
		}

		/// <summary>
		/// Passed to the Jelly as JellyPlayedFX; only the fireworks FX triggers a sound.
		/// </summary>
		private void JellyPlayedFXType(JellyFX.FXType fxType)
		{
			if (fxType == JellyFX.FXType.FIREWORKS)
			{
				SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.HERO_EXPLODE);
			}
		}

		#region Sludge

		/// <summary>
		/// This view is the creep taking over gemViewToSludge. A sludge form moves from the source
		/// gem onto this cell; then SludgeFormCompleted plays the form animation, restores the
		/// depths and calls completeDelegate after the delay.
		/// </summary>
		private void DoSludgeGem(GemReplacedEvent replacedEvent, GemView gemViewToSludge, Action completeDelegate)
		{
			float delayWhenComplete = 0.0f;
			bool moshlingSludged = false;
			// A sludged moshling target gets the glooped sprite and FX, and the caller waits 2
			// seconds longer before completeDelegate runs.
			if (gemViewToSludge.GemInfo.Type == GemType.HOME_TARGET || gemViewToSludge.GemInfo.Type == GemType.DIG_VICTORY)
			{
				moshlingSludged = true;
				delayWhenComplete = 2.0f;
			}

			GemView sourceGemView = gemViewToSludge;
			// The source is the gem at the replacement's source position when the event gives one;
			// otherwise the replaced gem itself is used.
			if (replacedEvent.SourceOfReplacementPosition != null)
			{
				sourceGemView = _boardView.GetGemViewForGem(replacedEvent.SourceOfReplacementPosition.GemRef);
			}

			_jelly.Animation__HideJelly();

			// Both roots move 0.2 along z for the animation; the original positions are captured
			// here and restored when it finishes.
			Vector3 thisOriginalTransform = _GameObject.transform.localPosition;
			var newPosThis = thisOriginalTransform;
			newPosThis.z -= 0.2f;
			_GameObject.transform.localPosition = newPosThis;

			Vector3 sourceOriginalTransform = sourceGemView._GameObject.transform.localPosition;
			var newPosSource = sourceOriginalTransform;
			newPosSource.z -= 0.2f;
			sourceGemView._GameObject.transform.localPosition = newPosSource;

			DoSludgeFormMove(sourceGemView, () => SludgeFormCompleted(moshlingSludged, sourceGemView, delayWhenComplete,
			                                                          sourceOriginalTransform, thisOriginalTransform, completeDelegate));
		}

		/// <summary>
		/// Spawns a pooled sludge form at the source gem's position, parented to this gem, and
		/// turns it toward this cell from the source's side.
		/// </summary>
		private void DoSludgeFormMove(GemView sourceGemView, Action moveCompleteCallback)
		{
			GameObject sludgeFormGO = _sludgeFormPool.GetPooledObject() as GameObject;
			sludgeFormGO.transform.SetParentMaintainingTransform(_GameObject.transform);
			sludgeFormGO.SetLayerRecursively(_GameObject.layer);
			SludgeForm sludgeForm = sludgeFormGO.GetComponent<SludgeForm>();

			// The world position is copied from the source root with z 0.1 further along; after
			// parenting, its local position is the source's offset from this gem.
			sludgeFormGO.transform.position = new Vector3(sourceGemView._GameObject.transform.position.x, sourceGemView._GameObject.transform.position.y, sourceGemView._GameObject.transform.position.z + 0.1f);
			sludgeFormGO.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);

			//Turn sludge form to the correct orientation
			if (sludgeFormGO.transform.localPosition.x > Defines.HalfTileWidth)
			{
				// A source to the right (local x beyond half a tile) rotates 90°, left 270°, above
				// 180° and below 0°; within half a tile on both axes the rotation from the pool is
				// kept.
				sludgeFormGO.transform.localEulerAngles = new Vector3(0,0,90);
			}
			else if (sludgeFormGO.transform.localPosition.x < -Defines.HalfTileHeight)
			{
				sludgeFormGO.transform.localEulerAngles = new Vector3(0,0,270);
			}
			else if (sludgeFormGO.transform.localPosition.y > Defines.HalfTileHeight)
			{
				sludgeFormGO.transform.localEulerAngles = new Vector3(0,0,180);
			}
			else if (sludgeFormGO.transform.localPosition.y < -Defines.HalfTileHeight)
			{
				sludgeFormGO.transform.localEulerAngles = new Vector3(0,0,0);
			}

			// The first callback chains to SludgeFormCompleted; the second returns the form to its
			// pool.
			sludgeForm.PlayAnimation(moveCompleteCallback, () => _sludgeFormPool.ReturnToPool(sludgeFormGO));
		}

		private void SludgeFormCompleted(bool moshlingSludged, GemView sourceGemView, float delayWhenComplete, Vector3 sourceOriginalTransform, Vector3 thisOriginalTransform, Action completeDelegate)
		{
			if (moshlingSludged)
			{
				ChangeSprite("gloopedMoshling");
				_jelly.Animation__PulseFX(JellyFX.FXType.SLUDGE_EXPLODE);
			}
			
			// Depths are restored only when the form animation ends, then completeDelegate is
			// delayed through the board view, which must be an AnimatedBoardView or the cast
			// throws.
			_jelly.PlayActionAnimation(Jelly.ActionAnimationType.SPECIAL_GEM_FORM, () =>
			{
				sourceGemView._GameObject.transform.localPosition = sourceOriginalTransform;
				_GameObject.transform.localPosition = thisOriginalTransform;
				((AnimatedBoardView)_boardView).CallCallbackAfterDelay(delayWhenComplete, () => completeDelegate());
			});
		}
		
		/// <summary>
		/// State indexes _animationFrames, so only 0 to 3 are valid; anything else throws
		/// IndexOutOfRangeException.
		/// </summary>
		public void VisualiseGemRebuild(int state)
		{
			ChangeSprite(_animationFrames[state]);
		}
		
		public void VisualiseGemParticleRebuild(int state)
		{	
			// With four frames, states 0, 1 and 2 play the rebuild FX and state 3 plays none.
			if(state < _animationFrames.Length - 1)
			{
				_jelly._jellyFX.PlayFX(JellyFX.FXType.CREEP_SPAWNER_REBUILD);
			}
		}

		#endregion
		
		/// <summary>
		/// Keeps the current atlas but uses the static AnimatedBoardView._desaturation rather than
		/// this view's own value, and a UV scale of one.
		/// </summary>
		public void ChangeSprite(string spritename)
		{
			_spriteName = spritename;

			SetSprite(_spriteName, _spriteAtlas, AnimatedBoardView._desaturation, Vector2.one);
		}

		/// <summary>
		/// Calls the Jelly unconditionally, so it needs the Jelly to be present; fringes created
		/// later also read the stored value.
		/// </summary>
		public void SetDesaturation(float desaturation)
		{
			_desaturation = desaturation;
			_jelly.SetDesaturationAmount(_desaturation);
			
			if (_northFringePlane) 
			{
				_northFringePlane.SetDesaturationAmount(_desaturation);
			}
			
			if (_eastFringePlane) 
			{
				_eastFringePlane.SetDesaturationAmount(_desaturation);
			}
			
			if (_southFringePlane) 
			{
				_southFringePlane.SetDesaturationAmount(_desaturation);
			}

			if (_westFringePlane) 
			{
				_westFringePlane.SetDesaturationAmount(_desaturation);
			}
		}
		
		/// <summary>
		/// Stores the desaturation before the Jelly check, so the value is kept even without a
		/// Jelly.
		/// </summary>
		private void SetSprite(string spriteName, Jelly.SpriteAtlasType spriteAtlas, float desaturation, Vector2 uvScale)
		{
			_desaturation = desaturation;

			if(_jelly != null)
			{
				_jelly.SetSprite(spriteName, _clippingMask, spriteAtlas, _desaturation, uvScale);
			}
		}
		
		/// <summary>
		/// Copies the gems layer onto the whole hierarchy before reparenting with the transform
		/// kept.
		/// </summary>
		public void AddToParent(GameObject parent)
		{
			_parentGO = parent;
			
			if(_GameObject != null)
			{
				_GameObject.SetLayerRecursively(Defines.GemsLayer);
			}
			
			_GameObject.transform.SetParentMaintainingTransform(_parentGO.transform);
		}

		/// <summary>
		/// Each fringe goes back to the shared plane pool and both its references are cleared, so
		/// the matching SetHas…Fringe call can build it again.
		/// </summary>
		public void RemoveFringes()
		{
			var pool = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(SingletonBehaviour<BoardViewSetup>.Instance._SpriteSheetPlane);
			
			if (_westFringeSpriteGO != null) 
			{
				pool.ReturnToPool(_westFringeSpriteGO);
				_westFringePlane = null;
				_westFringeSpriteGO = null;
			}
			
			if (_southFringeSpriteGO != null) 
			{
				pool.ReturnToPool(_southFringeSpriteGO);
				_southFringePlane = null;
				_southFringeSpriteGO = null;
			}
			
			if (_eastFringeSpriteGO != null) 
			{
				pool.ReturnToPool(_eastFringeSpriteGO);
				_eastFringePlane = null;
				_eastFringeSpriteGO = null;
			}
			
			if (_northFringePlane != null) 
			{
				pool.ReturnToPool(_northFringeSpriteGO);
				_northFringePlane = null;
				_northFringeSpriteGO = null;
			}
		}

		public void SetNoClipVariant()
		{
			_jelly.SetNoClipVariant();
		}

		public void SetClipVariant()
		{
			_jelly.SetClipVariant();
		}
		
		private RenderTexture _clippingMask = null;
		
		private GameObject _animatedGemGO = null;
		private Jelly _jelly = null;
		
		private ObjectPool _sludgeFormPool;

		/// <summary>
		/// Set through SetSprite and SetDesaturation; used by RefreshVisual and new fringes.
		/// </summary>
		private float _desaturation;
		private Jelly.SpriteAtlasType _spriteAtlas;
		private Color _color = Color.white;
		private string _spriteName = string.Empty;
		/// <summary>
		/// Sprite names for the rebuild states 0 to 3 used by VisualiseGemRebuild.
		/// </summary>
		private string[] _animationFrames = new string[] { "gloopSpout", "gloopSpoutBurnt3", "gloopSpoutBurnt2", "gloopSpoutBurnt1" };
		
		#region Fringe
		
		private GameObject _northFringeSpriteGO = null;
		private GameObject _eastFringeSpriteGO = null;
		private GameObject _southFringeSpriteGO = null;
		private GameObject _westFringeSpriteGO = null;

		private SpriteSheetPlane _northFringePlane = null;
		private SpriteSheetPlane _eastFringePlane = null;
		private SpriteSheetPlane _southFringePlane = null;
		private SpriteSheetPlane _westFringePlane = null;
		
		private GemView _gemBeingReplaced = null;
		private List<GameObject> _visualExtras = null;		//Are the mesh objects that are connected to the primary GemView but aren't part of it e.g. Armoured Glumps helmet
		
		#endregion Fringe
		
		/// <summary>
		/// Guarded by RenderingOnBoard, so repeated calls are harmless; it shows the Jelly and any
		/// fringes that exist.
		/// </summary>
		public void Enable()
		{
			if (RenderingOnBoard) return;

			RenderingOnBoard = true;

			_jelly.Enable();

			//Always have fringes
			if (_northFringeSpriteGO != null)
			{
				_northFringeSpriteGO.SetActive(true);
			}
			
			if (_eastFringeSpriteGO != null) 
			{
				_eastFringeSpriteGO.SetActive(true);
			}
			
			if (_southFringeSpriteGO != null)
			{
				_southFringeSpriteGO.SetActive(true);
			}
			
			if (_westFringeSpriteGO != null) 
			{
				_westFringeSpriteGO.SetActive(true);
			}
		}
		
		/// <summary>
		/// The mirror of Enable: once off, further calls return at once.
		/// </summary>
		public void Disable()
		{
			if(!RenderingOnBoard) return;
			
			RenderingOnBoard = false;
			
			_jelly.Disable();

			//Always have fringes
			if (_northFringeSpriteGO != null)
			{
				_northFringeSpriteGO.SetActive(false);
			}
			
			if (_eastFringeSpriteGO != null) 
			{
				_eastFringeSpriteGO.SetActive(false);
			}
			
			if (_southFringeSpriteGO != null)
			{
				_southFringeSpriteGO.SetActive(false);
			}
			
			if (_westFringeSpriteGO != null) 
			{
				_westFringeSpriteGO.SetActive(false);
			}
		}
		
		/// <summary>
		/// Snaps to the target without waiting for the tween and flags the next Update. The tween
		/// and the queued callback are left as they are.
		/// </summary>
		public void EndMovement()
		{
			if(_targetMovePosition != null)
			{
				//Allow position to be changed later.
				_basePosition = _targetMovePosition.Value;
				position = _basePosition;
				_targetMovePosition = null;
				_updatePosition = true;
			}
		}
		
		/// <summary>
		/// Plays the post-move animation once per move: a bounce for falls and a directional swap
		/// for swaps.
		/// </summary>
		protected void ShowMovementAnim()
		{
			if(!_playedMovementAnim)
			{
				_playedMovementAnim = true;

				switch(_gemMoveType)
				{
				case GemMoveType.FALL:
					Bounce();
					break;
					
				case GemMoveType.SWAP:
					Swap(_gemMoveDirection);
					break;
				}
			}
		}

		/// <summary>
		/// Adopts wherever the gem is now as its resting position, and the next Update writes it
		/// back.
		/// </summary>
		public void ForceMoveComplete()
		{
			_basePosition = position;
			_updatePosition = true;
		}
		
		/// <summary>
		/// The callback is copied and the field cleared before the call, so a callback that starts
		/// a new move can queue its own callback without it being lost.
		/// </summary>
		protected virtual void MovementComplete()
		{
			position = _basePosition;

			var callback = _moveCompletedCallback;
			_moveCompletedCallback = null;
			if(callback != null)
			{
				callback();
			}
		}
		
		private void RefreshVisualFromGemInfo()
		{
			RefreshVisual(GemInfo);
		}
		
		public void RefreshVisual(GemInfo gemInfo)
		{
			// Needs the Jelly to be present; its FX receives the new info before the sprite is
			// rebuilt.
			_jelly._jellyFX.ChangeGemInfo(gemInfo);
			RefreshVisual(gemInfo.Type, gemInfo.Color);
		}
		
		/// <summary>
		/// Picks a new sprite name and UV scale, plays damage sounds or FX for blockers,
		/// unmatchables and glumps, and sets the sprite. Nothing happens when GemSpriteName returns
		/// an empty name.
		/// </summary>
		public void RefreshVisual(GemType gemType, GemColor gemColor)
		{			
			var spritename = GemUtils.GemSpriteName(gemType, gemColor, UnityEngine.Random.value);
			
			var gemSpriteScale = GemUtils.GetGemUVScale(gemType);
			
			if(spritename != string.Empty)
			{
				switch(gemType)
				{
				case GemType.BLOCKER_4_LIVES:
				case GemType.BLOCKER_5_LIVES:
				case GemType.BLOCKER_1_LIFE:
				case GemType.BLOCKER_2_LIVES:
				case GemType.BLOCKER_3_LIVES:
					// Explosion FX and sound play only when the new type differs from the current
					// GemInfo type, meaning the caller has not stored the new info yet.
					if(gemType != GemInfo.Type)
					{
						_jelly._jellyFX.PlayFX(JellyFX.FXType.EXPLOSION, true);
						SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.BLOCKER_PARTIAL_DESTROY);
					}
					break;
					
				case GemType.UNMATCHABLE_2_LIVES:
				case GemType.UNMATCHABLE_3_LIVES:
				case GemType.UNMATCHABLE:
					SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.BLOCKER_PARTIAL_DESTROY);
					break;
					
				case GemType.GLUMP:
				case GemType.GLUMP_2_LIVES:
				case GemType.GLUMP_3_LIVES:
				case GemType.GLUMP_4_LIVES:
					//Armoured Glumps inherit a visual extra that is their helmet, the below code removes it then adds the right one after changing the sprite name;
					var helmetTransform = _GameObject.transform.FindChild("Helmet");
					if (helmetTransform != null)
					{
						var helmetGO = helmetTransform.gameObject;
						if (helmetGO != null)
						{
							// The old helmet is dropped from the overlay list and destroyed before
							// SetupVisualExtras below builds the helmet for the new type.
							_visualExtras.Remove(helmetGO);
							_visualExtras = null;
							GameObject.Destroy(helmetGO);
						}

						var soundType = gemType == GemType.GLUMP ? SoundManager.SoundType.GLUMP_DEATH : SoundManager.SoundType.HELMET_HIT_OFF;
						SingletonBehaviour<SoundManager>.Instance.PlaySound(soundType);
						_jelly._jellyFX.PlayFX(JellyFX.FXType.GLUMP_HIT, true);
					}
					if (gemType != GemType.GLUMP) // Spawn a helmet if it needs one
					{
						SetupVisualExtras(gemType);
					}
					break;
				default:
					break;
				}

				// Only DROPPABLE_MOSHLING uses the MOSHLING atlas here; every other type uses
				// JELLY.
				Jelly.SpriteAtlasType spriteAtlas = Jelly.SpriteAtlasType.JELLY;
				if (gemType == GemType.DROPPABLE_MOSHLING)
				{
					spriteAtlas = Jelly.SpriteAtlasType.MOSHLING;
				}

				SetSprite(spritename, spriteAtlas, _desaturation, gemSpriteScale);
			}
		}

		#region Fringe creation
		
		/// <summary>
		/// Each SetHas…Fringe method returns at once if that side already exists. Otherwise it
		/// takes a plane from the shared pool, sizes it to one tile, gives it a random dirt sprite,
		/// flips it about Y, turns it about Z for its side, and moves it one tile out.
		/// </summary>
		public void SetHasNorthFringe()
		{
			if(_northFringeSpriteGO != null)
			{
				return;
			}

			var pool = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(SingletonBehaviour<BoardViewSetup>.Instance._SpriteSheetPlane);
			_northFringeSpriteGO = pool.GetPooledObject() as GameObject;
			_northFringeSpriteGO.name = "North Fringe Sprite";
			_northFringeSpriteGO.transform.SetParentMaintainingTransform(_GameObject.transform);
			_northFringeSpriteGO.transform.localPosition = UnityEngine.Vector3.zero;
			// Local position starts at (0, -0.01, 1) before the final offset is applied.
			_northFringeSpriteGO.transform.localPosition = new UnityEngine.Vector3(_northFringeSpriteGO.transform.localPosition.x,
			                                                                 _northFringeSpriteGO.transform.localPosition.y - 0.01f,
			                                                                 1f);
			_northFringeSpriteGO.transform.localScale = new UnityEngine.Vector3(Defines.TileWidth, Defines.TileHeight, 1);
			
			_northFringePlane = _northFringeSpriteGO.GetComponent<SpriteSheetPlane>();
			_northFringePlane.Setup(SingletonBehaviour<BoardViewSetup>.Instance._BoardAtlas, _clippingMask, SingletonBehaviour<BoardViewSetup>.Instance.SharedSpriteSheetPlaneMaterial);

			// Unity's integer Random.Range excludes the upper bound, so the suffix is 1, 2 or 3.
			_northFringePlane.SetSprite("Dirt_side_" + UnityEngine.Random.Range(1, 4));
			_northFringePlane.gameObject.SetLayerRecursively(Defines.GemsLayer);
			_northFringePlane.SetDesaturationAmount(_desaturation);
			_northFringeSpriteGO.transform.localRotation = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(0, 180, 0));
			// (0, -0.01, 1) minus (0, -1, 1) gives (0, 0.99, 0): one tile up, at the root's depth.
			_northFringeSpriteGO.transform.localPosition -= new Vector3(0, -1.0f, _northFringeSpriteGO.transform.localPosition.z);
		}
		
		/// <summary>
		/// Same steps as the north fringe, with a 90° Z turn and an offset to the right.
		/// </summary>
		public void SetHasEastFringe()
		{
			if(_eastFringeSpriteGO != null)
			{
				return;
			}

			var pool = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(SingletonBehaviour<BoardViewSetup>.Instance._SpriteSheetPlane);
			_eastFringeSpriteGO = pool.GetPooledObject() as GameObject;
			_eastFringeSpriteGO.name = "East Fringe Sprite";
			_eastFringeSpriteGO.transform.SetParentMaintainingTransform(_GameObject.transform);
			_eastFringeSpriteGO.transform.localPosition = UnityEngine.Vector3.zero;
			_eastFringeSpriteGO.transform.localPosition = new UnityEngine.Vector3(_eastFringeSpriteGO.transform.localPosition.x - 0.01f,
			                                                                 _eastFringeSpriteGO.transform.localPosition.y,
			                                                                 1f);
			_eastFringeSpriteGO.transform.localScale = new UnityEngine.Vector3(Defines.TileWidth, Defines.TileHeight, 1);
			
			_eastFringePlane = _eastFringeSpriteGO.GetComponent<SpriteSheetPlane>();
			_eastFringePlane.Setup(SingletonBehaviour<BoardViewSetup>.Instance._BoardAtlas, _clippingMask, SingletonBehaviour<BoardViewSetup>.Instance.SharedSpriteSheetPlaneMaterial);

			_eastFringePlane.SetSprite("Dirt_side_" + UnityEngine.Random.Range(1, 4));
			_eastFringePlane.gameObject.SetLayerRecursively(Defines.GemsLayer);
			_eastFringePlane.SetDesaturationAmount(_desaturation);
			_eastFringeSpriteGO.transform.localRotation = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(0, 180, 90));
			// (-0.01, 0, 1) minus (-1, 0, 1) gives (0.99, 0, 0): one tile to the right.
			_eastFringeSpriteGO.transform.localPosition -= new Vector3(-1.0f, 0, _eastFringeSpriteGO.transform.localPosition.z);
		}
		
		/// <summary>
		/// Same steps as the north fringe, with a 180° Z turn and an offset downward.
		/// </summary>
		public void SetHasSouthFringe()
		{
			if(_southFringeSpriteGO != null)
			{
				return;
			}
			
			var pool = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(SingletonBehaviour<BoardViewSetup>.Instance._SpriteSheetPlane);
			_southFringeSpriteGO = pool.GetPooledObject() as GameObject;
			_southFringeSpriteGO.name = "South Fringe Sprite";
			_southFringeSpriteGO.transform.SetParentMaintainingTransform(_GameObject.transform);
			_southFringeSpriteGO.transform.localPosition = UnityEngine.Vector3.zero;
			_southFringeSpriteGO.transform.localPosition = new UnityEngine.Vector3(_southFringeSpriteGO.transform.localPosition.x,
			                                                                 _southFringeSpriteGO.transform.localPosition.y + 0.01f,
			                                                                 1f);
			_southFringeSpriteGO.transform.localScale = new UnityEngine.Vector3(Defines.TileWidth, Defines.TileHeight, 1);
			
			_southFringePlane = _southFringeSpriteGO.GetComponent<SpriteSheetPlane>();
			_southFringePlane.Setup(SingletonBehaviour<BoardViewSetup>.Instance._BoardAtlas, _clippingMask, SingletonBehaviour<BoardViewSetup>.Instance.SharedSpriteSheetPlaneMaterial);
			
			_southFringePlane.SetSprite("Dirt_side_" + UnityEngine.Random.Range(1, 4));
			_southFringePlane.gameObject.SetLayerRecursively(Defines.GemsLayer);
			_southFringePlane.SetDesaturationAmount(_desaturation);
			_southFringeSpriteGO.transform.localRotation = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(0, 180, 180));
			// (0, 0.01, 1) minus (0, 1, 1) gives (0, -0.99, 0): one tile down.
			_southFringeSpriteGO.transform.localPosition -= new UnityEngine.Vector3(0.0f, 1.0f, _southFringeSpriteGO.transform.localPosition.z);
		}
		
		/// <summary>
		/// Same steps as the north fringe, with a -90° Z turn and an offset to the left.
		/// </summary>
		public void SetHasWestFringe()
		{
			if(_westFringeSpriteGO != null)
			{
				return;
			}

			var pool = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(SingletonBehaviour<BoardViewSetup>.Instance._SpriteSheetPlane);
			_westFringeSpriteGO = pool.GetPooledObject() as GameObject;
			_westFringeSpriteGO.name = "West Fringe Sprite";
			_westFringeSpriteGO.transform.SetParentMaintainingTransform(_GameObject.transform);
			_westFringeSpriteGO.transform.localPosition = UnityEngine.Vector3.zero;
			_westFringeSpriteGO.transform.localPosition = new UnityEngine.Vector3(_westFringeSpriteGO.transform.localPosition.x + 0.01f, 
			                                                                      _westFringeSpriteGO.transform.localPosition.y,
			                                                                      1f);
			_westFringeSpriteGO.transform.localScale = new UnityEngine.Vector3(Defines.TileWidth, Defines.TileHeight, 1);
			
			_westFringePlane = _westFringeSpriteGO.GetComponent<SpriteSheetPlane>();
			_westFringePlane.Setup(SingletonBehaviour<BoardViewSetup>.Instance._BoardAtlas, _clippingMask, SingletonBehaviour<BoardViewSetup>.Instance.SharedSpriteSheetPlaneMaterial);

			_westFringePlane.SetSprite("Dirt_side_" + UnityEngine.Random.Range(1, 4));
			_westFringePlane.gameObject.SetLayerRecursively(Defines.GemsLayer);
			_westFringePlane.SetDesaturationAmount(_desaturation);
			_westFringePlane.transform.localRotation = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(0, 180, -90));
			// (0.01, 0, 1) minus (1, 0, 1) gives (-0.99, 0, 0): one tile to the left.
			_westFringeSpriteGO.transform.localPosition -= new Vector3(1.0f, 0, _westFringeSpriteGO.transform.localPosition.z);
		}
		
		#endregion Fringe creation
	}
}
