/*
 * Data asset mapping a time to a Vector3 by sampling three curves at the same normalized point.
 * Each curve defaults to a flat line at 1, so an untouched asset yields (1, 1, 1).
 */
using UnityEngine;

public class NonUniformVectorAnimation : ScriptableObject
{
	public AnimationCurve	_XCurve	= new AnimationCurve(new Keyframe(0,1), new Keyframe(1,1));
	public AnimationCurve	_YCurve	= new AnimationCurve( new Keyframe(0,1), new Keyframe(1,1));
	public AnimationCurve	_ZCurve	= new AnimationCurve(new Keyframe(0,1), new Keyframe(1,1));
	
	public float			_AnimationLength;
	
	float	_progressInSeconds;
	
		
	/* PUBLIC INTERFACE ***********************************************************************/
	public Vector3 EvaluateForTime(float timeInAnim)
	{
		_progressInSeconds = Mathf.Clamp(timeInAnim,0,_AnimationLength);
		// Example: a length of 2 and a time of 0.5 give 0.25. Times past 2 clamp to 1, and a
		// length of 0 always samples at 1.
		float perc = (_AnimationLength == 0) ? 1 : (_progressInSeconds / _AnimationLength);
		Vector3 value = new Vector3(_XCurve.Evaluate(perc),_YCurve.Evaluate(perc),_ZCurve.Evaluate(perc));
				
		return value;
	}
}
