using UnityEngine;

/// <summary>
/// A "busy" indicator: StartSpinning shows it and turns it at a steady rate of real time (it keeps
/// turning while the game is paused); StopSpinning hides it.
/// </summary>
public class SpinnerUI : MonoBehaviour
{
    public float _DegreesPerSecond = 360f;

    private bool _spinning;
    private float _lastRealTime;

    public void StartSpinning()
    {
        _spinning = true;
        _lastRealTime = Time.realtimeSinceStartup;
        gameObject.SetActive(true);
    }

    public void StopSpinning()
    {
        _spinning = false;
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!_spinning)
        {
            return;
        }
        float now = Time.realtimeSinceStartup;
        // Clockwise on screen, as seen by a camera looking down +z.
        transform.Rotate(new Vector3(0f, 0f, -_DegreesPerSecond * (now - _lastRealTime)));
        _lastRealTime = now;
    }
}
