using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Match3 {

	/// <summary>
	/// This is a frame in terms of time using the serialized events for the View layer to interpret/play back.
	/// I.E. This is the logical time frame represented by the View. 
	/// One view frame has a set of packaged events, and has a set reaction.
	/// We won't switch away from this frame until all events of the frame are completed. (completion is handled by the View layer).
	/// This is a "Frame" similar to that of a video game, where everything that happens within the context of the frame happens simultaneously.
	/// </summary> 
	public class ViewFrame : IEnumerable<ModelChangedEvent> {
		private Dictionary<ModelChangedEvent, bool> _modelChangedEventComplete = new Dictionary<ModelChangedEvent, bool>();
		private SimulationFrame _frame;
		private BoardEventSystem _boardEventSystem;
		private int _eventsComplete;

		/// <summary>
		/// The event(If we have completed a single model change event, specified by the arg associated with this system)
		/// </summary>
		public event Action<ModelChangedEvent> ModelChangedEventComplete = a => { };

		/// <summary>
		/// The event(that we have just started a single model change event) is started
		/// </summary>
		public event Action<ModelChangedEvent> ModelChangedEventStarted = a => { };

		/// <summary>
		/// The event (if we have completed a ViewFrame (completed all of the ModelChangedEvents)) is complete
		/// </summary>
		public event Action FrameComplete = () => { };

		/// <summary>
		/// The event that we have started this view frame 
		/// </summary>
		public event Action FrameStarted = () => { };

		private bool _hasBeenStarted;

		/// <summary>
		/// ViewFrame constructor 
		/// </summary>
		/// <param name="boardEventSystem"> board event system </param>
		/// <param name="frame"> sim frame (immutable) </param>
		public ViewFrame(BoardEventSystem boardEventSystem, SimulationFrame frame) {
			_boardEventSystem = boardEventSystem;
			_frame = frame;

			//Initialize the state of our model changed events based off of the incoming frame
			foreach (var e in _frame) {
				// Every event of the frame starts out not complete.
				_modelChangedEventComplete[e] = false;
			}
		}
			
		/// <summary>
		/// The non-generic enumerator forwards to the generic one over the simulation frame.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		/// <summary>
		/// Gets the simulation frame.
		/// </summary>
		public SimulationFrame SimulationFrame {
			get { return _frame; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is complete.
		/// </summary>
		public bool IsComplete { get; private set; }

		public IEnumerator<ModelChangedEvent> GetEnumerator() { return _frame.GetEnumerator(); }


		override public string ToString() {
			return _frame.ToString();
		}

		public void Start() {
			// A frame can be started only once.
			if (_hasBeenStarted) {
				throw new InvalidOperationException("Cannot start frame that has already been started");
			}

			// An empty frame raises FrameComplete at once and returns without raising
			// FrameStarted.
			if (_frame.EventCount == 0) {
				FrameComplete();
				return;
			}

			_hasBeenStarted = true;

			// Every event is started before FrameStarted is raised. If the board event system runs
			// the completion callback synchronously, ModelChangedEventComplete and even
			// FrameComplete can be raised before FrameStarted.
			foreach (var e in _frame) {
				ProcessModelChangedEvent(e);
			}
			FrameStarted();
		}

		private void ProcessModelChangedEvent(ModelChangedEvent modelChangedEvent) {
			ModelChangedEventStarted(modelChangedEvent);
			// The lambda captures this event, so each completion callback marks only its own
			// entry.
			_boardEventSystem.ViewModelChangeEvent(modelChangedEvent, () => MarkEventViewAsComplete(modelChangedEvent));
		}

		private void MarkEventViewAsComplete(ModelChangedEvent modelChangedEvent) {
			// Once the frame is complete, any further completion callback throws.
			if (IsComplete) {
				throw new InvalidOperationException("Cannot call MarkEventViewAsComplete when the sequence is already complete");
			}

			// Each event may report completion only once, so a repeated callback throws instead of
			// being counted twice.
			if (_modelChangedEventComplete[modelChangedEvent]) {
				throw new InvalidOperationException("Marking model changed event view as complete when it's already been marked as complete.");
			}

			_modelChangedEventComplete[modelChangedEvent] = true;
			ModelChangedEventComplete(modelChangedEvent);
			_eventsComplete++;

			// The frame is complete only when every event of the frame has reported. For example,
			// with 3 events the third callback sets IsComplete and raises FrameComplete.
			if (_eventsComplete == _frame.EventCount) {
				IsComplete = true;
				FrameComplete();
			}
		}
	}
}
