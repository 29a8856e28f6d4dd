using UnityEngine;

/// <summary>
/// Destroys its object once _TimeToDestroy seconds of game time have passed since it started.
/// </summary>
public class DestroyObjectAfterSeconds : MonoBehaviour
{
    public float _TimeToDestroy = 1f;

    private float _elapsed;

    private void Update()
    {
        _elapsed += Time.deltaTime;
        if (_elapsed >= _TimeToDestroy)
        {
            Destroy(gameObject);
            enabled = false;
        }
    }
}
