using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The results screen's stars: they fly in one after another, as many as were earned, and each
/// landing is reported with its index (0 first).
/// </summary>
public class StarsFlyInContainer : MonoBehaviour
{
	public List<GameObject> _Stars = new List<GameObject>();
	public float _DelayBetweenStars = 0.4f;

	private IEnumerator _pendingFlyIn;

	/// <summary>
	/// Set up before the results window shows, the stars start flying when it does.
	/// </summary>
	public void Setup(int stars, Action<int> starLanded)
	{
		StopAllCoroutines();
		foreach (GameObject star in _Stars)
		{
			if (star != null)
			{
				star.SetActive(false);
			}
		}
		_pendingFlyIn = FlyIn(stars, starLanded);
		if (gameObject.activeInHierarchy)
		{
			OnEnable();
		}
	}

	private void OnEnable()
	{
		if (_pendingFlyIn != null)
		{
			StartCoroutine(_pendingFlyIn);
			_pendingFlyIn = null;
		}
	}

	private IEnumerator FlyIn(int stars, Action<int> starLanded)
	{
		for (int i = 0; i < stars; i++)
		{
			yield return new WaitForSeconds(_DelayBetweenStars);
			if (i < _Stars.Count && _Stars[i] != null)
			{
				_Stars[i].SetActive(true);
			}
			if (starLanded != null)
			{
				starLanded(i);
			}
		}
	}
}
