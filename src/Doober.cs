/*
 * Spawns a short burst of flying effect objects that travel from a start point to an end point
 * under the focused window, invoking a callback as each one arrives. ShowDoober loads the prefab
 * and optional effects, clones the configured number of copies with staggered delays, and hands
 * each its data through Setup. The first Update then places it and starts the tween and action
 * effect. Tween completion swaps to the end effect, and each copy destroys itself, with its effect
 * objects, once that effect stops.
 */
using System;
using UnityEngine;

public class Doober : MonoBehaviour
{
	public const string BEAN_ACTION_FX_ACTION				= "FX/JellyBeanDoober_Action";
	public const string BEAN_ACTION_FX_END					= "FX/JellyBeanDoober_End";
	public const string GEM_ACTION_FX_ACTION				= "FX/GemDoober_Action";
	public const string GEM_ACTION_FX_END					= "FX/GemDoober_End";
	public const string DOOBER_RESOURCE_PATH				= "prefabs/Doober";

	/// <summary>
	/// Fixed local z set at start; the tween target reuses the current z, so depth stays constant
	/// while moving.
	/// </summary>
	private const float DOOBER_GAME_WINDOW_START_Z			= -350f;
	
	/// <summary>
	/// ShowDoober reads these from the loaded prefab, not from the instances, so they tune the
	/// whole burst.
	/// </summary>
	public int					_NumDoobers					= 5;
	public float				_DelayBetweenDoobers		= 1.0f;
	public float				_MoveSpeed					= 800.0f;
	
	private GameObject			_actionFXGO;
	private GameObject			_endFXGO;
	private ParticleSystem		_actionFX;
	private ParticleSystem		_endFX;
	/// <summary>
	/// Set by Setup and consumed by the next Update, so placement and the tween start happen once,
	/// after parenting.
	/// </summary>
	private bool				_needsSetup;
	private Vector2				_startPos;
	private Vector2				_endPos;
	private DooberState			_state;
	private float				_delay;
	
	/// <summary>
	/// Defaults to a no-op so DooberMoveComplete can call it without a null check when Setup
	/// receives null.
	/// </summary>
	private Action				_dooberReachedEndPos = () => {};
	
	private enum DooberState
	{
		INIT,
		MOVING,
		ENDING,
		DONE
	}

	public static void ShowBeanDoober(Vector2 startPos, Vector2 endPos, Action dooberReachedEndPos)
	{
		ShowDoober(BEAN_ACTION_FX_ACTION, BEAN_ACTION_FX_END, startPos, endPos, dooberReachedEndPos);
	}

	public static void ShowGemDoober(Vector2 startPos, Vector2 endPos, Action dooberReachedEndPos)
	{
		ShowDoober(GEM_ACTION_FX_ACTION, GEM_ACTION_FX_END, startPos, endPos, dooberReachedEndPos);
	}

	public static GameObject GetDooberParent()
	{
		if (SingletonBehaviour<WindowStackController>.Instance == null)
		{
			return null;
		}

		return SingletonBehaviour<WindowStackController>.Instance._FocusedParent.gameObject;
	}
	
	public static void ShowDoober(string actionFXPath, string endFXPath, Vector2 startPos, Vector2 endPos, Action dooberReachedEndPos = null)
	{
		// Without a window stack controller there is no parent to attach to, so nothing is
		// spawned.
		if (SingletonBehaviour<WindowStackController>.Instance == null)
		{
			return;
		}
		
		UnityEngine.Object 	doober 			= SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<GameObject>(string.Format("{0}:{1}", "GameAssets", DOOBER_RESOURCE_PATH));
		Doober 				objDoober 		= ((GameObject)doober).GetComponent<Doober>();
		int 				numDoobers 		= objDoober._NumDoobers;
		float 				delayBetween 	= objDoober._DelayBetweenDoobers;
		UnityEngine.Object 	actionFX 		= null;
		UnityEngine.Object 	endFX 			= null;
		// Each effect path is optional; a null path means that effect is skipped for every copy.
		if (actionFXPath != null)
		{
			actionFX = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<GameObject>(string.Format("{0}:{1}", "GameAssets", actionFXPath));
		}
		if (endFXPath != null)
		{
			endFX = SelfInstantiatingSingletonBehaviour<AssetBundleManager>.Instance.LoadAsset<GameObject>(string.Format("{0}:{1}", "GameAssets", endFXPath));
		}
		// Add a delay for each succession doober
		float delay = 0f;
		// With the default 5 copies and 1.0 s spacing, the delays are 0, 1, 2, 3 and 4 seconds;
		// all copies share the callback, so it fires once per copy.
		for (int i = 0; i < numDoobers; ++i)
		{
			GameObject go = (GameObject)GameObject.Instantiate(doober);
			GameObject actionGO = null;
			if (actionFX != null)
			{
				actionGO = (GameObject)GameObject.Instantiate(actionFX);
			}
			GameObject endGO = null;
			if (endFX != null)
			{
				endGO = (GameObject)GameObject.Instantiate(endFX);
			}

			Doober objGO = go.GetComponent<Doober>();
			go.transform.SetParentMaintainingTransform(GetDooberParent().transform);
			go.SetLayerRecursively(GetDooberParent().layer);
			objGO.Setup(actionGO, endGO, startPos, endPos, delay, dooberReachedEndPos);
			delay += delayBetween;
		}
	}
	
	public void Setup(GameObject actionFXGO, GameObject endFXGO, Vector2 startPos, Vector2 endPos, float delay, Action dooberReachedEndPos)
	{
		if (dooberReachedEndPos != null)
		{
			_dooberReachedEndPos = dooberReachedEndPos;
		}
		_actionFXGO		= actionFXGO;
		_endFXGO		= endFXGO;
		_startPos		= startPos;
		_endPos			= endPos;
		_delay			= delay;
		
		_needsSetup		= true;
	}
	
	private void Update()
	{
		if (_needsSetup)
		{
			_needsSetup		= false;
			
			transform.localPosition = new Vector3(_startPos.x, _startPos.y, DOOBER_GAME_WINDOW_START_Z);
			
			if (_actionFXGO != null)
			{
				_actionFXGO.transform.SetParentMaintainingTransform(transform);
				_actionFXGO.SetLayerRecursively(gameObject.layer);
				_actionFX				= _actionFXGO.GetComponent<ParticleSystem>();
			}
			if (_endFXGO != null)
			{
				_endFXGO.transform.SetParentMaintainingTransform(transform);
				_endFXGO.SetLayerRecursively(gameObject.layer);
				_endFX				= _endFXGO.GetComponent<ParticleSystem>();
			}
			
			// Duration is distance over speed: 400 units at 800 per second gives a 0.5 s tween,
			// started after the stagger delay.
			float totalDist = (_endPos - _startPos).magnitude;
		
			if (_actionFX != null)
			{
				_actionFX.Play();
			}
			
			// Go!
			Go.to(transform, totalDist / _MoveSpeed, new GoTweenConfig().vector3Prop("localPosition", new Vector3(_endPos.x, _endPos.y, transform.localPosition.z), isRelative:false).setEaseType(GoEaseType.QuadOut).setDelay(_delay).onComplete(DooberMoveComplete).setUpdateType(GoUpdateType.TimeScaleIndependentUpdate));
			
			_state			= DooberState.MOVING;
		}
		// Polls each frame while the end effect plays; once it stops, the doober is marked done
		// and destroyed.
		if (_state == DooberState.ENDING)
		{
			if (_endFX != null)
			{				
				if (!_endFX.isPlaying)
				{
					_state		= DooberState.DONE;
					DooberFinished();
				}
			}
			else
			{				
				DooberFinished();				
			}
		}
	}
	
	/// <summary>
	/// Tween completion callback: the arrival callback runs before the end effect starts, so
	/// counters update as the effect begins.
	/// </summary>
	private void DooberMoveComplete(AbstractGoTween tween)
	{
		_state					= DooberState.ENDING;
		
		// Hint/give out the Coins at the END, which is good for the counting animation
		_dooberReachedEndPos();
			
		if (_actionFX)
		{
			_actionFX.Stop();
		}
			
		if (_endFX != null)
		{
			_endFX.Play();
		}
		else
		{			
			_state				= DooberState.DONE;
			DooberFinished();
		}
	}
	
	private void DooberFinished()
	{
		Destroy(gameObject);		
	}
	
	/// <summary>
	/// The effect objects are destroyed explicitly as well as being children, which also covers a
	/// doober destroyed before its first Update parented them.
	/// </summary>
	public void OnDestroy()
	{
		if (_actionFXGO != null)
		{
			Destroy(_actionFXGO);
		}
		
		if (_endFXGO != null)
		{
			Destroy(_endFXGO);
		}
	}
}
