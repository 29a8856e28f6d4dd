/*
 * Wraps the caller's list and changes it in place, logging each added or removed item for
 * serialization.
 */
using System.Collections.Generic;

namespace Saving
{
	public class ListVersionedState<T> : VersionedState
	{
		List<T> _items;

		public ListVersionedState(List<T> items) : base()
		{
			_items = items;
		}
		
		public override object Value
		{
			get { return _items; }
		}
		
		protected override void InitValueFromJSON(object json)
		{
			// Items are appended to the existing list rather than replacing it.
			List<object> ls = (List<object>)json;
			
			foreach (object item in ls)
			{
				_items.Add((T)item);
			}
		}
		
		protected override List<object> GetListFromJSON(List<object> json)
		{
			return json;
		}
		
		public override void Add(object delta)
		{
			_items.Add((T)delta);
			Additions.Add(delta);
		}
		
		public override void Subtract(object delta)
		{
			// Removes only the first equal item, and the delta is logged even when no item was
			// removed.
			_items.Remove((T)delta);
			Subtractions.Add(delta);
		}
	}
}
