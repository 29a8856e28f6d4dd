/*
 * Queues each simulation frame received from the model as a view frame and plays them one at a
 * time, so board visuals never overlap. A model change creates and enqueues a frame and starts it
 * at once only when nothing is queued or playing. When a frame reports completion, the next one is
 * dequeued, unless the system is paused or stopped. Each model change event passed to
 * ViewModelChangeEvent fans out to every registered listener, and its completion callback runs
 * only after all listeners have acknowledged it. Stop and ResetForModelInterface discard pending
 * and current frames.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using Match3;




/// <summary>
/// Manages chaining visual events for the Board.  The intent is to prevent events from firing until the previous
/// events that fired are finished playing.
/// </summary>
public class BoardEventSystem
{
	
	public interface BoardEventListener
	{
		/// <summary>
		/// Called when a frame is 'revealed' (the world has been updated)
		/// </summary>
		void BoardViewFrameVisuallyBegan();
		
		/// <summary>
		/// Called when a frame for the board starts playing.
		/// </summary>
		void BoardViewFrameStarted();
		
		/// <summary>
		/// Requests that we clear to this to take action about this event
		/// When finished, call the Action to let the system know
		/// </summary>
		/// <param name="boardChangedEvent"></param>
		/// <param name="processedCallback"></param>
		void OnBoardChangedEvent(BoardChangedEvent boardChangedEvent, Action processedCallback);
		
		void OnGameChangedEvent(GameChangedEvent gameChangedEvent, Action processedCallback);
	}

#region Variable Declaration
	/// <summary>
	/// Frames waiting to play, in arrival order; the frame currently playing is held separately in
	/// _currentViewFrame.
	/// </summary>
	Queue<ViewFrame> _frames = new Queue<ViewFrame>();
	ViewFrame _currentViewFrame;
	bool _manuallyStepThroughFrames;
	
	HashSet<BoardEventListener> _boardEventListeners;
	
	/// <summary>
	/// Per event, how many listeners have called their processed callback so far; an entry is
	/// removed once every listener has answered.
	/// </summary>
	Dictionary<ModelChangedEvent, int> _listenersWhoHaveProcessedEvents;
	
	/// <summary>
	/// Each event starts with an empty handler, so it can be raised without a null check; Stop
	/// restores these empty handlers.
	/// </summary>
	public event Action<ViewFrame> ViewFrameCreated = (a) => { };
	
	public event Action<SimulationFrame> SimulationFrameReceived = (a) => { };
	public event Action<ModelChangedEvent> ModelChangedEventViewed = (a) => { };
	
	bool _stopped;
	ModelInterface _modelInterface;
#endregion
#region propery getter/setters
	public bool HasActiveFrames
	{
		// True while a frame plays or frames wait, including a frame that finished while paused,
		// because pausing leaves _currentViewFrame set.
		get { return _currentViewFrame!=null || _frames.Count!=0; }
	}

	/// <summary>
	/// While true, a finished frame does not start the next one, so queued frames wait.
	/// </summary>
	public bool Pause
	{
		get { return _manuallyStepThroughFrames; }
		set { _manuallyStepThroughFrames = value; }
	}

#endregion

	public BoardEventSystem(ModelInterface modelInterface)
	{
		_listenersWhoHaveProcessedEvents = new Dictionary<ModelChangedEvent, int>();
		
		modelInterface.EventHub.ModelChangedDelegate += ModelChangedDelegate;
		_modelInterface = modelInterface;
		
		_boardEventListeners = new HashSet<BoardEventListener>();
	}
	
	public void ResetForModelInterface(ModelInterface modelInterface)
	{
		_listenersWhoHaveProcessedEvents.Clear();
		_currentViewFrame = null;
		_frames.Clear();
		
		// Removes the earlier subscription before subscribing to the given interface.
		_modelInterface.EventHub.ModelChangedDelegate -= ModelChangedDelegate;
		modelInterface.EventHub.ModelChangedDelegate += ModelChangedDelegate;
		_modelInterface = modelInterface;
		
		_stopped=false;		
	}
	
	public void Register(BoardEventListener listener)
	{
		_boardEventListeners.Add(listener);
	}
	
	public void Unregister(BoardEventListener listener)
	{
		_boardEventListeners.Remove(listener);
	}
	
	/// <summary>
	/// The emptiness check is taken before enqueueing, so a frame starts immediately only when the
	/// queue was empty and no frame was current; otherwise it waits for the current frame's
	/// completion to advance the queue.
	/// </summary>
	void ModelChangedDelegate(SimulationFrame simulationFrame)
	{		
		if (_stopped)
		{
			return;
		}
		
		var needsActivateFrame = _frames.Count==0;
		
		ViewFrame viewFrame = new ViewFrame(this, simulationFrame);
		viewFrame.FrameComplete += FrameComplete;
		viewFrame.FrameStarted += FrameStarted;
		
		SimulationFrameReceived(simulationFrame);
		ViewFrameCreated(viewFrame);
		
		_frames.Enqueue(viewFrame);
		
		if (needsActivateFrame && _currentViewFrame == null)
		{
			// Calls FrameComplete rather than StartNextFrame so the pause and stop checks also
			// apply to the first frame.
			FrameComplete();
		}
	}

	void FrameStarted()
	{
		foreach (var listener in _boardEventListeners)
		{
			listener.BoardViewFrameVisuallyBegan();
		}
	}
	
	void FrameComplete()
	{
		if (_manuallyStepThroughFrames || _stopped)
		{
			return;
		}
		
		StartNextFrame();
	}
	
	void StartNextFrame()
	{
		if (_frames.Count == 0)
		{
			// Clearing the current frame lets the next arriving frame start immediately instead of
			// queueing behind a finished one.
			_currentViewFrame = null;
			return;
		}
		
		_currentViewFrame = _frames.Dequeue();
		
		foreach (var listener in _boardEventListeners)
		{
			listener.BoardViewFrameStarted();
		}
		
		// Listeners are told a frame started before the frame itself starts.
		_currentViewFrame.Start();
	}
	
	/// <summary>
	/// Listeners receive the event in HashSet order, and each gets its own processed callback that
	/// feeds the shared count. Events that are neither board nor game changes reach no listener.
	/// </summary>
	public void ViewModelChangeEvent(ModelChangedEvent modelChangedEvent, System.Action completeCallback)
	{
		BoardChangedEvent bce = modelChangedEvent as BoardChangedEvent;
		if (bce != null)
		{
			foreach (var listener in _boardEventListeners)
			{
				listener.OnBoardChangedEvent(bce, () => ProcessModelChangeEventAfterViewing(modelChangedEvent, completeCallback));
			}
		}
		else
		{
			GameChangedEvent gce = modelChangedEvent as GameChangedEvent;
			if (gce != null)
			{
				foreach (var listener in _boardEventListeners)
				{
					listener.OnGameChangedEvent(gce, () => ProcessModelChangeEventAfterViewing(modelChangedEvent, completeCallback));
				}
			}
		}
	}
		
	void ProcessModelChangeEventAfterViewing(ModelChangedEvent modelChangedEvent, System.Action completeCallback)
	{
		bool allListenersHaveProcessedEvent = false;
		int listenerCount;
		if (!_listenersWhoHaveProcessedEvents.TryGetValue(modelChangedEvent, out listenerCount))
		{
			listenerCount = 0;
		}
		++listenerCount;
		
		// With three listeners, the first two callbacks store 1 and 2; the third reaches 3, drops
		// the entry and completes the event. The comparison uses the listener count at the moment
		// each callback arrives.
		if (listenerCount >= _boardEventListeners.Count) //All listeners have processed us
		{
			_listenersWhoHaveProcessedEvents.Remove(modelChangedEvent);
			allListenersHaveProcessedEvent = true;
		}
		else //Some listeners haven't processed us yet.
		{
			_listenersWhoHaveProcessedEvents[modelChangedEvent] = listenerCount;
		}
		
		if (allListenersHaveProcessedEvent)
		{
			ModelChangedEventViewed(modelChangedEvent);
			completeCallback();
		}
	}
	
	public void Stop()
	{
		// Replacing the handlers drops every external subscriber.
		ModelChangedEventViewed = (a) => { };
		SimulationFrameReceived = (a) => { };
		ViewFrameCreated = (a) => { };
		
		_stopped=true;
		_currentViewFrame=null;
		_frames.Clear();
	}
}
