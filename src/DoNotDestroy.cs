using UnityEngine;

/// <summary>
/// Marker the object pool puts on the objects it hands out: they belong to the pool and go back to
/// it instead of being destroyed.
/// </summary>
public class DoNotDestroy : MonoBehaviour
{
}
