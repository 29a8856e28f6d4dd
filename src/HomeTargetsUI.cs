/*
 * Drives the home-mode target HUD: Setup shows the current target (a door when multicolour),
 * optionally the next target, and any blocking piece, and moves the panel between single and
 * multiple-target positions. HandleHomeMove flies a coloured pooled particle to the current target
 * and counts it in _movesToHandle. _updating stays true until every particle has landed.
 * UpdateWithHomeLevelModeInfo caches the new info at once but applies it only through
 * CallbackWhenFinishedUpdating, so the HUD changes after the particles arrive.
 */
using System;
using System.Collections.Generic;
using Match3;
using UnityEngine;
using Random = UnityEngine.Random;

public class HomeTargetsUI : MonoBehaviour
{
	public float _ParticleSpeed = 0.1f;
	public float _ParticlePauseTimeWithParticlesOn = 0.4f;
	public float _ParticlePauseTimeWithParticlesEnding = 1.5f;
	
	public Transform _PositionSingleTarget;
	public Transform _PositionMultipleTargets;
	
	public UISprite _BlockerSprite;
	public UISprite _BlockerSpriteOverlay;
	
	public HomeTargetElementUI _CurrentTargetElement;
	public HomeTargetElementUI _NextTargetElement;
	
	public GameObject _NextTargetParent;
	
	public FlyingParticleEffect _GreenParticlePrefab;
	public FlyingParticleEffect _YellowParticlePrefab;
	public FlyingParticleEffect _BlueParticlePrefab;
	public FlyingParticleEffect _RedParticlePrefab;
	public FlyingParticleEffect _OrangeParticlePrefab;
	public FlyingParticleEffect _PurpleParticlePrefab;
	
	private List<Action> _onFinishedUpdatingCallbacks = new List<Action>();

    private int _currentPathIndex = -1;  // pathIndex of the last setup call we received
	
	private bool _updating;
	
	private int _movesToHandle;
	
	private ObjectPool _greenParticleEffects;
	private ObjectPool _yellowParticleEffects;
	private ObjectPool _blueParticleEffects;
	private ObjectPool _redParticleEffects;
	private ObjectPool _orangeParticleEffects;
	private ObjectPool _purpleParticleEffects;
	
	/// <summary>
	/// Always the most recent info. Deferred updates read it when they run, so several updates
	/// queued during one flight all apply the newest state.
	/// </summary>
	private HomeLevelModeInfo _cachedHomeLevelModeInfo;
	
	public void Setup(HomeLevelModeInfo homeLevelModeInfo)
	{
		_cachedHomeLevelModeInfo = homeLevelModeInfo;
        if (homeLevelModeInfo.PathIndex != _currentPathIndex) {
            _currentPathIndex = homeLevelModeInfo.PathIndex;
        }
		
		if (_greenParticleEffects == null)
		{
			_greenParticleEffects = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(_GreenParticlePrefab);
		}
		if (_yellowParticleEffects == null)
		{
			_yellowParticleEffects = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(_YellowParticlePrefab);
		}
		if (_blueParticleEffects == null)
		{
			_blueParticleEffects = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(_BlueParticlePrefab);
		}
		if (_redParticleEffects == null)
		{
			_redParticleEffects = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(_RedParticlePrefab);
		}
		if (_orangeParticleEffects == null)
		{
			_orangeParticleEffects = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(_OrangeParticlePrefab);
		}
		if (_purpleParticleEffects == null)
		{
			_purpleParticleEffects = SingletonBehaviour<GameObjectPoolContainer>.Instance.GetPoolForObject(_PurpleParticlePrefab);
		}
		
		if (homeLevelModeInfo.IsMultiColor)
		{
			_CurrentTargetElement.SetupWithHomeDoor();
		}
		else
		{
			_CurrentTargetElement.Setup(homeLevelModeInfo.CurrentTarget);
		}
        _CurrentTargetElement.gameObject.SetActive(true);
        // The next target is shown only when at least two path positions lie beyond the current
        // index and it differs from the current target. For example, with 6 positions, PathIndex 3
        // gives 3 < 4 and shows it, while PathIndex 4 does not.
        bool showNext = homeLevelModeInfo.PathIndex < homeLevelModeInfo.PathPositions.Count - 2 && homeLevelModeInfo.NextTarget != homeLevelModeInfo.CurrentTarget;
        _NextTargetElement.Setup(homeLevelModeInfo.NextTarget);
        _NextTargetParent.gameObject.SetActive(showNext);
        transform.localPosition = showNext ? _PositionMultipleTargets.localPosition : _PositionSingleTarget.localPosition;
		
		// Blockers are hidden first and re-shown only when the info still carries a blocking gem.
		_BlockerSprite.gameObject.SetActive(false);
		_BlockerSpriteOverlay.gameObject.SetActive(false);
		
		if(_cachedHomeLevelModeInfo.BlockingGemInfo != null)
		{
			ShowBlockingPiece(_cachedHomeLevelModeInfo);
		}
	}
	
	public void UpdateWithHomeLevelModeInfo(HomeLevelModeInfo homeLevelModeInfo)
	{
		_cachedHomeLevelModeInfo = homeLevelModeInfo;
		// The delegate runs immediately when no particles are in flight, otherwise after the last
		// one lands.
		CallbackWhenFinishedUpdating(delegate
		{
			ActuallyDoUpdate();
		});
	}

	private void ActuallyDoUpdate()
	{
		// A blocked target shows only the blocker and skips the full Setup, so the target elements
		// stay as they were.
		if(_cachedHomeLevelModeInfo.BlockingGemInfo != null)
		{
			ShowBlockingPiece(_cachedHomeLevelModeInfo);
			return;
		}
	
		Setup(_cachedHomeLevelModeInfo);
	}

	public void HandleHomeMove(GemColor matchColour, Vector3 matchPosition)
	{
		// _updating is set before the effect starts, so updates requested meanwhile are queued
		// rather than applied at once.
		_updating = true;
		++_movesToHandle;
		ShowEffectForMatch(matchPosition, matchColour);
	}

	private void ShowEffectForMatch(Vector3 matchPosition, GemColor colour)
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.HOME_MATCH_PARTICLE);
		FlyingParticleEffect particleEffect = null;
		ObjectPool pool = null;
		
		switch(colour)
		{
			case GemColor.COLOR_1: pool = _blueParticleEffects; break;
			case GemColor.COLOR_2: pool = _greenParticleEffects; break;
			case GemColor.COLOR_3: pool = _yellowParticleEffects; break;
			case GemColor.COLOR_4: pool = _orangeParticleEffects; break;
			case GemColor.COLOR_5: pool = _redParticleEffects; break;
			case GemColor.COLOR_6: pool = _purpleParticleEffects; break;
			// With no particle to fly, the move is treated as landed at once.
			default: Debug.LogError("No effect found for match with colour " + colour); EffectVisuallyComplete(); return;
		}
		
		particleEffect = pool.GetPooledObjectAndReParent(this.transform) as FlyingParticleEffect;
		particleEffect.gameObject.SetActive(true);
		
		// Make the Z co-ordinate of the start position the same as the flying particle effect particle system
		Vector3 startPosition = matchPosition;
		startPosition.z = particleEffect.transform.localPosition.z;
		
		// Get the destination in local coordinates with scale removed
		Vector3 distanceBetweenLocalCurrentTargetAndStart = _CurrentTargetElement._GemSprite.transform.position - this.transform.position;
		distanceBetweenLocalCurrentTargetAndStart = new Vector3(distanceBetweenLocalCurrentTargetAndStart.x / this.transform.lossyScale.x, 
																distanceBetweenLocalCurrentTargetAndStart.y / this.transform.lossyScale.y, 
																1);
		distanceBetweenLocalCurrentTargetAndStart.z = particleEffect.transform.localPosition.z;
		
		particleEffect.Fly(
			startPosition, 
			distanceBetweenLocalCurrentTargetAndStart, 
			_ParticleSpeed, 
			delegate(FlyingParticleEffect effect) {
				EffectVisuallyComplete();
			},
			delegate(FlyingParticleEffect effect) {
				EffectCanBeDestroyed(effect, pool);
			}, 
			true,
			_ParticlePauseTimeWithParticlesOn,
			_ParticlePauseTimeWithParticlesEnding);
	}
	
	private void EffectVisuallyComplete()
	{
		--_movesToHandle;

		// Only the final landing ends the update. Two overlapping moves raise the count to 2, and
		// the second landing returns it to 0.
		if (_movesToHandle == 0)
		{
			UpdatingComplete();
		}
	}

	private void EffectCanBeDestroyed(FlyingParticleEffect flyingParticleEffect, ObjectPool originalPool)
	{
		// The effect is deactivated before it goes back to its pool.
		flyingParticleEffect.gameObject.SetActive(false);
		originalPool.ReturnToPool(flyingParticleEffect);
	}

	private void UpdatingComplete()
	{
		// Cleared before the callbacks run, so any CallbackWhenFinishedUpdating made inside them
		// executes immediately.
		_updating = false;
		
		List<Action> callbacks = new List<Action>(_onFinishedUpdatingCallbacks);
		_onFinishedUpdatingCallbacks.Clear();

		foreach (Action action in callbacks)
		{
			action();
		}
	}
	
	public void ShowBlockingPiece(HomeLevelModeInfo homeLevelModeInfo)
	{
		GemInfo gemInfo = homeLevelModeInfo.BlockingGemInfo;
		// Random.value picks the sprite variant, so the blocker's look can differ on each call.
		_BlockerSprite.spriteName = GemUtils.GemSpriteName(gemInfo.Type, gemInfo.Color, Random.value);
		_BlockerSprite.gameObject.SetActive(true);
		
		TileInfo tileInfo = homeLevelModeInfo.BlockingTileInfo;
		
		// The trapped check comes first, so a tile that counts as both trapped and frozen shows
		// the trapped overlay.
		if(TileUtil.IsTrapped(tileInfo.Type))
		{
			_BlockerSpriteOverlay.spriteName = "trapped_front";
			_BlockerSpriteOverlay.gameObject.SetActive(true);
		}
		else if(TileUtil.IsFrozen(tileInfo.Type))
		{
			_BlockerSpriteOverlay.spriteName = "ice";
			_BlockerSpriteOverlay.gameObject.SetActive(true);
		}
		else
		{
			_BlockerSpriteOverlay.gameObject.SetActive(false);
		}
		
		// While blocked, the current-target element is hidden and the current target's icon is
		// shown in the next-target slot.
		_CurrentTargetElement.gameObject.SetActive(false);
		_NextTargetElement.Setup(homeLevelModeInfo.CurrentTarget);
	}
	
	public void CallbackWhenFinishedUpdating(Action callback)
	{
		if (!_updating)
		{
			callback();
		}
		else
		{
			_onFinishedUpdatingCallbacks.Add(callback);
		}
	}
}
