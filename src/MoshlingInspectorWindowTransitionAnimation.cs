/*
 * Data asset holding two movement curves and a length in seconds. EvaluateForTimeDelta clamps the
 * time to that length, turns it into a 0 to 1 fraction and samples both curves there.
 */
using UnityEngine;

public class MoshlingInspectorWindowTransitionAnimation : ScriptableObject
{
	public AnimationCurve _XMovementCurve;
	public AnimationCurve _YMovementCurve;

	public float _AnimationLength;
	float _progressInSeconds;
	
	
	/* PUBLIC INTERFACE ***********************************************************************/
	public struct Values
	{
		public float _XMovement;

		public float _YMovement;
	};
	
	
	public Values EvaluateForTimeDelta(float timeInAnim)
	{
		_progressInSeconds = Mathf.Clamp(timeInAnim,0,_AnimationLength);
		// A zero length gives fraction 1, which samples the curves' end values instead of dividing
		// by zero.
		float perc = (_AnimationLength == 0) ? 1 : (_progressInSeconds / _AnimationLength);
		
		// Y is floored at 0.01, while X is passed through as sampled.
		Values	a = new Values()
		{
			_XMovement = _XMovementCurve.Evaluate(perc),
			_YMovement = Mathf.Max(0.01f,_YMovementCurve.Evaluate(perc)),
		};
		
		return a;
	}
}
