/*
 * Base for saveable values that carry both a current value and the history of deltas applied to
 * it. Subclasses update Value and append each delta to Additions or Subtractions.
 * GetSerializableData writes the value, additions and subtractions keys, and InitFromJSON reads
 * the same keys back, passing the typed parsing to subclasses.
 */
using System.Collections.Generic;
using System.Linq;

namespace Saving
{
	public abstract class VersionedState : IJSONSerializable, System.IEquatable<VersionedState>
	{
		public VersionedState()
		{
			Additions = new List<object>();
			Subtractions = new List<object>();
		}
		
		public List<object> Additions { get; protected set; }
		public List<object> Subtractions { get; protected set; }
		
		public abstract object Value { get; }
		public abstract void Add(object delta);
		public abstract void Subtract(object delta);
		
		protected abstract void InitValueFromJSON(object json);
		protected abstract List<object> GetListFromJSON(List<object> json);
		
		public void InitFromJSON(object deserializedJSON)
		{
			Dictionary<string, object> values = (Dictionary<string, object>)deserializedJSON;

			// A missing key throws KeyNotFoundException, and a wrongly typed entry throws
			// InvalidCastException.
			InitValueFromJSON(values["value"]);
			Additions = GetListFromJSON((List<object>)values["additions"]);
			Subtractions = GetListFromJSON((List<object>)values["subtractions"]);
		}
		
		public object GetSerializableData()
		{
			Dictionary<string, object> outVals = new Dictionary<string, object>(3);
			
			outVals["value"] = Value;
			outVals["additions"] = Additions;
			outVals["subtractions"] = Subtractions;
			
			return outVals;
		}

		#region System.IEquatable<VersionedState>
		/// <summary>
		/// Delta lists are compared in order, so additions [1,2] and [2,1] are not equal.
		/// </summary>
		public bool Equals(VersionedState other)
		{
			bool result = Value.Equals(other.Value);
			result = result && Additions.SequenceEqual(other.Additions);
			result = result && Subtractions.SequenceEqual(other.Subtractions);
			return result;
		}
		#endregion
	}
}
