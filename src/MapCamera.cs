/*
 * Pans an orthographic map camera from single-finger drags, from scripted look-at requests, and
 * from leftover momentum, and pulls it back inside a movement rectangle. Touch handlers record the
 * world point under the finger and shift the camera so that point stays under it. Each frame,
 * while no finger is down, Update tries automatic movement toward a target first, then springback
 * and momentum. Every displacement goes through MoveCamera, which drops blocked axes, applies
 * resistance past the bounds and feeds the smoothed velocity. The bounds come from
 * SetCameraBoundaries; until it is called they are Unity's default empty Bounds.
 */
using UnityEngine;

// Moves the map camera in response to touches.
public class MapCamera : SingletonBehaviour<MapCamera>, GameSingleTouchableInterface 
{
	private Camera _camera;
	/// <summary>
	/// World point under the finger when the drag began; null means no drag is in progress, and
	/// only then does Update run automatic, springback and momentum movement.
	/// </summary>
	private Vector3? _initialTouchPosition;
	private float _currentAutomaticMovementSpeed;
	/// <summary>
	/// Destination of an automatic move; while set, springback is skipped and the target is cleared
	/// once it is reached.
	/// </summary>
	private Vector2? _movementTarget;
	/// <summary>
	/// Smoothed per-frame displacement, reused as momentum after a drag ends.
	/// </summary>
	private Vector3 _velocity = Vector3.zero;
	/// <summary>
	/// Cleared by a non-interruptible LookAtPosition, which makes touch handlers ignore input until
	/// the target is reached.
	/// </summary>
	private bool _movementCanBeInterrupted = true;

	// time to travel the distance between target and camera center
	public float _AutomaticMovementTime = 1f;

	// target nearness threshold target
	public float _TargetNearnessThreshold = 0.001f;

	// distance (as a fraction of the screen) past the bounds at which dragging meets full resistance
	public float _SpringbackScreenDistance = 0.5f;
	
	// time to travel the distance between out-of-bounds and within-bounds
	public float _SpringbackTime = 0.5f;
	
	// distance in world points that a touch must move before the camera moves
	public float _MinTouchDistance = 0.01f;

	// height of the top bar
	public float _TopBarHeight = 0.15f;


	public BoxCollider _CameraFrustrumMarker;

	private Bounds _movementBounds;
	public float Height {get {return _camera.orthographicSize * 2;}}
	public float Width {get {return _camera.aspect * _camera.orthographicSize * 2;}}

	private float DistanceBelowBounds {get {return VerticalDistanceBelowBounds(transform.position.y);}}
	private float DistanceAboveBounds {get {return VerticalDistanceAboveBounds(transform.position.y);}}
	private float DistanceLeftOfBounds {get {return HorizontalDistanceLeftOfBounds(transform.position.x);}}
	private float DistanceRightOfBounds {get {return HorizontalDistanceRightOfBounds(transform.position.x);}}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		Gizmos.DrawWireCube(_movementBounds.center, _movementBounds.size);
	}
	
	/// <summary>
	/// How far the camera's lower edge sits below the bounds' minimum y, or 0 when inside. Example:
	/// min.y 0, Height 10, targetY 3 gives 0 + 5 - 3 = 2.
	/// </summary>
	private float VerticalDistanceBelowBounds(float targetY)
	{
		float boundMin = _movementBounds.min.y;
		float distB = boundMin + Height/2 - targetY;
		return (distB > 0 ? distB : 0);
	}
	
	/// <summary>
	/// The upper limit is lowered by the top bar so content is not hidden under it. Example: max.y
	/// 20, Height 10, bar 0.15 gives a limit of 15.15 for the camera centre.
	/// </summary>
	private float VerticalDistanceAboveBounds(float targetY)
	{
		float boundMax = _movementBounds.max.y;
		float distA = targetY - (boundMax - (Height/2 - _TopBarHeight));
		return (distA > 0 ? distA : 0);
	}
	
	
	private float HorizontalDistanceLeftOfBounds(float targetX)
	{
		float boundMin = _movementBounds.min.x;
		float distL = boundMin + Width/2 - targetX;
		return (distL > 0 ? distL : 0);
	}
	
	private float HorizontalDistanceRightOfBounds(float targetX)
	{
		float boundMax = _movementBounds.max.x;
		float distA = targetX - (boundMax - (Width/2));
		return (distA > 0 ? distA : 0);
	}
	
	public int touchPriority 
	{
		get
		{
			return 0;
		}
	}
	
	
	private bool CanMoveHorizontally 
	{
		get
		{
			// VoC only allows horizontal scrolling in portrait.
			if (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation == DeviceManager.OrientationType.LANDSCAPE) {
				return false;
			}

			// Base map doesn't scoll horizontally.
			if (SingletonBehaviour<WorldMap>.Instance != null) {
				return false;
			}

			// True when the camera is not past at least one of the left and right limits.
			return HorizontalDistanceLeftOfBounds(transform.position.x) <= 0 || HorizontalDistanceRightOfBounds(transform.position.x) <= 0;

		}
	}

	private bool CanMoveVertically
	{
		get
		{
			return VerticalDistanceAboveBounds(transform.position.y) <= 0 || VerticalDistanceBelowBounds(transform.position.y) <= 0;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		_camera = GetComponent<Camera>();
		
		DependableSingleton<GameTouchManager>.WhenReady(SetupTouches);
	}
	
	public void SetCameraBoundaries(Bounds bounds)
	{
		_movementBounds = bounds;
	}
	
	void SetupTouches()
	{
		SingletonBehaviour<GameTouchManager>.Instance.AddSingleTouchTarget(this);
		SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();	
	}
	
	protected override void OnDestroy()
	{
		SingletonBehaviour<GameTouchManager>.Instance.RemoveSingleTouchTarget(this);
		SingletonBehaviour<GameTouchManager>.Instance.StopHandlingTouches();
		
		base.OnDestroy();
	}
	
	void OnGameStart()
	{
		camera.enabled = false;
	}
	
	void OnGameQuit()
	{
		camera.enabled = true;
	}
	
	void Update()
	{
		if (SingletonBehaviour<MapProgressController>.Instance == null)
		{
			return;
		}
		
		if (Opencoding.Console.DebugConsole.Instance && Opencoding.Console.DebugConsole.IsVisible)
		{
			return;
		}
		
		if (_initialTouchPosition == null) 
		{
			// Automatic movement has priority; springback and momentum only run when it did not
			// move the camera.
			bool anyMoved = UpdateAutomaticMovement();
			
			if (!anyMoved) 
			{
				// The non-short-circuit | makes both springback and momentum run in the same
				// frame.
				anyMoved = UpdateSpringback() | UpdateVelocityMovement();
			}
			
			if (!anyMoved) 
			{
				// A zero move still refreshes the frustum marker and feeds a zero displacement
				// into the velocity smoothing.
				MoveCamera(Vector3.zero);
			}
		}
		
		if (SingletonBehaviour<MapArea>.Instance != null) 
		{
			UpdateScrollPercentage();
		}
	}

	bool UpdateAutomaticMovement()
	{
		if (_movementTarget == null) 
		{
			return false;
		}
		
		// Camera minus target, because MoveCamera subtracts its offset; passing this vector moves
		// the camera toward the target.
		Vector2 targetToCamera = (Vector2)transform.position - (Vector2)_movementTarget.Value;
		float distance = Vector2.Distance(_movementTarget.Value, transform.position);

		bool destinationReached = false;
		if (distance < _TargetNearnessThreshold) 
		{
			destinationReached = true;
		} 
		else if (!CanMoveHorizontally && Mathf.Abs(targetToCamera.y) < _TargetNearnessThreshold) 
		{
			// Walked all the target's Y distance already, stop this loop to prevent infinite looping.
			destinationReached = true;
		}
		
		if (destinationReached) 
		{
			_movementCanBeInterrupted = true;
			_movementTarget = null;
			return false;
		}

		// Speed was fixed in LookAtPosition as distance / _AutomaticMovementTime, so the move
		// takes about that long at constant speed; the last step is clamped so it never
		// overshoots.
		if (targetToCamera.magnitude > _TargetNearnessThreshold) 
		{
			Vector2 offset = targetToCamera.normalized * _currentAutomaticMovementSpeed * Time.deltaTime;
			if (offset.magnitude > targetToCamera.magnitude)
			{
				offset = targetToCamera;
			}
			MoveCamera(offset);
			
			return true;
		}
		
		return false;
	}
	
	bool UpdateSpringback()
	{
		if (_movementTarget != null) 
		{
			return false;
		}
		
		bool anyMoved = false;
		if (DistanceBelowBounds > 0 && CanMoveVertically) 
		{
			// The step is proportional to the remaining distance, so the return slows as it nears
			// the edge. Example: distance 1, _SpringbackTime 0.5, deltaTime 0.02 gives 0.04 this
			// frame. Moving down the offset makes MoveCamera shift the camera up.
			float amount = DistanceBelowBounds / _SpringbackTime;
			float offset = amount * Time.deltaTime;
			MoveCamera(Vector3.down * offset);
			anyMoved = true;
		} 
		
		if (DistanceAboveBounds > 0 && CanMoveVertically) 
		{
			float amount = DistanceAboveBounds / _SpringbackTime;
			float offset = amount * Time.deltaTime;
			MoveCamera(Vector3.up * offset);
			anyMoved = true;
		} 
		
		if (DistanceLeftOfBounds > 0 && CanMoveHorizontally) 
		{
			float amount = DistanceLeftOfBounds / _SpringbackTime;
			float offset = amount * Time.deltaTime;
			MoveCamera(Vector3.left * offset);
			anyMoved = true;
		}
		
		if (DistanceRightOfBounds > 0 && CanMoveHorizontally) 
		{
			float amount = DistanceRightOfBounds / _SpringbackTime;
			float offset = amount * Time.deltaTime;
			MoveCamera(Vector3.right * offset);
			anyMoved = true;
		}
		
		return anyMoved;
	}
	
	bool UpdateVelocityMovement()
	{
		// MoveCamera(_velocity) leaves _velocity unchanged (1/6 v + 5/6 v), then the zero update
		// scales it by 5/6, so momentum decays geometrically, e.g. 0.06, 0.05, 0.042, until it
		// drops below 0.001.
		if (_velocity.magnitude > .001)
		{
			MoveCamera(_velocity);
			UpdateVelocity(Vector3.zero);
			return true;
		}
		
		return false;
	}

	
	void UpdateScrollPercentage()
	{
		// Fraction of the vertical travel the camera's lower edge has covered. Example: bounds 0
		// to 30 and Height 10 give 20 of travel; at y 15 the lower edge is at 10, so 0.5.
		float scrollableAreaHeight = _movementBounds.max.y - _movementBounds.min.y - Height;
		
		float distanceInScrollableArea = transform.position.y - _camera.orthographicSize - _movementBounds.min.y;
		
		float scrollPercentage = Mathf.Clamp01(distanceInScrollableArea / scrollableAreaHeight);
		
		SingletonBehaviour<SoundManager>.Instance.SetMapScrollPercent(scrollPercentage);
	}
	
	public bool HandleSingleTouchBegan(GameTouch touch)
	{
		if ((SingletonBehaviour<MapArea>.Instance != null && !SingletonBehaviour<MapArea>.Instance.CanBeInteractedWith) ||
		    !_movementCanBeInterrupted) {
			return false;
		}
		
		if (SingletonBehaviour<WorldMap>.Instance != null && !SingletonBehaviour<WorldMap>.Instance.CanBeInteractedWith)
		{
			return false;	
		}

		// Stored in world space; later moves are measured against this fixed world point.
		_initialTouchPosition = _camera.ScreenToWorldPoint(touch.screenPosition);

		if (SingletonBehaviour<MapArea>.Instance != null) {
			SingletonBehaviour<MapArea>.Instance.MapPressed(true);
		}
		
		return true;
	}

	public void HandleSingleTouchMoved(GameTouch touch)
	{
		if ((SingletonBehaviour<MapArea>.Instance != null && !SingletonBehaviour<MapArea>.Instance.CanBeInteractedWith) ||
		    !_movementCanBeInterrupted) {
			return;
		}

		if (SingletonBehaviour<WorldMap>.Instance != null && !SingletonBehaviour<WorldMap>.Instance.CanBeInteractedWith)
		{
			return;	
		}

		if (_initialTouchPosition == null)
		{
			return;
		}
		
		Vector2 currentTouchPosition = _camera.ScreenToWorldPoint(touch.screenPosition);
		// Moving the camera by minus this offset puts the initially touched world point back under
		// the finger, so on the next event the same screen point yields almost no offset.
		Vector2 offset = currentTouchPosition - (Vector2)_initialTouchPosition.Value;
		
		
		if (offset.magnitude < _MinTouchDistance) 
		{
			// Smaller moves are treated as jitter of a tap and do not pan.
			offset = Vector3.zero;
		}
		else if (SingletonBehaviour<MapArea>.Instance != null)
		{
			// Moved far enough to be considered a drag rather than a tap
			SingletonBehaviour<MapArea>.Instance.CameraMoved();
		}
		
		MoveCamera(offset);
	}
	
	public void HandleSingleTouchEnded(GameTouch touch)
	{
		if ((SingletonBehaviour<MapArea>.Instance != null && !SingletonBehaviour<MapArea>.Instance.CanBeInteractedWith)) {
			_initialTouchPosition = null;
			return;
		}

		if (SingletonBehaviour<WorldMap>.Instance != null && !SingletonBehaviour<WorldMap>.Instance.CanBeInteractedWith)
		{
			return;	
		}

		if (_initialTouchPosition == null)
		{
			return;
		}
		
		_initialTouchPosition = null;
		
		if (SingletonBehaviour<MapArea>.Instance != null) 
		{
			SingletonBehaviour<MapArea>.Instance.MapPressed(false);
		}
	}
	
	public void HandleSingleTouchCanceled(GameTouch touch)
	{
	}

	/// <summary>
	/// Returns a per-axis scale from 1 to 0 that damps movement only when it pushes further outside
	/// the bounds. A positive y offset moves the camera down, so it is resisted by the distance
	/// below the bounds. Example: Height 10, _SpringbackScreenDistance 0.5, 2 below gives 1 - 2/5 =
	/// 0.6; at 5 or more the axis stops.
	/// </summary>
	private Vector3 ResistanceFraction(Vector3 offset) 
	{
		float vert = offset.y;
		float hor = offset.x;
		
		float distVert = 0f;
		float distHor = 0f;
		
		
		if (vert > 0 && DistanceBelowBounds > 0) 
		{
			distVert = DistanceBelowBounds;
		} 
		else if (vert < 0 && DistanceAboveBounds > 0) 
		{
			distVert = DistanceAboveBounds;
		}
		
		if (hor > 0 && DistanceLeftOfBounds > 0) 
		{
			distHor = DistanceLeftOfBounds;
		}
		else if (hor < 0 && DistanceRightOfBounds > 0) 
		{
			distHor = DistanceRightOfBounds;
		}
		
		float fracVert = Mathf.Clamp01(distVert / (_SpringbackScreenDistance * Height));
		float fracHor = Mathf.Clamp01(distHor / (_SpringbackScreenDistance * Width));
		
		return Vector3.one - new Vector3(fracHor, fracVert);
	}

	// Gets the camera to focus on a large object.  Will move the camera as little as possible to see all of it.
	public void LookAtLargeObject(Bounds bounds, bool instant, bool canBeInterrupted = false)
	{
		// Account for the top bar with this logic.  This is a little hacky, but I expect this only to apply to base maps.
		bool objectTooHigh = transform.position.y - Height/2 > bounds.min.y;
		// The top bar is subtracted from the visible upper edge so the object's top is not placed
		// under it.
		bool objectTooLow = transform.position.y + Height/2 - _TopBarHeight < bounds.max.y;
		bool objectTooLeft = transform.position.x - Width/2 > bounds.min.x;
		bool objectTooRight = transform.position.x + Width/2 < bounds.max.x;

		if (!objectTooHigh && !objectTooLow && !objectTooLeft && !objectTooRight) 
		{
			// Why move if we don't need to?
			return;
		}

		Vector2 newPosition = transform.position;
		// Only one vertical correction is applied; when the object is taller than the view, the
		// check on its lower edge wins. Example: camera y 10, Height 10, bounds.min.y 3 moves the
		// target down by 2 to y 8.
		if (objectTooHigh) {
			newPosition.y -= transform.position.y - Height/2 - bounds.min.y;
		} else if (objectTooLow) {
			newPosition.y += bounds.max.y - (transform.position.y + Height/2 - _TopBarHeight);
		}

		if (objectTooLeft) {
			newPosition.x -= transform.position.x - Width/2 - bounds.min.x;
		} else if (objectTooRight) {
			newPosition.x += bounds.max.x - (transform.position.x + Width/2);
		}

		// LookAtPosition then clamps the result to the movement bounds.
		LookAtPosition(newPosition, instant, canBeInterrupted);
	}

	// Gets the camera to focus on the GameObject, as long as it doesn't go out of movement bounds.
	public void LookAtObject(GameObject targetObject, bool instant, bool canBeInterrupted)
	{
		LookAtPosition(targetObject.transform.position, instant, canBeInterrupted);
	}
	
	// Gets the camera to focus on a position, as long as it doesn't go out of movement bounds.
	public void LookAtPosition(Vector2 target, bool instant, bool canBeInterrupted)
	{
		if (CanMoveVertically) {
			// The second clamp uses the already raised value. Example: min.y 0, Height 10,
			// target.y 2 is raised by 3 to 5.
			target.y += VerticalDistanceBelowBounds(target.y);
			target.y -= VerticalDistanceAboveBounds(target.y);
		} else {
			// A blocked vertical axis gets coordinate 0 in the target; MoveCamera drops movement
			// on that axis anyway.
			target.y = 0;
		}

		if (CanMoveHorizontally) {
			target.x += HorizontalDistanceLeftOfBounds(target.x);
			target.x -= HorizontalDistanceRightOfBounds(target.x);
		} else {
			target.x = transform.position.x;
		}

		if (instant)
		{
			Vector3 targetPos = target;
			targetPos.z = transform.position.z;	// Preserve z-position.

			transform.position = targetPos;
		}
		else 
		{
			_movementCanBeInterrupted = canBeInterrupted;
			_movementTarget = target;
			
			float distance = Vector2.Distance(transform.position, target);
			
			// Speed for a move that takes _AutomaticMovementTime; a zero distance gives speed 0
			// and the target is cleared on the next frame by the nearness check.
			_currentAutomaticMovementSpeed = Mathf.Abs(distance / _AutomaticMovementTime);
		}
	}
	
	void MoveCamera(Vector3 offset)
	{
		offset.z = 0;
		
		if (!CanMoveHorizontally) 
		{
			offset.x = 0;
		}

		if (!CanMoveVertically)
		{
			offset.y = 0;
		}

		// Scaling is done after blocked axes are zeroed, so resistance only affects axes that may
		// move.
		offset.Scale(ResistanceFraction(offset));

		Vector3 initialPosition = transform.position;	// Initial position for the purpose of velocity calculation

		// Subtracting means a positive offset moves the camera toward negative coordinates, which
		// makes the map content follow the finger.
		Vector3 newPosition = transform.position - offset;
		Vector3 newLookAt = new Vector3(newPosition.x, newPosition.y, newPosition.z);
		
		Bounds cameraFrustrumBounds = new Bounds(newLookAt, new Vector2(Width, Height));
		if (_CameraFrustrumMarker != null)
		{
			_CameraFrustrumMarker.center = cameraFrustrumBounds.center;
			_CameraFrustrumMarker.size = cameraFrustrumBounds.extents;
		}
		transform.position = newPosition;


		// Preserve the initial velocity to smooth out movement across the bounds.

		Vector3 velocity = initialPosition - transform.position;

		if (_movementCanBeInterrupted) {
			UpdateVelocity(velocity);
		} else {
			UpdateVelocity(Vector3.zero);
		}
	}

	void UpdateVelocity(Vector3 offset)
	{
		// Smoothly interpolates between 0 and the offset to make the movement less jittery.
		_velocity = (1f - 5f/6f) * offset + 5f/6f * _velocity;
	}

}
