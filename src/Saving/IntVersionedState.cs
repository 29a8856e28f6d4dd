/*
 * Holds a long and logs every delta applied, so VersionedState can serialize the value together
 * with its history.
 */
using System.Collections.Generic;

namespace Saving
{
	public class IntVersionedState : VersionedState
	{
		long _value;
		
		public IntVersionedState(long value) : base()
		{
			_value = value;
		}
		
		public override object Value
		{
			get { return _value; }
		}
		
		protected override void InitValueFromJSON(object json)
		{
			// The unboxing cast requires a boxed long; any other boxed numeric type throws
			// InvalidCastException.
			_value = (long)json;
		}
		
		protected override List<object> GetListFromJSON(List<object> json)
		{
			return json;
		}
		
		public override void Add(object delta)
		{
			_value += (long)delta;
			Additions.Add(delta);
		}
		
		public override void Subtract(object delta)
		{
			_value -= (long)delta;
			Subtractions.Add(delta);
		}
	}
}
