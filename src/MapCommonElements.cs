using UnityEngine;

/// <summary>
/// Scene-wide holder for map assets, reached through the singleton Instance.
/// </summary>
public class MapCommonElements : SingletonBehaviour<MapCommonElements>
{
    #region Serialized Values

    [SerializeField] private MapCamera _mapCamera;

    /// <summary>
    /// An array, so callers choose which highlight to use; it may be empty if none are assigned.
    /// </summary>
    [SerializeField] private MapNodeHighlight[] _mapNodeHighlights;

    /// <summary>
    /// Prefabs are returned as assets, not instances; callers must instantiate them.
    /// </summary>
    [SerializeField] private GameObject _landscapeMapPopupPrefab;

    [SerializeField] private GameObject _playerMapTokenPrefab;
    #endregion

    protected override void Awake()
    {
        base.Awake();
        // A prefab without its highlights wired gets one, as the round robin needs at least one.
        if (_mapNodeHighlights == null || _mapNodeHighlights.Length == 0)
        {
            GameObject highlight = new GameObject("MapNodeHighlight");
            highlight.transform.parent = transform;
            highlight.AddComponent<MeshRenderer>();
            _mapNodeHighlights = new[] { highlight.AddComponent<MapNodeHighlight>() };
        }
    }

    #region Public Properties

    // Camera that should be used when being in the map
    public MapCamera MapCamera { get { return _mapCamera; } }

    // Node Highlight prefab
    public MapNodeHighlight[] MapNodeHighlights { get { return _mapNodeHighlights; } }

    // The Prefab that is the Prefab for each node popup
    public GameObject LandscapeMapPopupPrefab { get { return _landscapeMapPopupPrefab; } }

    // The Prefab that the players Map Token
    public GameObject PlayerMapTokenPrefab { get { return _playerMapTokenPrefab; } }

    #endregion
}
