using UnityEngine;

/// <summary>
/// Added to a particle system that is playing one last time: the object is destroyed once the
/// system (and its children) has finished.
/// </summary>
public class OneShotParticleSystem : MonoBehaviour
{
	private ParticleSystem _particleSystem;

	private void Start()
	{
		_particleSystem = GetComponent<ParticleSystem>();
	}

	private void Update()
	{
		if (_particleSystem == null || !_particleSystem.IsAlive(true))
		{
			Destroy(gameObject);
		}
	}
}
