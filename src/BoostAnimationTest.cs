/*
 * Test harness that shows one boost visual at a time under a root object and lets a touch play it.
 * Awake loads the touch manager, starts touch handling and registers this object as a single-touch
 * target. Start hides the FX test object and builds the visual for the selected type, and Update
 * rebuilds it whenever the selected type changes. Ending a touch plays the shuffle visual's
 * action, whose second callback argument builds a fresh visual. OnDestroy shows the FX test object
 * again.
 */
using UnityEngine;
using Match3;

public class BoostAnimationTest : MonoBehaviour, GameSingleTouchableInterface
{
	public GameObject _FXTestObject;

	public enum BoostType
	{
		HAMMER,
		TELEPORT,
		SHUFFLE,
	}

	public BoostType _BoostType;

	public GameObject _HammerVisualPrefab;
	public GameObject _ReshuffleVisualPrefab;
	public GameObject _TeleportVisualPrefab;

	public GameObject _VisualPrefabRoot;

	private BoostVisual _boostVisual;
	/// <summary>
	/// Starts as HAMMER, the enum's default, so for any other selected type the first Update
	/// rebuilds the visual made in Start.
	/// </summary>
	private BoostType _LastBoostType;
   
	void Awake()
	{
		Application.targetFrameRate = 60;
		DependableSingleton<GameTouchManager>.Load();

		SingletonBehaviour<GameTouchManager>.Instance.StartHandlingTouches();

		SingletonBehaviour<GameTouchManager>.Instance.AddSingleTouchTarget( this );
	}

	// Use this for initialization
	void Start ()
	{
		_FXTestObject.SetActive(false);
		CreateBoostVisual();
	}

	void CreateBoostVisual()
	{
		// Destroys the current visual first, so only one instance exists under the root at a time.
		if( _boostVisual != null
		&& _boostVisual != null )
		{
			GameObject.Destroy(_boostVisual.gameObject);
			_boostVisual = null;
		}
		// Assigned in every case of the switch; a value outside the three cases leaves
		// _boostVisual null.
		GameObject visualInstantance;

		switch(_BoostType)
		{
		case BoostType.HAMMER:
			{
				visualInstantance = (GameObject)GameObject.Instantiate(_HammerVisualPrefab);
				// The component type fetched must match the one HandleSingleTouchEnded casts to
				// for this boost type.
				_boostVisual = visualInstantance.GetComponent<HammerBoostVisual>();
				visualInstantance.transform.SetParentMaintainingTransform(_VisualPrefabRoot.transform);
			}
			break;

		case BoostType.SHUFFLE:
			{
				visualInstantance = (GameObject)GameObject.Instantiate(_ReshuffleVisualPrefab);
				_boostVisual = visualInstantance.GetComponent<ReshuffleBoostVisual>();
				visualInstantance.transform.SetParentMaintainingTransform(_VisualPrefabRoot.transform);
			}
			break;

		case BoostType.TELEPORT:
			{
				visualInstantance = (GameObject)GameObject.Instantiate(_TeleportVisualPrefab);
				_boostVisual = visualInstantance.GetComponent<TeleportBoostVisual>();
				visualInstantance.transform.SetParentMaintainingTransform(_VisualPrefabRoot.transform);
			}
			break;
		}
	}

	void OnDestroy()
	{
		if(_FXTestObject != null)
		{
			_FXTestObject.SetActive(true);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		// Compares against the type last built, so changing the selection while the scene runs
		// swaps the visual on the next frame.
		if( _BoostType != _LastBoostType )
		{
			CreateBoostVisual();
			_LastBoostType = _BoostType;
		}
	}

	#region GameSingleTouchableInterface implementation
	public bool HandleSingleTouchBegan(GameTouch touch)
	{
		// Returns true for every touch start.
		return true;
	}

	public void HandleSingleTouchMoved(GameTouch touch)
	{
	}

	public void HandleSingleTouchEnded(GameTouch touch)
	{
		// Skipped when no visual exists, for example after a boost type that matched no case.
		if( _boostVisual != null )
		{
			switch(_BoostType)
			{
			case BoostType.HAMMER:
				break;

			// Only the shuffle type reacts to a tap; hammer and teleport do nothing here.
			case BoostType.SHUFFLE:
				((ReshuffleBoostVisual)_boostVisual).PlayAction(
					null,
					(BoostVisual obj)=>
				    {
						// Replaces the played visual with a new one, so another tap can play the
						// action again.
						CreateBoostVisual();
					},
					null,
					null);
				break;

			case BoostType.TELEPORT:
				break;
			}
		}
	}

	public void HandleSingleTouchCanceled(GameTouch touch)
	{
	}

	public int touchPriority {
		get {
			// Fixed priority 0 for this touch target.
			return 0;
		}
	}
	#endregion

}
