using UnityEngine;

public static class ParticleSystemExtensions
{
    /// <summary>
    /// Sets the playback speed of the system and of every particle system below it, active or not.
    /// </summary>
    public static void SetPlaybackSpeedRecursively(this ParticleSystem particleSystem, float playbackSpeed)
    {
        foreach (ParticleSystem system in particleSystem.GetComponentsInChildren<ParticleSystem>(true))
        {
            system.playbackSpeed = playbackSpeed;
        }
    }
}
