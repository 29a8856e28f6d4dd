using UnityEngine;

/// <summary>
/// A script to highlight the current map node.
/// </summary>
public class MapNodeHighlight : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// The material to fade.
    /// </summary>
    private Material _material;

    /// <summary>
    /// The mesh renderer to show/hide.
    /// </summary>
    private MeshRenderer _meshRenderer;

    /// <summary>
    /// The currently running GoTween instance.
    /// </summary>
    private GoTween _fadeTween;

    #endregion

    #region Properties

    /// <summary>
    /// The time the highlight takes to fade in or out.
    /// </summary>
    [SerializeField]
    private float _fadeInTime = 1.0f;

    /// <summary>
    /// The offset of the highlight from the map node.
    /// </summary>
    [SerializeField]
    private Vector2 _offset = Vector2.zero;

    #endregion

    #region Unity methods

    /// <summary>
    /// Awake this instance.
    /// </summary>
    private void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
        // Reading .material gives this renderer its own material copy, so fading here changes no
        // other object sharing it.
        _material = _meshRenderer.material;
        // Hidden until ShowHighlight is first called.
        _meshRenderer.enabled = false;
    }

    /// <summary>
    /// Called when GameObject is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        // Stops a running fade from writing to the material after this object is gone.
        if (_fadeTween != null)
        {
            _fadeTween.destroy();
            _fadeTween = null;
        }
    }

    #endregion

    #region Public API

    /// <summary>
    /// Shows the highlight.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="immediate">If the highlight should fade in or show immediately.</param>
    public void ShowHighlight(Vector2 target, bool immediate = false)
    {
        Vector3 pos = (Vector2)target + _offset;
        // Only x and y follow the node; the z already set on this object is kept.
        pos.z = transform.position.z;
        transform.position = pos;

        _meshRenderer.enabled = true;

        if (immediate)
        {
            if (_fadeTween != null)
            {
                // Cancels any fade so it cannot overwrite the full opacity set below.
                _fadeTween.destroy();
                _fadeTween = null;
            }
            _material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        }
        else
        {
            // A fade-in always restarts from fully transparent, whatever the current alpha.
            _material.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            if (_fadeTween != null)
                _fadeTween.destroy();

            _fadeTween = Go.to(_material, _fadeInTime, 
                                      new GoTweenConfig().colorProp("color", new Color(1.0f, 1.0f, 1.0f, 1.0f)));
        }
    }

    /// <summary>
    /// Hides the highlight.
    /// </summary>
    /// <param name="immediate">If set to <c>true</c> immediate.</param>
    public void HideHighlight(bool immediate = false)
    {
        if (immediate)
        {
            _meshRenderer.enabled = false;
        }
        else
        {
            _material.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            if (_fadeTween != null)
                _fadeTween.destroy();

            // The renderer turns off only once the fade-out finishes.
            _fadeTween = Go.to(_material, _fadeInTime,
                                      new GoTweenConfig().colorProp("color", new Color(1.0f, 1.0f, 1.0f, 0.0f)).onComplete(
                t => { _meshRenderer.enabled = false; }));
        }
    }

    #endregion

}
