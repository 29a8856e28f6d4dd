/*
 * Drives the harvest-target HUD: Setup picks a one- or two-target layout from the level's target
 * dictionary and labels each element, and each matched gem then flies a coloured pooled particle
 * to the first element. HarvestTotalsChanged stores the newest totals. When a particle lands,
 * every element is redrawn from whatever totals are stored at that moment. _matchesToHandle counts
 * particles still in flight, and when it drops back to zero the queued finished-updating callbacks
 * run once. Colour pools are fetched once from the shared pool container and reused across later
 * setups.
 */
using System;
using System.Collections.Generic;
using Match3;
using UnityEngine;

public class HarvestTargetsUI : MonoBehaviour
{
	public float _ParticleSpeed = 0.1f;
	public float _ParticlePauseTimeWithParticlesOn = 0.1f;
	public float _ParticlePauseTimeWithParticlesEnding = 1.5f;
	
	private HarvestLevelMode _harvestLevelMode;
	
	public FlyingParticleEffect _GreenParticlePrefab;
	public FlyingParticleEffect _YellowParticlePrefab;
	public FlyingParticleEffect _BlueParticlePrefab;
	public FlyingParticleEffect _RedParticlePrefab;
	public FlyingParticleEffect _OrangeParticlePrefab;
	public FlyingParticleEffect _PurpleParticlePrefab;
	
	public GameObject _1TargetPositions;
	public GameObject _2TargetPositions;
	
	public HarvestTargetElement[] _1TargetElements;
	public HarvestTargetElement[] _2TargetElements;
	
	private HarvestTargetElement[] _currentHarvestTargetElements;
	private List<Action> _onFinishedUpdatingCallbacks = new List<Action>();
	
	private int _matchesToHandle;
	
	private ObjectPool _greenParticleEffects;
	private ObjectPool _yellowParticleEffects;
	private ObjectPool _blueParticleEffects;
	private ObjectPool _redParticleEffects;
	private ObjectPool _orangeParticleEffects;
	private ObjectPool _purpleParticleEffects;
	
	/// <summary>
	/// Latest totals keyed by target bitmask, replaced wholesale by HarvestTotalsChanged and read
	/// only when a particle lands.
	/// </summary>
	private Dictionary<int, int> _nextHarvestTargetTotals;
	
	public void Setup(HarvestLevelModeInfo harvestLevelModeInfo)
	{
		Dictionary<int, int> harvestTargets = harvestLevelModeInfo.HarvestTargets;
		SetupWithHarvestTargets(harvestTargets);
	}
	
	private void SetupWithHarvestTargets(Dictionary<int, int> harvestTargets)
	{
		// Both layouts are hidden first, so exactly one stays active after this call even if the
		// target count changed since the last setup.
		Cleanup();
		
		// Each pool is requested only while its field is still null, so repeated setups reuse the
		// same six pools.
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
		
		// The chosen element array must hold at least as many entries as there are targets, or the
		// loop below indexes past its end.
		if (harvestTargets.Count == 1)
		{
			_currentHarvestTargetElements = _1TargetElements;
			_1TargetPositions.gameObject.SetActive(true);
		}
		else if (harvestTargets.Count == 2)
		{
			_currentHarvestTargetElements = _2TargetElements;
			_2TargetPositions.gameObject.SetActive(true);
		}
		else
		{
			throw new InvalidOperationException("We don't support anything other than 1 or 2 harvest targets");
		}
		
		int targetIndex = 0;
		// Elements are filled in the dictionary's enumeration order. The lookup by key yields the
		// same number as harvestTarget.Value.
		foreach (KeyValuePair<int, int> harvestTarget in harvestTargets)
		{
			_currentHarvestTargetElements[targetIndex].Setup(harvestTarget.Key, harvestTargets[harvestTarget.Key]);
			++targetIndex;
		}
	}
	
	public void HarvestTotalsChanged(Dictionary<int,int> harvestTargets)
	{
		_nextHarvestTargetTotals = harvestTargets;
	}
	
	/// <summary>
	/// Every gem, whatever its colour, flies to element 0. The in-flight count rises before the
	/// effect starts, so the landing callback can bring it back to zero.
	/// </summary>
	public void ShowGemEffect(GemColor gemColor, Vector3 gemPosition)
	{
		HarvestTargetElement harvestTargetElement = _currentHarvestTargetElements[0];
		++_matchesToHandle;
		ShowEffectForMatch(harvestTargetElement, gemPosition, gemColor);
	}

	private void ShowEffectForMatch(HarvestTargetElement element, Vector3 matchPosition, GemColor colour)
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.HOME_MATCH_PARTICLE);
		FlyingParticleEffect particleEffect = null;
		ObjectPool pool = null;
		
		// Colours outside COLOR_1 to COLOR_6 return here without spawning a particle.
		switch(colour)
		{
			case GemColor.COLOR_1: pool = _blueParticleEffects; break;
			case GemColor.COLOR_2: pool = _greenParticleEffects; break;
			case GemColor.COLOR_3: pool = _yellowParticleEffects; break;
			case GemColor.COLOR_4: pool = _orangeParticleEffects; break;
			case GemColor.COLOR_5: pool = _redParticleEffects; break;
			case GemColor.COLOR_6: pool = _purpleParticleEffects; break;
			default: return;
		}
		
		particleEffect = pool.GetPooledObjectAndReParent(this.transform) as FlyingParticleEffect;
		particleEffect.gameObject.SetActive(true);
		
		// Make the Z co-ordinate of the start position the same as the flying particle effect particle system
		Vector3 startPosition = matchPosition;
		startPosition.z = particleEffect.transform.localPosition.z;
		
		// Get the destination in local coordinates with scale removed
		Vector3 distanceBetweenLocalCurrentTargetAndStart = element._GemSprite.transform.position - this.transform.position;
		distanceBetweenLocalCurrentTargetAndStart = new Vector3(distanceBetweenLocalCurrentTargetAndStart.x / this.transform.lossyScale.x, 
																distanceBetweenLocalCurrentTargetAndStart.y / this.transform.lossyScale.y, 
																1);
		distanceBetweenLocalCurrentTargetAndStart.z = particleEffect.transform.localPosition.z;
		
		particleEffect.Fly(
			startPosition, 
			distanceBetweenLocalCurrentTargetAndStart, 
			_ParticleSpeed, 
			delegate(FlyingParticleEffect effect) {
				// The field is read when the particle lands, not when it is launched, so totals
				// updated mid-flight are the ones shown.
				EffectVisuallyComplete(element, _nextHarvestTargetTotals);
			},
			delegate(FlyingParticleEffect effect) {
				// The pool is captured per effect, so each particle goes back to the pool it came
				// from.
				EffectCanBeDestroyed(effect, pool);
			}, 
			true,
			_ParticlePauseTimeWithParticlesOn,
			_ParticlePauseTimeWithParticlesEnding);
	}
	
	private void EffectVisuallyComplete(HarvestTargetElement element, Dictionary<int,int> nextHarvestTargetTotals)
	{
		// Every gem flies to the first element, so each landing refreshes every target's count.
		foreach (HarvestTargetElement target in _currentHarvestTargetElements)
		{
			// Throws if the totals lack a key for any element's bitmask, since the dictionary
			// indexer is used rather than TryGetValue.
			target.SetValue(nextHarvestTargetTotals[target.Bitmask]);
		}
		
		--_matchesToHandle;

		// Only the last of several overlapping particles triggers completion. For example, three
		// matches raise the count to 3, and the third landing brings it to 0.
		if (_matchesToHandle == 0)
		{
			UpdatingComplete();
		}
	}
	
	private void EffectCanBeDestroyed(FlyingParticleEffect flyingParticleEffect, ObjectPool originalPool)
	{
		originalPool.ReturnToPool(flyingParticleEffect);
	}

	private void UpdatingComplete()
	{
		// The list is copied and cleared before invoking, so a callback that registers another one
		// neither changes the list being enumerated nor runs in this batch.
		List<Action> callbacks = new List<Action>(_onFinishedUpdatingCallbacks);
		_onFinishedUpdatingCallbacks.Clear();

		foreach (Action action in callbacks)
		{
			action();
		}
	}
	
	public void Cleanup()
	{
		// Null checks let Cleanup run before the layout references are assigned or after they are
		// destroyed.
		if (_1TargetPositions != null && _1TargetPositions.gameObject != null)
		{
			_1TargetPositions.gameObject.SetActive(false);
		}
		if (_2TargetPositions != null && _2TargetPositions.gameObject != null)
		{
			_2TargetPositions.gameObject.SetActive(false);
		}
	}
}
