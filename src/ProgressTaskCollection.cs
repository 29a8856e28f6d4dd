using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A batch of progress tasks run together, fed to the loading bar by ProgressMonitor. Tasks are
/// added while it is NOT_STARTED; Lock stops it accepting more; Update starts waiting tasks (every
/// parallel one at once, the others one at a time, in order) and moves finished ones to Completed.
/// It is COMPLETE once no task is left.
/// </summary>
public class ProgressTaskCollection
{
    public enum ProgressTaskCollectionState
    {
        NOT_STARTED,
        LOCKED,
        STARTED,
        COMPLETE
    }

    private readonly List<IProgressTask> _queued = new List<IProgressTask>();
    private readonly List<IProgressTask> _active = new List<IProgressTask>();
    private readonly List<IProgressTask> _completed = new List<IProgressTask>();
    private float _endTime;

    public string Name { get; set; }

    public ProgressTaskCollectionState State { get; private set; }

    public float StartTime { get; private set; }

    /// <summary>
    /// Until the collection completes, the current time, so elapsed time keeps growing.
    /// </summary>
    public float EndTime
    {
        get { return State == ProgressTaskCollectionState.COMPLETE ? _endTime : Time.realtimeSinceStartup; }
    }

    public bool IsComplete
    {
        get { return State == ProgressTaskCollectionState.COMPLETE; }
    }

    public int TaskCount
    {
        get { return _queued.Count + _active.Count + _completed.Count; }
    }

    public int ActiveOrCompletedTaskCount
    {
        get { return _active.Count + _completed.Count; }
    }

    public IEnumerable<IProgressTask> QueuedTasks { get { return _queued; } }
    public IEnumerable<IProgressTask> ActiveTasks { get { return _active; } }
    public IEnumerable<IProgressTask> CompletedTasks { get { return _completed; } }

    /// <summary>
    /// 0..1, each task weighted by its estimated time (equal weights when no task has an estimate).
    /// </summary>
    public float Progress
    {
        get
        {
            if (IsComplete)
            {
                return 1f;
            }
            List<IProgressTask> all = _completed.Concat(_active).Concat(_queued).ToList();
            if (all.Count == 0)
            {
                return 0f;
            }
            float totalWeight = all.Sum(task => Mathf.Max(0f, task.EstimatedTotalTime));
            if (totalWeight <= 0f)
            {
                return all.Sum(task => Progress01(task)) / all.Count;
            }
            return all.Sum(task => Mathf.Max(0f, task.EstimatedTotalTime) * Progress01(task)) / totalWeight;
        }
    }

    private static float Progress01(IProgressTask task)
    {
        return task.IsComplete ? 1f : Mathf.Clamp01(task.Progress);
    }

    public void AddTask(IProgressTask task)
    {
        if (State != ProgressTaskCollectionState.NOT_STARTED)
        {
            Debug.LogError("Task " + task.Name + " added to the progress collection " + Name + " after it was locked or started.");
        }
        _queued.Add(task);
    }

    public void Lock()
    {
        if (State == ProgressTaskCollectionState.NOT_STARTED)
        {
            State = ProgressTaskCollectionState.LOCKED;
        }
    }

    public void Start()
    {
        if (State == ProgressTaskCollectionState.STARTED || State == ProgressTaskCollectionState.COMPLETE)
        {
            return;
        }
        State = ProgressTaskCollectionState.STARTED;
        StartTime = Time.realtimeSinceStartup;
        Update();
    }

    public void Update()
    {
        if (State != ProgressTaskCollectionState.STARTED)
        {
            return;
        }

        foreach (IProgressTask task in _active.Where(task => task.IsComplete || task.Failed).ToList())
        {
            _active.Remove(task);
            _completed.Add(task);
        }

        // Tasks that can run in parallel start together; any other task waits until nothing is
        // running, and nothing starts while it runs.
        while (_queued.Count > 0)
        {
            IProgressTask next = _queued[0];
            bool serialRunning = _active.Any(task => !task.CanRunInParallel);
            if (serialRunning || (!next.CanRunInParallel && _active.Count > 0))
            {
                break;
            }
            _queued.RemoveAt(0);
            _active.Add(next);
            if (next.IsWaitingToStart)
            {
                next.Start();
            }
        }

        if (_queued.Count == 0 && _active.Count == 0)
        {
            State = ProgressTaskCollectionState.COMPLETE;
            _endTime = Time.realtimeSinceStartup;
        }
    }
}
