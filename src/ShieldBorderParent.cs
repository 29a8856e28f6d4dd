using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The shield drawn around the board while a boss shield is up. The board view shapes
/// _ShieldBorder like the board's border; Show brings it up and Hide takes it down, then reports.
/// </summary>
public class ShieldBorderParent : MonoBehaviour
{
	private const float HIDE_TIME = 0.3f;

	public Transform _ShieldBorder;

	public void Show()
	{
		StopAllCoroutines();
		gameObject.SetActive(true);
		_ShieldBorder.gameObject.SetActive(true);
	}

	public void Hide(Action onHidden)
	{
		if (!gameObject.activeInHierarchy)
		{
			if (onHidden != null)
			{
				onHidden();
			}
			return;
		}
		StopAllCoroutines();
		StartCoroutine(DoHide(onHidden));
	}

	private IEnumerator DoHide(Action onHidden)
	{
		yield return new WaitForSeconds(HIDE_TIME);
		_ShieldBorder.gameObject.SetActive(false);
		gameObject.SetActive(false);
		if (onHidden != null)
		{
			onHidden();
		}
	}
}
