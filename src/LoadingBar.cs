/*
 * Animates a progress bar. FillPercent sets a target, and Update eases the sprite's fill toward it
 * one step per frame while it scrolls a striped texture sideways.
 */
using UnityEngine;

public class LoadingBar : MonoBehaviour
{
    private const float MAX_FILL_SPEED = 0.2f;

    [SerializeField]
    private UISprite _fillSprite;

    [SerializeField]
    private UITexture _stripeBar;

    [SerializeField]
    private int _minFillSize = 2;

    [SerializeField]
    private int _maxFillSize = 200;

    private float _currentFillPercent;
    private float _totalfillPercent;

    Vector2 animateUVs = new Vector2(0.4f, 0.0f);

    private bool _needsUpdate = true;

    void Awake()
    {
        _fillSprite.gameObject.SetActive(false);
    }

    public float FillPercent
    {
        get { return _totalfillPercent; }
        set
        {
            // Values are clamped to 0..1, and the target is stored only when _maxFillSize exceeds
            // _minFillSize; otherwise the set is ignored.
            float fillValue = Mathf.Clamp(value, 0f, 1f);

            if (_maxFillSize > _minFillSize)
            {
                _totalfillPercent = fillValue;
                RefreshView();
            }
        }
    }

    private void RefreshView()
    {
        _needsUpdate = true;
    }

    void Update()
    {
        if(_needsUpdate)
        {
            // The sprite hidden in Awake is shown on the first frame, because _needsUpdate starts
            // true.
            _fillSprite.gameObject.SetActive(true);
            _currentFillPercent += GetFillSpeed();

            // An overshoot, or a target lowered below the current fill, snaps straight to the
            // target and stops the animation.
            if (_currentFillPercent >= _totalfillPercent)
            {
                _currentFillPercent = _totalfillPercent;
                _needsUpdate = false;
            }

            if(_fillSprite != null)
            {
                _fillSprite.fillAmount = _currentFillPercent;
            }
        }

        if(_stripeBar != null)
        {
            var uvRect = _stripeBar.uvRect;
            // Scrolls the stripe texture by 0.4 UV units per second, independent of frame rate.
            uvRect.x = uvRect.x + Time.deltaTime * animateUVs.x;
            _stripeBar.uvRect = uvRect;
        }
    }

    private float GetFillSpeed()
    {
        if(_totalfillPercent == 0f)
        {
            return 0f;
        }

        float fillSpeedPercent = 0f;

        // A full target fills in a single frame.
        if(_totalfillPercent == 1f)
        {
            fillSpeedPercent = 1f;
        }
        else
        {
            // Each frame closes 0.2/target of the remaining gap; for example, target 0.5 starting
            // from 0 gives steps of 0.2, 0.12 and 0.072.
            fillSpeedPercent = (1f - (_currentFillPercent / _totalfillPercent)) * MAX_FILL_SPEED;
        }

        return fillSpeedPercent;
    }
}
