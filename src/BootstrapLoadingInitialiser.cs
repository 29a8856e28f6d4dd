/*
 * Keeps a loading-UI holder alive across scene loads, marks itself ready as soon as it wakes, and
 * switches on a named child on request.
 */
using UnityEngine;
using P31;

public class BootstrapLoadingInitialiser : DependableSingleton<BootstrapLoadingInitialiser> {

	protected override void Awake() {
		DontDestroyOnLoad(this);

		base.Awake();
		Ready();
	}

	/// <summary>
	/// Searches inactive children too and returns the first match, or null if none.
	/// </summary>
	public GameObject TryToActivate(string name) {
		var loadingTransforms = GetComponentsInChildren<Transform>(true);

		foreach (var transform in loadingTransforms) {
			if (transform.name == name) {
				transform.gameObject.SetActive(true);
				return transform.gameObject;
			}
		}
		return null;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
	}
}
