using UnityEngine;

/// <summary>
/// A piece of work (a bundle download, a load) run by a ProgressTaskCollection and shown on the
/// loading bar and in the progress log. Times are Time.realtimeSinceStartup values.
/// </summary>
public interface IProgressTask
{
    string Name { get; }
    float Progress { get; }
    float EstimatedTotalTime { get; }
    bool IsComplete { get; }
    bool IsWaitingToStart { get; }
    bool Failed { get; }
    bool CanRunInParallel { get; }
    float StartTime { get; }
    float EndTime { get; }
    float InitializationTime { get; }
    Color LabelColor { get; }

    void Start();
}
