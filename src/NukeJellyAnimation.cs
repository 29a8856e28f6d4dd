/*
 * Plays a special gem removal in which trail particles fly from the special gem to each affected
 * gem and explode it. Setup only stores its inputs; the work runs once on the next Update. The
 * main gem explodes straight away. Each child gem is finished either at once, when it has no view,
 * or after both its explosion and its trail particle have ended, in either order. A running count
 * of finished children fires the completion action when it equals the number of child events.
 */
using UnityEngine;
using System.Collections.Generic;
using Match3;

public class NukeJellyAnimation : MonoBehaviour
{	
	public float _TimetoMoveToGems = 0.5f;
	public float _TimeToLingerAtGems = 0.5f;
	
	public	ParticleSystem _NukeTrailColor1FX;
	public	ParticleSystem _NukeTrailColor2FX;
	public	ParticleSystem _NukeTrailColor3FX;
	public	ParticleSystem _NukeTrailColor4FX;
	public	ParticleSystem _NukeTrailColor5FX;
	public	ParticleSystem _NukeTrailColor6FX;
	
	bool _needsSetup = false;
	BoardView.SpecialGemEventHolder _specialGemHolder;
	BoardView _boardView;
	int _finishCount;
	System.Action _completeAction = ()=>{};
	/// <summary>
	/// Per child event, whether its explosion or its particle has ended; the child is finished only
	/// when both flags are true.
	/// </summary>
	Dictionary<GemRemovedEvent, bool> _explosionFinished = new Dictionary<GemRemovedEvent, bool>();
	Dictionary<GemRemovedEvent, bool> _particlesFinished = new Dictionary<GemRemovedEvent, bool>();
	
	void OnDestroy()
	{
		_specialGemHolder = null;
		_boardView = null;	
	}
	
	public void Setup(BoardView.SpecialGemEventHolder specialGemHolder, BoardView boardView, System.Action completeAction)
	{
		_specialGemHolder = specialGemHolder;
		_boardView = boardView;
		if(completeAction != null)
		{
			_completeAction = completeAction;
		}
		_needsSetup = true;
	}
	
	/// <summary>
	/// Picks the trail prefab by the gem's color and returns null for any color outside the six
	/// listed.
	/// </summary>
	ParticleSystem GetParticleSystemForColor(GemColor gemColor)
	{
		ParticleSystem returnSystem = null;
		
		switch(gemColor)
		{
			case GemColor.COLOR_1:
				return _NukeTrailColor1FX;
			case GemColor.COLOR_2:
				return _NukeTrailColor2FX;
			case GemColor.COLOR_3:
				return _NukeTrailColor3FX;
			case GemColor.COLOR_4:
				return _NukeTrailColor4FX;
			case GemColor.COLOR_5:
				return _NukeTrailColor5FX;
			case GemColor.COLOR_6:
				return _NukeTrailColor6FX;
		}
		
		return returnSystem;
	}
	
	void Update()
	{
		if(_needsSetup)
		{
			_finishCount = 0;
			_needsSetup = false;
			
			// With no view for the main gem, its completion callback runs directly, so the holder
			// is never left waiting for it.
			GemView mainGemView = _boardView.GetGemViewForGem(_specialGemHolder.MainRemovedEvent.RemovedGemInfo.GemRef);
			if(mainGemView != null)
			{
				mainGemView.Explode(_specialGemHolder.CompleteAction);
			}
			else
			{
				_specialGemHolder.CompleteAction();
			}
			
			foreach(GemRemovedEvent gemRemovedEvent in _specialGemHolder.ChildRemovedEvents)
			{
				GemView gemView = _boardView.GetGemViewForGem(gemRemovedEvent.RemovedGemInfo.GemRef);
				if(gemView == null)
				{
					IncrementFinishCount();
					_specialGemHolder.ChildFinishedCallbacks[gemRemovedEvent]();
					continue;
				}
				// Every trail uses the main gem's color, not the child gem's.
				ParticleSystem particleSystemPrefab = GetParticleSystemForColor(_specialGemHolder.MainRemovedEvent.RemovedGemInfo.Color);
				
				if(particleSystemPrefab != null)
				{
					ParticleSystem trailParticle = (ParticleSystem)Instantiate(particleSystemPrefab);
					trailParticle.gameObject.transform.SetParentMaintainingTransform(transform);
					trailParticle.gameObject.SetLayerRecursively(gameObject.layer);
					Vector3 initGemPos = _specialGemHolder.InitialGemPosition;
					// Spawns the trail at the special gem's starting position, one unit lower in
					// z.
					trailParticle.transform.localPosition = new Vector3(initGemPos.x, initGemPos.y, initGemPos.z - 1);
					trailParticle.Play();
					Vector3 destPos = gemView._GameObject.transform.localPosition;
					// The destination keeps the trail's z, so the tween moves it only in x and y.
					destPos.z = trailParticle.transform.localPosition.z;

					// A separate copy per iteration gives each closure its own event. Add throws
					// on a duplicate key, so each child event must be distinct.
					GemRemovedEvent gemRemovedEventStoreForCallback = gemRemovedEvent;
					_explosionFinished.Add(gemRemovedEventStoreForCallback, false);
					_particlesFinished.Add(gemRemovedEventStoreForCallback, false);

					Go.to(trailParticle.gameObject.transform, _TimetoMoveToGems, new GoTweenConfig().vector3Prop("localPosition", destPos).setEaseType(GoEaseType.Linear).onComplete(obj =>
					{
						gemView.Explode(() => 
						{
							GemExplosionComplete(gemRemovedEventStoreForCallback);
						});

  						// This tween targets the position the trail already holds, so it keeps the
  						// trail in place for the linger time before stopping it.
  						Go.to(trailParticle.gameObject.transform, _TimeToLingerAtGems, new GoTweenConfig().vector3Prop("localPosition", destPos).setEaseType(GoEaseType.Linear).onComplete(obj1 =>
						{
							trailParticle.Stop();
							ParticleComplete(gemRemovedEventStoreForCallback);
						}));
					}));
				}
			}
		}
	}
	
	void IncrementFinishCount()
	{
		++_finishCount;
		// With three children, one without a view counts 1 at once; the other two bring the count
		// to 3 and fire the completion action.
		if(_finishCount == _specialGemHolder.ChildRemovedEvents.Count)
		{
			_completeAction();
		}
	}
	
	void GemExplosionComplete(GemRemovedEvent gemRemovedEvent)
	{
		_explosionFinished[gemRemovedEvent] = true;
		if(_particlesFinished[gemRemovedEvent])
		{
			IncrementFinishCount();
			_specialGemHolder.ChildFinishedCallbacks[gemRemovedEvent]();
		}
	}
	
	void ParticleComplete(GemRemovedEvent gemRemovedEvent)
	{
		_particlesFinished[gemRemovedEvent] = true;
		if(_explosionFinished[gemRemovedEvent])
		{
			IncrementFinishCount();
			_specialGemHolder.ChildFinishedCallbacks[gemRemovedEvent]();
		}
	}
}
