/*
 * Starts the collection scene straight into an end-of-game win. It makes the collection root
 * visible, draggable and set up for the map view, then enables it for a win of a moshling loaded
 * by name. One second later it enables the win again and opens the unlock window, whose callback
 * starts the rescue animation and fades the camera in over 0.35 seconds.
 */
using System.Collections;
using UnityEngine;

public class MoshlingCollection_Startup : MonoBehaviour
{
	private void Start()
	{
		InitialisationComplete();
	}

	private void InitialisationComplete()
	{
		// The screen is faded out first so the setup below is hidden until the fades in DoWinAnim.
		SingletonBehaviour<CameraFader>.Instance.FadeOutImmediately();
		SingletonBehaviour<MoshlingCollectionRoot>.Instance.SetVisible(true);
		SingletonBehaviour<MoshlingCollectionRoot>.Instance.SetTreehouseFloor(6);
		SingletonBehaviour<MoshlingCollectionRoot>.Instance.SetDraggingAllowed(true);
		SingletonBehaviour<MoshlingCollectionRoot>.Instance.EnableForMapView();
		Moshling moshling = MoshlingLoader.LoadMoshling("Jeepers");
		SingletonBehaviour<MoshlingCollectionRoot>.Instance.EnableForEndOfGameMoshlingWin(moshling);
		StartCoroutine(DoWinAnim(moshling));
	}

	private IEnumerator DoWinAnim(Moshling moshling)
	{
		yield return new WaitForSeconds(1f);
		SingletonBehaviour<MoshlingCollectionRoot>.Instance.EnableForEndOfGameMoshlingWin(moshling);
		MoshlingUnlockRoot.ShowForMoshling(moshling, delegate
		{
			SingletonBehaviour<MoshlingUnlockRoot>.Instance.StartRescueAnim(null);
			SingletonBehaviour<CameraFader>.Instance.FadeIn(0.35f, null);
		});
		SingletonBehaviour<CameraFader>.Instance.FadeIn(delegate
		{
		});
	}
}
