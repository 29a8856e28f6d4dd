/*
 * Keeps a first-in, first-out queue of ProgressTaskCollection objects and runs them one at a time
 * from Update. It exposes the front collection and an overall progress value for display. New
 * tasks join the newest collection that has not started. When there is none, a new collection is
 * created, registered with ProgressLog and queued. Each Update starts the front collection if
 * needed and advances it, and once it completes, dequeues it and starts the next.
 * ProgressStartValue reserves an initial fraction of the progress bar that the active collection
 * then fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ProgressMonitor : SelfInstantiatingSingletonBehaviour<ProgressMonitor>
{
    public float ActiveTaskCollectionProgress
    {
        get
        {
            if (_taskCollections.Count == 0)
            {
                return 0f;
            }
            // The active collection's progress fills the range left above the start value. With
            // start 0.3 and progress 0.5, the result is 0.3 + 0.7*0.5 = 0.65.
            return (ProgressStartValue + (1f - ProgressStartValue) * _taskCollections.Peek().Progress);
        }
    }

    public ProgressTaskCollection ActiveTaskCollection
    {
        get
        {
            if (_taskCollections.Count == 0)
            {
                return null;
            }
            return _taskCollections.Peek();
        }
    }

    public float ProgressStartValue
    {
        get
        {
            return _progressStartValue;
        }
        set
        {
            _progressStartValue = value;
        }
    }

    /// <summary>
    /// The newest queued collection still in NOT_STARTED state, or null when none is.
    /// </summary>
    private ProgressTaskCollection InactiveQueuedTaskCollection
    {
        get
        {
            return _taskCollections.LastOrDefault(t => t.State == ProgressTaskCollection.ProgressTaskCollectionState.NOT_STARTED);
        }
    }

    protected override void Awake()
    {
        DontDestroyOnLoad(base.gameObject);
        base.Awake();
    }

    public void EnqueueProgressTask(IProgressTask progressTask)
    {
        ProgressTaskCollection taskCollection = this.InactiveQueuedTaskCollection;
        if (taskCollection != null)
        {
            taskCollection.AddTask(progressTask);
            return;
        }

        taskCollection = new ProgressTaskCollection();
        // Every collection created here is also handed to the log window.
        ProgressLog.Instance.RegisterProgressTaskCollection(taskCollection);
        taskCollection.AddTask(progressTask);
        this._taskCollections.Enqueue(taskCollection);
    }

    public void Update()
    {
        if (_taskCollections.Count == 0)
        {
            return;
        }

        // Ensures the front collection is started before it is updated, including one that was
        // locked.
        this.StartNextTaskCollection();
        ProgressTaskCollection taskCollection = _taskCollections.Peek();
        taskCollection.Update();
        if (taskCollection.IsComplete)
        {
            this._taskCollections.Dequeue();
            if (this._taskCollections.Count != 0)
            {
                String taskCollectionName = taskCollection.Name;
                // The start value is reset to 0 unless the finished collection's name contains
                // "LoadingScreen", in which case it carries over to the next collection. A null
                // name also skips the reset.
                if (taskCollectionName != null && !taskCollectionName.Contains("LoadingScreen"))
                {
                    this.ResetBaseProgressValue();
                }
                ProgressTaskCollection nextTaskCollection = _taskCollections.Peek();
                nextTaskCollection.Start();
            }
            else
            {
                // Once the queue empties, the start value returns to 0.
                this.ResetBaseProgressValue();
            }
        }
    }

    private void ResetBaseProgressValue()
    {
        this._progressStartValue = 0f;
    }

    /// <summary>
    /// Starts the front collection when it is NOT_STARTED or LOCKED. Any other state is left alone.
    /// </summary>
    public void StartNextTaskCollection()
    {
        if (this._taskCollections.Count == 0)
        {
            return;
        }

        ProgressTaskCollection taskCollection = _taskCollections.Peek();
        if (taskCollection.State == ProgressTaskCollection.ProgressTaskCollectionState.NOT_STARTED || taskCollection.State == ProgressTaskCollection.ProgressTaskCollectionState.LOCKED)
        {
            taskCollection.Start();
        }
    }

    /// <summary>
    /// Locks the newest collection that has not started. Does nothing when there is none.
    /// </summary>
    public void LockCurrentQueuedTaskCollection()
    {
        ProgressTaskCollection inactiveQueuedTaskCollection = this.InactiveQueuedTaskCollection;
        if (inactiveQueuedTaskCollection == null)
        {
            return;
        }
        inactiveQueuedTaskCollection.Lock();
    }

    /// <summary>
    /// Renames the last queued collection only while it is NOT_STARTED. Otherwise, or when the
    /// queue is empty, the call is ignored.
    /// </summary>
    public void SetLastQueuedTaskCollectionName(String collectionName)
    {
        if (this._taskCollections.Count == 0)
        {
            return;
        }
        ProgressTaskCollection taskCollection = this._taskCollections.Last<ProgressTaskCollection>();
        if (taskCollection.State != ProgressTaskCollection.ProgressTaskCollectionState.NOT_STARTED)
        {
            return;
        }
        taskCollection.Name = collectionName;
    }

    /// <summary>
    /// The front of the queue is the collection being run. Collections behind it wait their turn.
    /// </summary>
    private Queue<ProgressTaskCollection> _taskCollections = new Queue<ProgressTaskCollection>();

    private float _progressStartValue;
}
