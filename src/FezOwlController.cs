/*
 * Keeps one callback and runs it from a parameterless method; a second method cross-fades the
 * Animation to the "FezHUD" clip over 0.3 seconds.
 */
using System;
using UnityEngine;

public class FezOwlController : MonoBehaviour 
{
    private Action _onTriggerNextAnimation;
    
    public void Setup(Action onTriggerNextAnimation)
    {
        _onTriggerNextAnimation = onTriggerNextAnimation;
    }

    void Anim__onTriggerNextAnimation()
    {
        // Does nothing if Setup has not been called or was given null.
        if(_onTriggerNextAnimation != null)
            _onTriggerNextAnimation();
    }
    
    void Anim__onPopBackUpComplete()
    {
        GetComponent<Animation>().CrossFade("FezHUD", .3f);
    }
}
