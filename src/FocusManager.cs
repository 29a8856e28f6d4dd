using UnityEngine;

/// <summary>
/// Session-wide flags that outlive scene changes; SeenIntro is set once the intro video has played
/// in this session, so it is not offered again.
/// </summary>
public class FocusManager : SingletonBehaviour<FocusManager>
{
    public bool SeenIntro { get; set; }

    protected override void Awake()
    {
        base.Awake();
        if ((object)Instance == this)
        {
            DontDestroyOnLoad(gameObject);
        }
    }
}
