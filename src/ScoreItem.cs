/*
 * Floating score label. Setup attaches it to a parent, sets the localized score text and the gem
 * color, then runs four Go tweens on the scale, alpha and position properties. The label grows
 * from almost nothing, fades in, fades out from halfway, and rises 60 units over one second, after
 * which the completion action runs. Start adds a UIPanel to the parent when the parent has none.
 */
using Match3;
using UnityEngine;

public class ScoreItem : MonoBehaviour 
{
    #region external spec

    public UILabel _ScoreLabel;

    /// <summary>
    /// Overwritten in Setup with the current local x scale, so a scale of 1 restores the prefab's
    /// size.
    /// </summary>
    public float _scaleValue = 72f;

    #endregion

    #region behaviour
    
    /// <summary>
    /// The timings are passed to Go as seconds. Because the total is 1, each also equals a fraction
    /// of the whole; for example, the fade-out starts at 0.5 and ends at 1.0, together with the
    /// rise.
    /// </summary>
    private const float TOTAL_TIME              = 1.0f;

    private const float SCALE_UP_TIME_PERCENTAGE  = 0.2f;
    private const float FADE_UP_TIME_PERCENTAGE   = 0.3f;
    private const float SCALE_UP_START_DELAY_PERCENTAGE  = 0f;
    private const float FADE_UP_START_DELAY_PERCENTAGE   = 0f;

    private const float FADE_DOWN_TIME_PERCENTAGE  = 0.5f;
    private const float FADE_DOWN_START_DELAY_PERCENTAGE   = 0.5f;
    
    
    
    
    public void Start()
    {
        if (transform.parent.GetComponent<UIPanel>() == null)
        {
            this.transform.parent.gameObject.AddComponent(typeof(UIPanel));
        }
    }
    
    public void SetScore(int score)
    {
        _ScoreLabel.FormatFromLocaKey( new object[] { score.ToString() });
    }

    public void SetColor(GemColor gemColor)
    {
        var color = Defines.GetColor(gemColor);
        _ScoreLabel.color = color;
    }
    
    /// <summary>
    /// Relative to _scaleValue: with _scaleValue 72, a scale of 0.5 sets local x and y to 36 and
    /// keeps z.
    /// </summary>
    public float scale {
        get { return transform.localScale.x / _scaleValue; }
        set {
            float newScale = value * _scaleValue;
            var newScaleVec = new Vector3(newScale, newScale, transform.localScale.z);

            transform.localScale = newScaleVec;
        }
    }

    /// <summary>
    /// The setter changes the alpha of the main color and both custom colors together; the getter
    /// reads only the main color.
    /// </summary>
    public float alpha {
        get { return _ScoreLabel.color.a; }

        set {
            var tempColor = _ScoreLabel.color;
            tempColor.a = value;
            _ScoreLabel.color = tempColor;
            
            var tempColor1 = _ScoreLabel.customColor1;
            tempColor1.a = value;
            _ScoreLabel.customColor1 = tempColor1;

            var tempColor2 = _ScoreLabel.customColor2;
            tempColor2.a = value;
            _ScoreLabel.customColor2 = tempColor2;
        }
    }
    

    /// <summary>
    /// Works in local x and y only; z is kept.
    /// </summary>
    public Vector2 position {
        get { return new Vector2(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y); }

        set {
            var newPos = new Vector3(value.x, value.y, gameObject.transform.localPosition.z);
            gameObject.transform.localPosition = newPos;
        }
    }
    
    public void Setup(GameObject parent, Vector2 screenPos, int score, GemColor gemColor, System.Action completeAction)
    {
        transform.SetParentMaintainingTransform(parent.transform);
        gameObject.SetLayerRecursively(parent.layer);
        SetScore(score);
        SetColor(gemColor);
        transform.localPosition = new Vector3(screenPos.x, screenPos.y, transform.localPosition.z);

        // Captured before scale is set near zero, so the tween to 1 returns the label to this
        // size.
        _scaleValue = transform.localScale.x;
        scale = 0.001f;
        alpha = 0.0f;
        

        Go.to(this, SCALE_UP_TIME_PERCENTAGE,
            new GoTweenConfig()
                .floatProp("scale", 1.0f)
                .setDelay(SCALE_UP_START_DELAY_PERCENTAGE)
                .setEaseType(GoEaseType.SineIn));

        Go.to(this, FADE_UP_TIME_PERCENTAGE, new GoTweenConfig().floatProp("alpha", 1.0f).setDelay(FADE_UP_START_DELAY_PERCENTAGE));

        Go.to(this, FADE_DOWN_TIME_PERCENTAGE,
            new GoTweenConfig().floatProp("alpha", 0.0f)
                .setDelay(FADE_DOWN_START_DELAY_PERCENTAGE).setEaseType(GoEaseType.SineIn));

        // Read after the local position is set; for example, a screenPos of (100, 200) rises to
        // (100, 260).
        Vector2 endPos = position;
        endPos.y += 60f;
        Go.to(this, TOTAL_TIME, 
            new GoTweenConfig().vector2Prop("position", endPos)
                .onComplete(delegate (AbstractGoTween tween)
                {
                    // Runs only when the one-second move tween completes.
                    completeAction();
                }));
    }
    #endregion
}
