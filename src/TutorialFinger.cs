/*
 * Plays a looping hint in which a finger sprite fades in at a start point, slides to an end point,
 * fades out, and then repeats until the object is destroyed. Each stage starts its GoTween from
 * the completion callback of the previous one. Cleanup destroys whichever tweens are held.
 */
using UnityEngine;
 
 
public class TutorialFinger : MonoBehaviour 
{
	public UISprite _FingerSprite;
 
	private GoTween _showTween;
	private GoTween _moveTween;
	private GoTween _hideTween;
 
	private Vector3 _startPos = Vector3.zero;
	private Vector3 _endPos = Vector3.zero;
 
	private float _delayBeforeStart = 1f;
 
	public void DoFinger( Vector3 startPos , Vector3 endPos )
	{
		// Destroys any loop that is already running, so two chains never drive the same sprite.
		Cleanup();
 
		// Keeps the finger's current depth; only x and y come from the arguments.
		_startPos = new Vector3(startPos.x,startPos.y, transform.localPosition.z);
		_endPos = new Vector3(endPos.x,endPos.y, transform.localPosition.z);
		_delayBeforeStart = 0.5f;
 
		DoAnim();
	}
 
	public void DoAnim()
	{
		transform.localPosition = _startPos;
 
		_FingerSprite.alpha = 0;
 
		_showTween = Go.to( _FingerSprite, 0.4f, new GoTweenConfig().floatProp( "alpha", 1 ).setDelay(_delayBeforeStart).setEaseType( GoEaseType.Linear ).onComplete( obj1 =>
			{
				_moveTween = Go.to( transform, 0.4f, new GoTweenConfig().vector3Prop( "localPosition", _endPos ).setDelay(0.8f).setEaseType( GoEaseType.Linear ).onComplete( obj2 =>
					{
						_hideTween = Go.to( _FingerSprite, 0.4f, new GoTweenConfig().floatProp( "alpha", 0 ).setDelay(0.8f).setEaseType( GoEaseType.Linear ).onComplete( obj3 =>
							{
								// Later passes wait 0.8 seconds before fading in, compared with
								// 0.5 seconds on the first pass.
								_delayBeforeStart = 0.8f;
								DoAnim();
							}
						));					
					}
				));
		    }
		));
	}
 
	private void Cleanup()
	{
		if(_showTween != null) { _showTween.destroy(); }
		if(_hideTween != null) { _hideTween.destroy(); }
		if(_moveTween != null) { _moveTween.destroy(); }
	}
 
	public void OnDestroy()
	{
		Cleanup();
	}
}
