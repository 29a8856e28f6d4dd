using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A particle trail that flies in local space from a start to a target at a given speed (units a
/// second) with its particles playing. On arrival it reports arrived; it is then done either at
/// once or, when asked to pause at the end, after the particles stayed on for a while and then
/// faded out, and reports canBeDestroyed.
/// </summary>
public class FlyingParticleEffect : MonoBehaviour
{
	private Coroutine _flight;

	public void Fly(Vector3 start, Vector3 target, float speed, Action<FlyingParticleEffect> arrived, Action<FlyingParticleEffect> canBeDestroyed = null,
		bool pauseAtEnd = false, float pauseTimeWithParticlesOn = 0f, float pauseTimeWithParticlesEnding = 0f)
	{
		transform.localPosition = start;
		FlyTo(target, speed, arrived, canBeDestroyed, pauseAtEnd, pauseTimeWithParticlesOn, pauseTimeWithParticlesEnding);
	}

	/// <summary>
	/// Flies from where it is now.
	/// </summary>
	public void FlyTo(Vector3 target, float speed, Action<FlyingParticleEffect> arrived, Action<FlyingParticleEffect> canBeDestroyed = null,
		bool pauseAtEnd = false, float pauseTimeWithParticlesOn = 0f, float pauseTimeWithParticlesEnding = 0f)
	{
		if (_flight != null)
		{
			StopCoroutine(_flight);
		}
		gameObject.SetActive(true);
		SetParticlesPlaying(true);
		_flight = StartCoroutine(DoFly(target, speed, arrived, canBeDestroyed, pauseAtEnd, pauseTimeWithParticlesOn, pauseTimeWithParticlesEnding));
	}

	private IEnumerator DoFly(Vector3 target, float speed, Action<FlyingParticleEffect> arrived, Action<FlyingParticleEffect> canBeDestroyed,
		bool pauseAtEnd, float pauseTimeWithParticlesOn, float pauseTimeWithParticlesEnding)
	{
		Vector3 start = transform.localPosition;
		float distance = Vector3.Distance(start, target);
		float duration = speed > 0f ? distance / speed : 0f;
		float elapsed = 0f;
		while (elapsed < duration)
		{
			transform.localPosition = Vector3.Lerp(start, target, elapsed / duration);
			yield return null;
			elapsed += Time.deltaTime;
		}
		transform.localPosition = target;
		_flight = null;

		if (arrived != null)
		{
			arrived(this);
		}

		if (pauseAtEnd)
		{
			yield return new WaitForSeconds(pauseTimeWithParticlesOn);
			SetParticlesPlaying(false);
			yield return new WaitForSeconds(pauseTimeWithParticlesEnding);
		}
		else
		{
			SetParticlesPlaying(false);
		}

		if (canBeDestroyed != null)
		{
			canBeDestroyed(this);
		}
	}

	private void SetParticlesPlaying(bool playing)
	{
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>())
		{
			if (playing)
			{
				particles.Play();
			}
			else
			{
				particles.Stop();
			}
		}
	}
}
