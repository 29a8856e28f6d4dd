/*
 * Builds the map UI in Start only in portrait orientation: it loads the MapUI portrait prefab from
 * an asset bundle, parents it under _uiParent and stores its MapUI in a static field. WaitForMapUI
 * runs a callback at once when that field is set, or holds it until Start fills it.
 */
using System;
using UnityEngine;

public class MapUIRoot : MonoBehaviour
{
	#region Variables

	public MapUI MapUI { get { return _mapUI; } }
	
	[SerializeField]
	private GameObject		_uiParent;
	
	private static MapUI 	_mapUI 			= null;
	private static Action<MapUI> _mapUILoaded	= delegate (MapUI a) {}; 

	#endregion
	
	#region Methods

    public static void WaitForMapUI(Action<MapUI> completeAction)
    {
        if(_mapUI != null)
        {
            completeAction(_mapUI);
        }
        else
        {
            // Only one pending callback is kept, so a second call before loading replaces the
            // first.
            _mapUILoaded = completeAction;
        }
    }
	#endregion
	
	#region MonoBehaviour
	
	// Use this for initialization
	private void Start()
	{
		// Create our ui (NGUI) elements
		if( DeviceManager.Instance.Orientation == DeviceManager.OrientationType.PORTRAIT )
		{
			GameObject menuPrefab = AssetBundleManager.Instance.LoadAsset<GameObject>( string.Format("{0}:{1}", "MapUI", "prefabs/MapUI_portrait") );

			GameObject uiGo = Instantiate(menuPrefab) as GameObject;

			if (uiGo != null)
			{
                _mapUI = uiGo.GetComponent<MapUI>();

				if(_mapUI != null)
				{
					// The callback is swapped for a no-op before it runs, so it fires once.
					Action<MapUI> completed = _mapUILoaded;
					_mapUILoaded = delegate (MapUI a) { };
					completed(_mapUI);
				}
			}

			UIAnchor anchor = _uiParent.GetComponent<UIAnchor>();
			if (anchor != null) 
			{
				anchor.side = UIAnchor.Side.Top;
			}
		    uiGo.transform.SetParentMaintainingTransform(_uiParent.transform);
		    uiGo.SetLayerRecursively(_uiParent.layer);
		}
	}
	
	#endregion
}
