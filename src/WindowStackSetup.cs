/*
 * Loads the WindowStack scene additively on Awake, then destroys its own object.
 */
using UnityEngine;

public class WindowStackSetup : MonoBehaviour {

	public void Awake()
	{
		Application.LoadLevelAdditive("WindowStack");
		Destroy(gameObject);
	}
}
