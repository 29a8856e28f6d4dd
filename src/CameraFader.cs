using UnityEngine;

/// <summary>
/// A full-screen coloured quad in front of the windows whose opacity follows the fade level:
/// FadeOut covers the screen with a colour, FadeIn uncovers it, each over the given seconds of real
/// time (so fades run while the game is paused), then the handler runs once.
/// </summary>
public class CameraFader : UIWindowStackEffect<CameraFader>
{
    private const float DEFAULT_FADE_TIME = 0.35f;

    private UITexture _quad;
    private Color _colour = Color.black;

    protected override void Awake()
    {
        base.Awake();
        if ((object)Instance != this)
        {
            return;
        }

        GameObject quad = new GameObject("FadeQuad");
        quad.layer = gameObject.layer;
        quad.transform.parent = transform;
        quad.transform.localPosition = Vector3.zero;
        quad.transform.localScale = new Vector3(Screen.width, Screen.height, 1f);
        _quad = quad.AddComponent<UITexture>();
        _quad.mainTexture = Texture2D.whiteTexture;
        ApplyFadeLevel();
    }

    /// <summary>
    /// A null colour fades to the colour of the last fade (black at first).
    /// </summary>
    public void FadeOut(FadeComplete onFadedOut, Color? colour, float seconds)
    {
        if (colour.HasValue)
        {
            _colour = colour.Value;
        }
        StartFade(FadeDirection.FadeOut, 1f, seconds, onFadedOut);
    }

    public void FadeIn(FadeComplete onFadedIn)
    {
        FadeIn(DEFAULT_FADE_TIME, onFadedIn);
    }

    public void FadeIn(float seconds)
    {
        FadeIn(seconds, null);
    }

    public void FadeIn(float seconds, FadeComplete onFadedIn)
    {
        StartFade(FadeDirection.FadeIn, 0f, seconds, onFadedIn);
    }

    public void FadeOutImmediately()
    {
        _fadeDirection = FadeDirection.None;
        _fadeCompleteHandler = null;
        _fadeLevel = 1f;
        _targetFadeLevel = 1f;
        ApplyFadeLevel();
    }

    private void StartFade(FadeDirection direction, float target, float seconds, FadeComplete onComplete)
    {
        _fadeDirection = direction;
        _fadeTime = Mathf.Max(0f, seconds);
        _targetFadeLevel = target;
        _fadeCompleteHandler = onComplete;
        if (_fadeTime == 0f)
        {
            _fadeLevel = target;
            ApplyFadeLevel();
        }
    }

    protected override void Update()
    {
        // A fade asked for while already at its level completes on the next frame; the base class
        // only completes fades that move.
        if (_fadeCompleteHandler != null && Mathf.Approximately(_fadeLevel, _targetFadeLevel))
        {
            FadeComplete done = _fadeCompleteHandler;
            _fadeCompleteHandler = null;
            _fadeLevel = _targetFadeLevel;
            done();
        }
        base.Update();
        if (Mathf.Approximately(_fadeLevel, _targetFadeLevel))
        {
            _fadeDirection = FadeDirection.None;
        }
        ApplyFadeLevel();
    }

    private void ApplyFadeLevel()
    {
        if (_quad == null)
        {
            return;
        }
        Color c = _colour;
        c.a = _colour.a * _fadeLevel;
        _quad.color = c;
        _quad.gameObject.SetActive(_fadeLevel > 0f);
    }
}
