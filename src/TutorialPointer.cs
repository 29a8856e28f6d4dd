/*
 * Caches the object's TimescaleIndependentAnimation on Awake and starts or stops its
 * "PointerAnimation" clip on request.
 */
using UnityEngine;
 
public class TutorialPointer : MonoBehaviour
{
    private TimescaleIndependentAnimation _animation;
 
    public void Awake()
    {
        _animation = gameObject.GetComponent<TimescaleIndependentAnimation>();
    }
 
    public void StartAnimation()
    {
        _animation.Play("PointerAnimation");
    }
 
	public void StopAnimation()
	{
        _animation.Stop();
	}
 
}
