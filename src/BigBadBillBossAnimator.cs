/*
 * Animates the boss popping in at a screen corner and firing wand shots at gems on the board,
 * optionally with a shield that deflects them. Targets and completion callbacks accumulate until
 * AppearComplete launches one shot per queued target. The first target of a round picks the corner
 * and starts the appear clip. When a shot lands it spawns an explosion, then runs and clears every
 * collected callback. Hide and Disappeared drain the same callback list for the exit clip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CommonTypes;

public class BigBadBillBossAnimator : MonoBehaviour 
{
	public Animation _bigBadBillAnimation;
	public AnimationClip _bigBadBillAppearAnimationClip;
	public AnimationClip _bigBadBillDisappearAnimationClip;
	public float _TrailSpeed = 15.0f;
	
	public ParticleSystem _WandParticleSystem;
	public GameObject _WandHead;
	
	public GameObject _ShotPrefab;
	public GameObject _ExplosionPrefab;

	public Transform _BottomRightParent;
	public Transform _BottomLeftParent;
	public Transform _TopRightParent;

	public GameObject _ShieldPrefab;

	/// <summary>
	/// Fetched lazily by BoardView and dropped by ResetForRetry, so the next access reads the board
	/// from Match3Controller again.
	/// </summary>
	private Match3.AnimatedBoardView _boardView;
	private List<Vector3> _targetGemScreenPositions = new List<Vector3>();

	/// <summary>
	/// Multicast list of callbacks; starts as an empty delegate so invoking it never needs a null
	/// check.
	/// </summary>
	private Action _animCompleteAction = delegate{};

	/// <summary>
	/// Written after each public shoot call, so a call sees how the previous one was set up.
	/// </summary>
	private bool _willBeDeflected;
	private BossShieldAnimator _shield;
    

	private Match3.AnimatedBoardView BoardView
	{
		get 
		{ 
			if (_boardView == null)
			{
                _boardView = (Match3.AnimatedBoardView)Match3Controller.Instance.GameView.BoardView;
			}
			return _boardView;
		}
	}

	private void Awake()
	{
		// Half the camera size puts the three parents on the corners of a CAMERA_WIDTH by
		// CAMERA_HEIGHT frame centred on their parent.
		Vector2 gameSize = new Vector2(Match3.Defines.CAMERA_WIDTH, Match3.Defines.CAMERA_HEIGHT) * 0.5f;
		
		_BottomLeftParent.localPosition = new Vector3 (-gameSize.x, -gameSize.y);
		_BottomRightParent.localPosition = new Vector3 (gameSize.x, -gameSize.y);
		_TopRightParent.localPosition = new Vector3 (gameSize.x, gameSize.y);
	}

	public void AppearAndShootAtWithShieldDeflection(Vector2Int gemPosition, Action animCompleteAction, int shieldLives)
	{
		// Computed before AppearAndShootAt, which would add the target and change the count; while
		// a deflected shot is pending, the new request completes at once with no shield.
		bool refused = (_willBeDeflected) && (_targetGemScreenPositions.Count == 1);
		AppearAndShootAt(gemPosition,animCompleteAction);
		if (refused)
		{
			return;
		}
		LoadShield(shieldLives);
		_willBeDeflected = true;

		// The list holds at least the target just queued, so index 0 is the first target of the
		// round.
		ShowShieldAtScreenPosition(_targetGemScreenPositions);
	}

	private void LoadShield(int shieldLives)
	{
		GameObject shieldObj = GameObject.Instantiate(_ShieldPrefab) as GameObject;
		_shield = shieldObj.GetComponent<BossShieldAnimator>();
		_shield.Init(shieldLives,BoardView._GameObject.transform);
		shieldObj.SetActive(false);
	}

	public void AppearAndShootAtWithoutShieldDeflection(Vector2Int gemPosition, Action animCompleteAction)
	{
		AppearAndShootAt(gemPosition,animCompleteAction);
		_willBeDeflected = false;
	}

	private void AppearAndShootAt(Vector2Int gemPosition, Action animCompleteAction)
	{		
		// While one deflected target is pending, further requests complete immediately without
		// being queued.
		if ( (_willBeDeflected) && (_targetGemScreenPositions.Count == 1) )
		{
			animCompleteAction();
			return;
		}

		_targetGemScreenPositions.Add(GetScreenPositionFromGemPosition(gemPosition));
		_animCompleteAction += animCompleteAction;
		// Only the first target of a round moves the boss and plays the appear clip; later targets
		// just join the volley fired from AppearComplete.
		if (_targetGemScreenPositions.Count == 1)
		{
			Transform cornerTrasform = ChooseCorner(gemPosition);
			transform.SetParentMaintainingTransform(cornerTrasform);
			
			SoundManager.Instance.PlaySound(SoundManager.SoundType.BOSS_POPUP);
			_bigBadBillAnimation.Play(_bigBadBillAppearAnimationClip.name);
		}
	}

	private Transform ChooseCorner(Vector2Int gemPosition)
	{
        Match3.AnimatedBoardView boardView = (Match3.AnimatedBoardView)Match3Controller.Instance.GameView.BoardView;

		// The upper half of the board picks top right; for example, with MinY 0 and MaxY 8, rows 4
		// and up qualify. Lower rows pick bottom right when x is at most half the X span,
		// otherwise bottom left.
		if (gemPosition.y >= ((boardView.MaxY - boardView.MinY)/2))
		{
			return _TopRightParent;
		}

		if (gemPosition.x <= ((boardView.MaxX - boardView.MinX)/2))
		{
			return _BottomRightParent;
		}

		return _BottomLeftParent;
	}
	
	public void AppearComplete()
	{
		_WandParticleSystem.Play();
		Shoot();
	}

	private void Shoot()
	{
		ShootAtScreenPositions(_targetGemScreenPositions);
		// Clearing starts a new round, so the next shoot request plays the appear clip again.
		_targetGemScreenPositions.Clear();
	}

	private void ShowShieldAtScreenPosition(List<Vector3> gemScreenPositions)
	{
		_shield.gameObject.SetActive(true);
		_shield.transform.localPosition = gemScreenPositions[0];
		_shield.Show();
	}

	public void WandReadyToShoot()
	{
	}

	public void WandWaveComplete()
	{
		_WandParticleSystem.Stop();
	}

	public void Hide(Action animationComplete)
	{
		_animCompleteAction += animationComplete;

		SoundManager.Instance.PlaySound(SoundManager.SoundType.BOSS_POPDOWN);
		_bigBadBillAnimation.Play(_bigBadBillDisappearAnimationClip.name);
	}

	public void Disappeared()
	{
		// Copy and reset before invoking, so callbacks that queue new work, such as calling Hide,
		// are neither wiped nor fired in this pass.
		Action callBacks = _animCompleteAction;
		_animCompleteAction = delegate {};

		callBacks();
	}

	private Vector3 GetScreenPositionFromGemPosition(Vector2Int gemPosition)
	{
		Match3.GemView gemView = BoardView.GetGemViewAtGridPosition(gemPosition);
		return gemView._GameObject.transform.localPosition;
	}

	private void ShootAtScreenPositions(List<Vector3> screenPositions)
	{
		SoundManager.Instance.PlaySound(SoundManager.SoundType.BOSS_HOODOO);

		// Wand head world position goes to screen space through the focused camera, back to world
		// through the game view camera, then into board local space, so shots start at the wand in
		// board coordinates.
		Vector3 boardStartPoint = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera.WorldToScreenPoint(_WandHead.transform.position);
		boardStartPoint = SingletonBehaviour<GameViewCamera>.Instance.camera.ScreenToWorldPoint(boardStartPoint);
		boardStartPoint = BoardView._GameObject.transform.InverseTransformPoint(boardStartPoint);

		foreach (var screenPosition in screenPositions)
		{
			Vector3 shotStartPoint = boardStartPoint;

			var shotGameObject = Instantiate (_ShotPrefab, shotStartPoint, Quaternion.identity) as GameObject;			
			shotGameObject.transform.SetParentMaintainingTransform(BoardView._GameObject.transform);
			var shot = shotGameObject.GetComponent<FlyingParticleEffect>();

			// The lambda below captures this local, so ShotComplete receives the start point with
			// z already set to -1.
			shotStartPoint.z = -1.0f;
			var gemPosition = screenPosition;
			gemPosition.z = -1.0f;

			shot.Fly (shotStartPoint, gemPosition, _TrailSpeed, (completedParticle) => ShotComplete(shotStartPoint, completedParticle));
		}
	}

	private void ShotComplete(Vector3 shotStartPoint, FlyingParticleEffect flyingParticle)
	{
		if (_willBeDeflected)
		{
			_shield.Deflect();
			DeflectShot(shotStartPoint,flyingParticle);
		}
		else
		{
			CleanupShot(flyingParticle);
		}
	}

	private void DeflectShot(Vector3 shotStartPoint, FlyingParticleEffect flyingParticle)
	{
		// Direction and length of the completed flight; the particle is sent on by the same length
		// before cleanup.
		Vector3 offsetShotDir = flyingParticle.transform.localPosition - shotStartPoint ;

		float mag = offsetShotDir.magnitude;
		offsetShotDir.Normalize();
		Vector3 deltaBounceBack = new Vector3(offsetShotDir.y,offsetShotDir.y);
		flyingParticle.FlyTo(deltaBounceBack*mag,_TrailSpeed,(deflectedParticle) => CleanupShot(flyingParticle));
	}

	private void CleanupShot(FlyingParticleEffect flyingParticle)
	{
		if (_willBeDeflected)
		{
				// WasDestroyedVisually stops a shield that is already gone from being hidden
				// again.
				if (!_shield.WasDestroyedVisually)
				{
					_shield.HideAndThenDestroy();
				}
		}
		
		var pos = flyingParticle.transform.position;
		
		var parSys = flyingParticle.GetComponent<ParticleSystem>();
		DestroyObjectAfterSeconds deathTimer = parSys.gameObject.AddComponent<DestroyObjectAfterSeconds>();
		// Leaves the particle object in place for two seconds before it is removed.
		deathTimer._TimeToDestroy = 2.0f;
		
		var explosion = Instantiate (_ExplosionPrefab) as GameObject;
		explosion.transform.SetParentMaintainingTransform(BoardView._GameObject.transform);
		explosion.transform.position = pos;
		
		// The first shot of a volley to land fires every queued callback; later shots find only
		// the empty delegate.
		var callBacks = _animCompleteAction;
		
		_animCompleteAction = delegate {};
		callBacks();
	}

	public void ResetForRetry()
	{
		_boardView = null;
		_animCompleteAction = delegate {};
		_targetGemScreenPositions.Clear();
	}
}
