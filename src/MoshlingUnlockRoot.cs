using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The screen that shows a rescued moshling after a level. ShowForMoshling loads it if needed,
/// shows it for that moshling and then calls onShown; StartRescueAnim plays the rescue, hides
/// the screen again and gives the treehouse behind it its close button back, then reports.
/// </summary>
public class MoshlingUnlockRoot : DependableSingleton<MoshlingUnlockRoot>
{
	private const string RESCUE_ANIMATION = "MoshlingRescue";
	private const float RESCUE_TIME = 2.0f;

	public UILabel _MoshlingNameLabel;

	public Moshling Moshling { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		gameObject.SetActive(false);
		Ready();
	}

	public static void ShowForMoshling(Moshling moshling, Action onShown)
	{
		Load(delegate
		{
			Instance.Show(moshling);
			if (onShown != null)
			{
				onShown();
			}
		});
	}

	private void Show(Moshling moshling)
	{
		Moshling = moshling;
		if (_MoshlingNameLabel != null && moshling != null)
		{
			_MoshlingNameLabel.text = moshling.DisplayName;
		}
		gameObject.SetActive(true);
	}

	public void StartRescueAnim(Action onComplete)
	{
		gameObject.SetActive(true);
		StartCoroutine(PlayRescue(onComplete));
	}

	private IEnumerator PlayRescue(Action onComplete)
	{
		Animation rescueAnimation = GetComponent<Animation>();
		if (rescueAnimation != null && rescueAnimation.GetClip(RESCUE_ANIMATION) != null)
		{
			rescueAnimation.Play(RESCUE_ANIMATION);
			while (rescueAnimation.isPlaying)
			{
				yield return null;
			}
		}
		else
		{
			yield return new WaitForSeconds(RESCUE_TIME);
		}
		gameObject.SetActive(false);
		MoshlingCollectionRoot.Instance._MoshlingTreehouseUI.EnableContinueButton();
		if (onComplete != null)
		{
			onComplete();
		}
	}
}
