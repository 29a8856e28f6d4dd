/*
 * A floating score popup. SetupWithLabel clones a template label under this object, and Activate
 * shows a number that grows to three times its size while it fades out. Two tweens from Go.to
 * drive the public scale and alpha properties by name. When the scale tween completes it sets
 * _isFinished, and the next Update calls Reset, which destroys both tweens and hides the object
 * until the next Activate.
 */
using UnityEngine;

public class ScoreHudAnimatedScore : MonoBehaviour 
{ 
	/// <summary>
	/// The *_PERCENTAGE constants are passed to the tweens directly as durations and delays; they
	/// are not multiplied by TOTAL_TIME.
	/// </summary>
	private const float TOTAL_TIME = 1f;

	private const float SCALE_UP_TIME_PERCENTAGE = 1f;
	private const float SCALE_UP_START_DELAY_PERCENTAGE = 0.0f;
	private const float FADE_DOWN_TIME_PERCENTAGE = 0.7f;
	private const float FADE_DOWN_START_DELAY_PERCENTAGE = 0.0f;
	
	private const float END_SCALE = 3.0f;

	public UILabel _ScoreLabel = null;

	/// <summary>
	/// Base scale that the scale property multiplies by. At 1, setting scale to 3 gives a
	/// localScale of 3,3 with z unchanged.
	/// </summary>
	private float _scaleValue = 1.0f;

	private GoTween _scaleUpTween = null;
	private GoTween _fadeDownTween = null;

	public bool _isFinished = false;

	private bool _doBorder = true;


	public void Update()
	{
		if(_isFinished)
		{
			Reset();
		}
	}

	public void SetupWithLabel(UILabel label)
	{
		_ScoreLabel = Instantiate(label) as UILabel;
		_ScoreLabel.transform.SetParentMaintainingTransform(transform);
		_ScoreLabel.gameObject.SetLayerRecursively(gameObject.layer);
		_ScoreLabel.transform.localPosition = Vector3.zero;

		// Without the border, the two custom colors are made fully transparent once here, because
		// the alpha setter then fades only the main color.
		if(!_doBorder)
		{
			Color color1 = _ScoreLabel.customColor1;
			color1.a = 0.0f;
			_ScoreLabel.customColor1 = color1;

			Color color2 = _ScoreLabel.customColor2;
			color2.a = 0.0f;
			_ScoreLabel.customColor2 = color2;
		}
	}

	public void Activate(int score)
	{
		// The popup starts at half alpha. The fade takes it to 0 over 0.7 while scale goes from 1
		// to 3 over 1, so the text is gone before the growth ends.
		scale = 1.0f;
		alpha = 0.5f;

		gameObject.SetActive(true);

		_ScoreLabel.FormatFromLocaKey(score);

		_isFinished = false;

		// The "scale" and "alpha" strings must match the property names below, since the tweens
		// set those properties through them.
		_scaleUpTween = Go.to(this, TOTAL_TIME, 
		                      new GoTweenConfig()
		                      	.floatProp("scale", END_SCALE) 
		                      	.setDelay(SCALE_UP_START_DELAY_PERCENTAGE) 
		                      	.setEaseType(GoEaseType.Linear) 
		                      	.onComplete(delegate(AbstractGoTween tween)
		                                     {
		 											Finished();
		                           			})
		                      );

		_fadeDownTween = Go.to(this, FADE_DOWN_TIME_PERCENTAGE,
		                       new GoTweenConfig()
		                       	.floatProp("alpha", 0.0f)
		                       	.setDelay(FADE_DOWN_START_DELAY_PERCENTAGE)
		                       	.setEaseType(GoEaseType.SineOut)
		                       );
	}

	public void Reset()
	{
		// Each tween is checked for null so Reset can run before the first Activate.
		if(_scaleUpTween != null)
			_scaleUpTween.destroy();

		if(_fadeDownTween != null)
			_fadeDownTween.destroy();

		gameObject.SetActive(false);
	}

	private void Finished()
	{
		_isFinished = true;
	}

	public float scale
	{
		get { return transform.localScale.x / _scaleValue; }
		set 
		{
			float sf = value * _scaleValue;
			Vector3 newScale = new Vector3(sf, sf, transform.localScale.z);
			transform.localScale = newScale;
		}
	}

	/// <summary>
	/// Sets the main color's alpha and, when _doBorder is set, both custom colors too, so the
	/// border fades with the text.
	/// </summary>
	public float alpha
	{
		get { return _ScoreLabel.color.a; }
		set 
		{
			Color color = _ScoreLabel.color;
			color.a = value;
			_ScoreLabel.color = color;

			if(_doBorder)
			{
				Color color1 = _ScoreLabel.customColor1;
				color1.a = value;
				_ScoreLabel.customColor1 = color1;
				
				Color color2 = _ScoreLabel.customColor2;
				color2.a = value;
				_ScoreLabel.customColor2 = color2;
			}
		}
	}

	/// <summary>
	/// Local xy position; the setter keeps the current z.
	/// </summary>
	public Vector2 position
	{
		get 
		{
			return new Vector2(gameObject.transform.localPosition.x, gameObject.transform.localPosition.y);
		}

		set 
		{
			Vector3 newPosition = new Vector3(value.x, value.y, gameObject.transform.localPosition.z);
			gameObject.transform.localPosition = newPosition;
		}
	}
}
