/*
 * Collects model-change events into a pending SimulationFrame and hands the whole frame to
 * subscribers when a frame is ended. EmitEvent only queues an event. EndFrame or
 * EmitEventAndEndFrame delivers the queue and starts a new one.
 */
using System;

namespace Match3
{
    public class EventHub
    {
        /// <summary>
        /// Each event starts with an empty handler, so invoking it without subscribers needs no
        /// null check.
        /// </summary>
        public event Action<SimulationFrame> PreModelChangedDelegate = (a) => { };
        public event Action<SimulationFrame> ModelChangedDelegate = (a) => { };
        public event Action<ModelChangedEvent> ModelChangedEventDelegate = (a) => { };

        private SimulationFrame _simulationFrame = new SimulationFrame();

        public virtual void EmitEvent(ModelChangedEvent modelChangedEvent)
        {
            _simulationFrame.AddEvent(modelChangedEvent);
        }

        public virtual void EmitEventAndEndFrame(ModelChangedEvent modelChangedEvent, int stackFramesToSkip = 2)
        {
            EmitEvent(modelChangedEvent);
            EndFrameInternal(null, stackFramesToSkip);
        }

        /// <summary>
        /// Sends all the events that were fired off in the current frame and starts a new frame.
        /// </summary>
        public void EndFrame(SimulationFrame originalFrame = null, int stackFramesToSkip = 2)
        {
            EndFrameInternal(originalFrame, stackFramesToSkip);
        }

        private void EndFrameInternal(SimulationFrame originalFrame = null, int stackFramesToSkip = 2)
        {
            // Ending a frame with no queued events does nothing, so repeated EndFrame calls are
            // cheap and raise no empty notifications.
            if (_simulationFrame.EventCount == 0)
            {
                return;
            }

            SimulationFrame frame = _simulationFrame;
            // The pending frame is replaced before any handler runs, so events a handler emits go
            // into the next frame instead of the one being delivered.
            _simulationFrame = new SimulationFrame();

            PreModelChangedDelegate(frame);
            ModelChangedDelegate(frame);

            // Subscribers get the frame first before and then as a whole, and only after that each
            // event one at a time, in emit order.
            foreach (ModelChangedEvent modelEvent in frame)
            {
                ModelChangedEventDelegate(modelEvent);
            }
        }
    }
}
