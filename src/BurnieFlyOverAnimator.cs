/*
 * Plays a clip whose animation events drive a character fly-over. It fires a fireball prefab at a
 * board tile, and on impact visualises a rebuild on the tile or gem there. PlayAction must come
 * first, since it sets the board, target and callback. Completion is reported once the clip's end
 * event and the explosion have both finished, or at once when DestroyTarget is false.
 */
using System;
using UnityEngine;
using Match3;

public class BurnieFlyOverAnimator : MonoBehaviour
{
	private bool _flyOverVisuallyComplete;
	private bool _explosionVisuallyComplete;

	public Material BurnieMaterial1;
	public Material BurnieMaterial2;

	private GameObject _burnie1GO;
	private GameObject _burnie2GO;

	public GameObject _BurnieFireBallPrefab;
	public GameObject _BurnieMouth;
	public float _FireBallSpeed = 10f;

	/// <summary>
	/// A no-op default lets CheckForComplete call it without a null check.
	/// </summary>
	public Action<BurnieFlyOverAnimator> ActionComplete = a => { return; };
	public ParticleSystem _BurnieParticleTrail;
	private AnimatedBoardView _boardView;
	private CommonTypes.Vector2Int _targetGemPosition;
	private GameObject _burnieFireball;
	private int _lockCount;
	private LockTileEvent.Spawner _spawner;

	/// <summary>
	/// Set true in Awake; when false, CheckForComplete reports completion on its first call
	/// whatever the flags say.
	/// </summary>
	public bool DestroyTarget {get; set;}

	private void Awake()
	{
		DestroyTarget = true;
	}

	private void update()
	{
	}

	void CheckForComplete()
	{
		if (!DestroyTarget || (_flyOverVisuallyComplete && _explosionVisuallyComplete))
		{
			Destroy(_burnieFireball);
			Destroy(_burnie2GO);
			ActionComplete(this);
		}
	}

	public void PlayAction(CommonTypes.Vector2Int gemPosition, int lockCount, LockTileEvent.Spawner spawner, Action<BurnieFlyOverAnimator> actionComplete)
	{
		ActionComplete = (a) => { return; };
		_lockCount = lockCount;
		// The cast requires the game's board view to be an AnimatedBoardView.
		_boardView = (AnimatedBoardView)SingletonBehaviour<Match3Controller>.Instance.GameView.BoardView;
		_spawner = spawner;
		_targetGemPosition = gemPosition;

		// This first sprite shows until Anim__FlyOver replaces it.
		_burnie1GO = new GameObject("Burnie1");
		_burnie1GO.transform.SetParentMaintainingTransform(gameObject.transform);
		_burnie1GO.SetLayerRecursively(gameObject.layer);
		SpriteSheetMesh burnieAnim1 =_burnie1GO.AddComponent<SpriteSheetMesh>();
		burnieAnim1.Setup(new Material(BurnieMaterial1));

		if (actionComplete != null)
		{
			ActionComplete = actionComplete;
		}

		// Cleared so flags from an earlier run cannot complete this one early.
		_flyOverVisuallyComplete = false;
		_explosionVisuallyComplete = false;
		animation.Play(LockTileBoostName);
		SingletonBehaviour<SoundManager>.Instance.PlaySound (SoundManager.SoundType.BOOST_BURNIE_SWING);
	}

	private string LockTileBoostName
	{
		get
		{
			// Landscape uses "LockTileBoostAnimation"; portrait and any other orientation use the
			// _iPhone clip.
			switch (SelfInstantiatingSingleton<DeviceManager>.Instance.Orientation)
			{
				case DeviceManager.OrientationType.LANDSCAPE: return "LockTileBoostAnimation";
				case DeviceManager.OrientationType.PORTRAIT: return "LockTileBoostAnimation_iPhone";
			}
			return "LockTileBoostAnimation_iPhone";
		}
	}

	/// <summary>
	/// Animation event that swaps the first sprite for a second one at 1.4 scale and starts the
	/// trail.
	/// </summary>
	public void Anim__FlyOver()
	{
		Destroy(_burnie1GO);
		_burnie2GO = new GameObject("Burnie2");
		_burnie2GO.transform.SetParentMaintainingTransform(gameObject.transform);
		_burnie2GO.SetLayerRecursively(gameObject.layer);
		_burnie2GO.transform.localScale = new Vector3(1.4f, 1.4f, 1);
		SpriteSheetMesh burnieAnim2 =_burnie2GO.AddComponent<SpriteSheetMesh>();
		burnieAnim2.Setup(new Material(BurnieMaterial2));
		_BurnieParticleTrail.Play();
	}

	public void Anim__FireProjectile()
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound (SoundManager.SoundType.BOOST_BURNIE_THROW);
		// The tile's position goes to screen space through the game camera, then back through the
		// focused camera. The fireball, parented under the overlay, thus lands over the tile as
		// seen on screen.
		Vector3 screenPosition = SingletonBehaviour<GameViewCamera>.Instance.camera.WorldToScreenPoint(_boardView.GetTileViewForPosition(_targetGemPosition)._GameObject.transform.position);
		Vector3 boardPosition = SingletonBehaviour<WindowStackController>.Instance._FocusedCamera.ScreenToWorldPoint(screenPosition);
		Vector3 shootFromPosition = _BurnieMouth.transform.position;
		Vector3 shootAtPosition = boardPosition;

		shootFromPosition.z = -1f;
		shootAtPosition.z = -1f;

		// Parented under the BurnieFlyOver window rather than this animator.
		_burnieFireball = (GameObject)Instantiate(_BurnieFireBallPrefab);
		_burnieFireball.transform.SetParentMaintainingTransform(SingletonBehaviour<BurnieFlyOver>.Instance.gameObject.transform);
		_burnieFireball.SetLayerRecursively(SingletonBehaviour<BurnieFlyOver>.Instance.gameObject.layer);
		BurnieFireBallAnimator burnieFireBallAnimator = _burnieFireball.GetComponent<BurnieFireBallAnimator>();
		burnieFireBallAnimator.FireProjectileAt(shootFromPosition, shootAtPosition, _FireBallSpeed, FireballAnimationComplete, ExplosionAnimationComplete);
	}

	private void FireballAnimationComplete()
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound (SoundManager.SoundType.BOOST_BURNIE_EXPLOSION);
		// GLUMP_SPAWNER rebuilds the tile view; every other spawner rebuilds the gem at that grid
		// position.
		if (_spawner == LockTileEvent.Spawner.GLUMP_SPAWNER)
		{
			TileView tileView = _boardView.GetTileViewForPosition(_targetGemPosition);
			tileView.VisualiseTileRebuild(_lockCount);
		}
		else
		{
			GemView gemView = _boardView.GetGemViewAtGridPosition(_targetGemPosition);
			gemView.VisualiseGemRebuild(_lockCount);
		}
	}

	private void ExplosionAnimationComplete()
	{			                                             
		_explosionVisuallyComplete = true;
		CheckForComplete();
	}

	/// <summary>
	/// Animation event at the clip's end, the second condition CheckForComplete waits for.
	/// </summary>
	public void Anim__ActionComplete()
	{
		_flyOverVisuallyComplete = true;
		CheckForComplete();
	}

	public void Anim__CanBeDestroyed()
	{
	}

	public void Reset()
	{
	}
}
