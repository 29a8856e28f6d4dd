/*
 * Starts each listed Animation on its default clip, with each clip's start time pushed later by a
 * fixed step. The list therefore plays staggered, and this runs on Awake and again on every
 * OnEnable.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationTiming : MonoBehaviour {
	public List<Animation> _Animations = new List<Animation>();
	public float _TimeBetweenAnimations = 1f;
	
	// Use this for initialization
	void Awake ()
	{
		StartAnimations();
	}

    private void OnEnable()
    {
        StartAnimations();
    }

    public void StartAnimations()
    {
        float currentTime = 0f;
        foreach (Animation anim in _Animations)
        {
            // Null entries are skipped without using up a step.
            if (anim == null)
            {
                continue;
            }

            string animName = anim.clip.name;
            // Example: with a step of 1, the first clip starts at 0 s, the second is jumped 1 s in
            // and the third 2 s in.
            anim[animName].time = currentTime;
            currentTime += _TimeBetweenAnimations;

            anim.Play();
        }
     
    }
}
