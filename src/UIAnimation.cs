/*
 * Data asset describing a window transition as opacity, scale and vertical-offset curves over a
 * length in seconds. UIWindow samples it every frame through EvaluateForTime.
 */
using UnityEngine;

public class UIAnimation : ScriptableObject
{
	public AnimationCurve	_OpacityCurve;
	public AnimationCurve	_ScaleCurve;
	public AnimationCurve	_YPositionCurve;
	
	public float			_AnimationLength;
	
	float					_progressInSeconds;
	
	
	/* PUBLIC INTERFACE ***********************************************************************/
	public struct Values
	{
		public float _Opacity;

		public float _Scale;
		
		public float _YPosition;
	};
	
	
	public Values EvaluateForTime(float timeInAnim)
	{
		_progressInSeconds = Mathf.Clamp(timeInAnim,0,_AnimationLength);
		float perc = (_AnimationLength == 0) ? 1 : (_progressInSeconds / _AnimationLength);
		
		// Scale is floored at 0.01 so the window never collapses to zero size. The time is clamped
		// to the length, and a zero length samples the curves at 1.
		Values	a = new Values()
		{
			_Opacity = _OpacityCurve.Evaluate(perc),
			_Scale = Mathf.Max(0.01f,_ScaleCurve.Evaluate(perc)),
			_YPosition = _YPositionCurve.Evaluate(perc)
		};
		
		return a;
	}
}
