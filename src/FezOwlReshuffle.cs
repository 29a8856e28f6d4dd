/*
 * Stores two callbacks, one for the end of the animation and one for starting a reshuffle, and
 * runs each from its own parameterless method.
 */
using System;
using UnityEngine;

public class FezOwlReshuffle : MonoBehaviour {

    private Action _onAnimationComplete;
    private Action _onTriggerReshuffle;
    
    public void Setup(Action onAnimationComplete, Action onTriggerReshuffle)
    {
        _onAnimationComplete = onAnimationComplete;
        _onTriggerReshuffle = onTriggerReshuffle;
    }

    void Anim__onAnimationComplete()
    {
        // Each forwarding method skips its callback when it is null, for example before Setup has
        // run.
        if(_onAnimationComplete != null)
            _onAnimationComplete();
    }

    void Anim__onTriggerReshuffle()
    {
        if(_onTriggerReshuffle != null)
            _onTriggerReshuffle();
    }
}
