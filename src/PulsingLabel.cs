/*
 * A copy of a label that grows and fades out each time it is activated. SetupWithLabel clones the
 * label once. Activate copies the current text, resets the scale and alpha, and starts two tweens
 * that drive this component's scale and alpha properties. When the scale tween completes it sets
 * _isFinished, and the next Update calls Reset, which destroys both tweens and deactivates the
 * object.
 */
using UnityEngine;

public class PulsingLabel : MonoBehaviour
{
    public UILabel _ScoreLabel = null;

    private GoTween _scaleUpTween;
    private GoTween _fadeDownTween;

    /// <summary>
    /// Base multiplier for the scale property; at 1.0, scale equals localScale.x.
    /// </summary>
    private float _scaleValue = 1.0f;

    /// <summary>
    /// When true, alpha changes also apply to both custom colours. When false, SetupWithLabel
    /// zeroes their alpha once.
    /// </summary>
    private bool _doBorder = true;

    public bool _isFinished = false;
    private float _endScale = 2.0f;
    private float _totalTime = 1;

    //times are percentages of the total time
    private const float SCALE_UP_TIME_PERCENTAGE = 1f;
    private const float SCALE_UP_START_DELAY_PERCENTAGE = 0f;
    private const float FADE_DOWN_TIME_PERCENTAGE = 0.7f;
    private const float FADE_DOWN_START_DELAY_PERCENTAGE = 0f;

    public void Update()
    {
        if (_isFinished)
        {
            Reset();
        }

    }

    public void SetupWithLabel(UILabel label, float endScale, float totalTime)
    {
        _endScale = endScale;
        _totalTime = totalTime;
        this._ScoreLabel = (UILabel)Instantiate(label);
        // Removes the PulsingLabelController that the clone carries over from the source label.
        Destroy(_ScoreLabel.GetComponent<PulsingLabelController>());
        this._ScoreLabel.transform.SetParentMaintainingTransform(this.transform);
        this._ScoreLabel.gameObject.SetLayerRecursively(gameObject.layer);
        _ScoreLabel.transform.localPosition = Vector3.zero;
        if (_doBorder == false)
        {
            var color = _ScoreLabel.customColor1;
            color.a = 0;
            _ScoreLabel.customColor1 = color;

            color = _ScoreLabel.customColor2;
            color.a = 0;
            _ScoreLabel.customColor2 = color;
        }
    }

    public void Activate(UILabel labelToDuplicate)
    {


        // Every activation restarts the copy at scale 1 and half alpha with the source label's
        // current text.
        this.scale = 1.0f;
        this.alpha = 0.5f;

        this.gameObject.SetActive(true);

        this._ScoreLabel.text = labelToDuplicate.text;

        this._isFinished = false;

        // Go.to on this component tweens the scale and alpha properties below by name.
        this._scaleUpTween =
            Go.to(this,
                  SCALE_UP_TIME_PERCENTAGE * _totalTime,
                  new GoTweenConfig()
                  .floatProp("scale", _endScale)
                  .setDelay(SCALE_UP_START_DELAY_PERCENTAGE * _totalTime)
                  .setEaseType(GoEaseType.Linear)
                  .onComplete((tween) =>
                  {
                      Finished();
                  }));

        //the fade out
        this._fadeDownTween =
            Go.to(this,
                  FADE_DOWN_TIME_PERCENTAGE * _totalTime,
                  new GoTweenConfig()
                  .floatProp("alpha", 0)
                  .setDelay(FADE_DOWN_START_DELAY_PERCENTAGE * _totalTime)
                  .setEaseType(GoEaseType.SineOut));
    }

    /// <summary>
    /// Also called by the controller before each Activate, which cuts short a pulse that is still
    /// running.
    /// </summary>
    public void Reset()
    {
        if (_scaleUpTween != null)
        {
            this._scaleUpTween.destroy();
        }

        if (_fadeDownTween != null)
        {
            this._fadeDownTween.destroy();
        }
        gameObject.SetActive(false);
    }

    private void Finished()
    {
        this._isFinished = true;
    }

    public float scale
    {
        get
        {
            return this.transform.localScale.x / this._scaleValue;
        }
        set
        {
            // Sets x and y to value multiplied by _scaleValue and keeps z; the getter divides by
            // the same factor.
            float scale = value * this._scaleValue;
            Vector3 newScale = new Vector3(scale, scale, this.transform.localScale.z);

            this.transform.localScale = newScale;
        }

    }

    public float alpha
    {
        get
        {
            // Reads only the main colour's alpha; the custom colours are written but never read
            // here.
            return this._ScoreLabel.color.a;
        }
        set
        {
            var color = _ScoreLabel.color;
            color.a = value;
            _ScoreLabel.color = color;

            if (_doBorder)
            {
                color = _ScoreLabel.customColor1;
                color.a = value;
                _ScoreLabel.customColor1 = color;

                color = _ScoreLabel.customColor2;
                color.a = value;
                _ScoreLabel.customColor2 = color;
            }
        }
    }

    public Vector2 position
    {
        get
        {
            return new Vector2(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y);
        }
        set
        {
            // Changes only the local x and y; the local z is kept.
            Vector3 position = new Vector3(value.x, value.y, gameObject.transform.localPosition.z);
            this.gameObject.transform.localPosition = position;
        }
    }
}
