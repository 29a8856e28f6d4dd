/*
 * Holds the model change events produced in one simulation step, in the order added, and lets them
 * be enumerated or written out as text with one event per line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Match3
{
	public class SimulationFrame : IEnumerable<ModelChangedEvent>
	{
		protected readonly List<ModelChangedEvent> _modelChangedEvents = new List<ModelChangedEvent>();

		public int EventCount { get { return _modelChangedEvents.Count; } }

		public virtual void AddEvent(ModelChangedEvent modelChangedEvent)
		{
			_modelChangedEvents.Add(modelChangedEvent);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<ModelChangedEvent> GetEnumerator()
		{
			return _modelChangedEvents.GetEnumerator();
		}

		public override string ToString()
		{
			var stringBuilder = new StringBuilder();

			foreach (ModelChangedEvent modelChangedEvent in this)
			{
				stringBuilder.AppendLine(modelChangedEvent.ToString());
			}

			// TrimEnd drops the newline after the last event, so an empty frame gives an empty
			// string.
			return stringBuilder.ToString().TrimEnd();
		}
	}
}
