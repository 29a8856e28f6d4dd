using UnityEngine;

/// <summary>
/// Plays a clip of the legacy Animation on the same object by real time instead of game time, so
/// it keeps moving while Time.timeScale is 0 (paused popups, tutorials).
/// </summary>
public class TimescaleIndependentAnimation : MonoBehaviour
{
    private Animation _animation;
    private AnimationState _state;
    private float _startRealTime;

    public void Play(string clipName)
    {
        if (_animation == null)
        {
            _animation = GetComponent<Animation>();
        }
        if (_animation == null)
        {
            Debug.LogWarning("TimescaleIndependentAnimation on '" + name + "' has no Animation to play '" + clipName + "'.");
            return;
        }
        _animation.Play(clipName);
        _state = _animation[clipName];
        _startRealTime = Time.realtimeSinceStartup;
        Step();
    }

    public void Stop()
    {
        if (_animation != null)
        {
            _animation.Stop();
        }
        _state = null;
    }

    private void Update()
    {
        Step();
    }

    private void Step()
    {
        if (_state == null)
        {
            return;
        }
        float elapsed = (Time.realtimeSinceStartup - _startRealTime) * _state.speed;
        bool loops = _state.wrapMode == WrapMode.Loop || _state.wrapMode == WrapMode.PingPong;
        if (!loops && elapsed >= _state.length)
        {
            // The last frame is shown, then the clip ends.
            _state.time = _state.length;
            _animation.Sample();
            _animation.Stop(_state.name);
            _state = null;
            return;
        }
        _state.time = elapsed;
        _animation.Sample();
    }
}
