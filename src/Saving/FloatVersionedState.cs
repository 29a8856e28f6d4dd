/*
 * Holds a float and logs every delta applied, so VersionedState can serialize the value together
 * with its additions and subtractions.
 */
using System;
using System.Collections.Generic;

namespace Saving
{
	public class FloatVersionedState : VersionedState
	{
		float _value;
		
		public FloatVersionedState(float value) : base()
		{
			_value = value;
		}
		
		public override object Value
		{
			get { return _value; }
		}
		
		protected override void InitValueFromJSON(object json)
		{
			// Convert.ToSingle accepts any convertible numeric box, not only a boxed float.
			_value = Convert.ToSingle(json);
		}
		
		protected override List<object> GetListFromJSON(List<object> json)
		{
			return json;
		}
		
		public override void Add(object delta)
		{
			// The unboxing cast needs a boxed float here, unlike Subtract, which converts.
			_value += (float)delta;
			Additions.Add(delta);
		}
		
		public override void Subtract(object delta)
		{
			_value -= Convert.ToSingle(delta);
			Subtractions.Add(delta);
		}
	}
}
