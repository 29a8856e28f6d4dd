using UnityEngine;

/// <summary>
/// Holds extra object and shader references on a component, so those assets stay referenced by
/// whatever object carries it.
/// </summary>
public class AdditionalReferences : MonoBehaviour {
	public Object[] _AdditionalReferences = null;
	public Shader[] _LoadableShaders = null;
}
