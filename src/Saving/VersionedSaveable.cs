using System;
using System.Collections;
using System.Collections.Generic;

namespace Saving
{
	/// <summary>
	/// A saveable that keeps, beside its value, the log of every delta applied to it. It is stored
	/// as {"value", "additions", "subtractions"}, the same shape as VersionedState. The value is
	/// changed through Add and Subtract only, so setting Value throws.
	/// </summary>
	public abstract class VersionedSaveable : Saveable
	{
		public object Additions { get; protected set; }
		public object Subtractions { get; protected set; }

		public override object Value
		{
			get { throw new NotSupportedException("A versioned saveable must provide its value"); }
			set { throw new NotSupportedException("A versioned saveable changes through Add and Subtract only"); }
		}

		protected abstract void InitValueFromJSON(object json);
		protected abstract object GetAdditionsOrSubtractionsForJSON(object json);
		public abstract void Add(object delta);
		public abstract void Subtract(object delta);

		public override void InitFromJSON(object deserializedJSON)
		{
			Dictionary<string, object> values = (Dictionary<string, object>)deserializedJSON;

			InitValueFromJSON(values["value"]);
			Additions = GetAdditionsOrSubtractionsForJSON(values["additions"]);
			Subtractions = GetAdditionsOrSubtractionsForJSON(values["subtractions"]);
		}

		public override object GetSerializableData()
		{
			Dictionary<string, object> outVals = new Dictionary<string, object>(3);
			outVals["value"] = Value;
			outVals["additions"] = Additions;
			outVals["subtractions"] = Subtractions;
			return outVals;
		}

		public override bool Equals(Saveable other)
		{
			VersionedSaveable versioned = other as VersionedSaveable;
			return versioned != null
				&& SameItems(Value, versioned.Value)
				&& SameItems(Additions, versioned.Additions)
				&& SameItems(Subtractions, versioned.Subtractions);
		}

		private static bool SameItems(object a, object b)
		{
			IList listA = a as IList;
			IList listB = b as IList;
			if (listA == null || listB == null)
			{
				return object.Equals(a, b);
			}
			if (listA.Count != listB.Count)
			{
				return false;
			}
			for (int i = 0; i < listA.Count; i++)
			{
				if (!object.Equals(listA[i], listB[i]))
				{
					return false;
				}
			}
			return true;
		}
	}
}
