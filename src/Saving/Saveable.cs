/*
 * Defines the save slots: an untyped base that Save stores and writes, a generic base holding one
 * typed value, and typed slots for bools, ints, strings, dates, lists and hash sets. Save hands
 * InitFromJSON whatever the JSON parser returned and calls GetSerializableData when writing, so
 * each slot turns parsed values into its type and back. List and set items go through
 * SaveableConversion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Saving
{
	/// <summary>
	/// One slot of the save. Value is untyped here; the typed saveables hide it with a typed
	/// property of the same name.
	/// </summary>
	public abstract class Saveable : IJSONSerializable
	{
		public abstract object Value { get; set; }
		public abstract void InitFromJSON(object deserializedJSON);
		public abstract object GetSerializableData();
		public abstract bool Equals(Saveable other);
	}

	/// <summary>
	/// A saveable holding one value of type T. The constructor's value is the default kept until a
	/// load replaces it.
	/// </summary>
	public abstract class Saveable<T> : Saveable
	{
		protected T _value;

		protected Saveable(T defaultValue)
		{
			_value = defaultValue;
		}

		public override object Value
		{
			get { return _value; }
			// The cast unboxes exactly, so a wrong type throws: setting an IntSaveable's untyped
			// Value to 5L fails, because a boxed long is not a boxed int.
			set { _value = (T)value; }
		}

		// Saved as it is; types that JSON cannot carry as they are override this.
		public override object GetSerializableData()
		{
			return _value;
		}

		public override bool Equals(Saveable other)
		{
			Saveable<T> typed = other as Saveable<T>;
			// The default comparer compares references for reference types, which is why the list
			// and set slots override this.
			return typed != null && EqualityComparer<T>.Default.Equals(_value, typed._value);
		}
	}

	public class BoolSaveable : Saveable<bool>
	{
		public BoolSaveable(bool defaultValue) : base(defaultValue)
		{
		}

		public new bool Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override void InitFromJSON(object deserializedJSON)
		{
			// Accepts a JSON bool, a number (0 gives false) or text such as "true".
			_value = Convert.ToBoolean(deserializedJSON, CultureInfo.InvariantCulture);
		}
	}

	public class IntSaveable : Saveable<int>
	{
		public IntSaveable(int defaultValue) : base(defaultValue)
		{
		}

		public new int Value
		{
			get { return _value; }
			set { _value = value; }
		}

		/// <summary>
		/// Convert.ToInt32 rounds fractions and throws for values past the int range, such as
		/// 3000000000; Save.InitSaveable catches that and the slot keeps its default.
		/// </summary>
		public override void InitFromJSON(object deserializedJSON)
		{
			// JSON parsers hand back whole numbers as long.
			_value = Convert.ToInt32(deserializedJSON, CultureInfo.InvariantCulture);
		}
	}

	public class StringSaveable : Saveable<string>
	{
		public StringSaveable(string defaultValue) : base(defaultValue)
		{
		}

		public new string Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override void InitFromJSON(object deserializedJSON)
		{
			// Convert.ToString(null) would give an empty string, so a stored null is kept as null.
			_value = deserializedJSON == null ? null : Convert.ToString(deserializedJSON, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Stored as the round-trip ("o") text of the date, which keeps its kind.
	/// </summary>
	public class DateTimeSaveable : Saveable<DateTime>
	{
		public DateTimeSaveable(DateTime defaultValue) : base(defaultValue)
		{
		}

		public new DateTime Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public DateTime DateTimeValue
		{
			get { return _value; }
			set { _value = value; }
		}

		public override void InitFromJSON(object deserializedJSON)
		{
			string text = deserializedJSON as string;
			if (text != null)
			{
				_value = DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
			else
			{
				// A non-string is read as ticks; a null converts to 0 ticks, which is
				// DateTime.MinValue.
				_value = new DateTime(Convert.ToInt64(deserializedJSON, CultureInfo.InvariantCulture));
			}
		}

		public override object GetSerializableData()
		{
			return _value.ToString("o", CultureInfo.InvariantCulture);
		}
	}

	internal static class SaveableConversion
	{
		public static T ConvertItem<T>(object item)
		{
			// Items already of type T pass through as they are; anything else, such as a long for
			// a List<int>, goes to InspectorConversion.
			if (item == null || item is T)
			{
				return (T)item;
			}
			return (T)InspectorConversion.Convert(item, typeof(T));
		}
	}

	public class ListSaveable<T> : Saveable<List<T>>
	{
		public ListSaveable(List<T> defaultValue) : base(defaultValue)
		{
		}

		public new List<T> Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override void InitFromJSON(object deserializedJSON)
		{
			List<T> items = new List<T>();
			// A stored value that is not a JSON array fails this cast, and the slot keeps its
			// default.
			foreach (object item in (IEnumerable<object>)deserializedJSON)
			{
				items.Add(SaveableConversion.ConvertItem<T>(item));
			}
			_value = items;
		}

		public override object GetSerializableData()
		{
			// A null list is written as an empty array, so it reads back as an empty list, not
			// null.
			return _value == null ? new List<object>() : _value.ConvertAll(item => (object)item);
		}

		public override bool Equals(Saveable other)
		{
			ListSaveable<T> typed = other as ListSaveable<T>;
			if (typed == null || (_value == null) != (typed._value == null))
			{
				return false;
			}
			// Order counts: [1,2] and [2,1] are not equal.
			return _value == null || System.Linq.Enumerable.SequenceEqual(_value, typed._value);
		}
	}

	public class HashSetSaveable<T> : Saveable<HashSet<T>>
	{
		public HashSetSaveable(HashSet<T> defaultValue) : base(defaultValue)
		{
		}

		public new HashSet<T> Value
		{
			get { return _value; }
			set { _value = value; }
		}

		public override void InitFromJSON(object deserializedJSON)
		{
			// Duplicates collapse here: a stored [1,1,2] reads back as two items.
			HashSet<T> items = new HashSet<T>();
			foreach (object item in (IEnumerable<object>)deserializedJSON)
			{
				items.Add(SaveableConversion.ConvertItem<T>(item));
			}
			_value = items;
		}

		public override object GetSerializableData()
		{
			// JSON has no set, so the items are written as an array in the set's enumeration
			// order.
			List<object> items = new List<object>();
			if (_value != null)
			{
				foreach (T item in _value)
				{
					items.Add(item);
				}
			}
			return items;
		}

		public override bool Equals(Saveable other)
		{
			HashSetSaveable<T> typed = other as HashSetSaveable<T>;
			if (typed == null || (_value == null) != (typed._value == null))
			{
				return false;
			}
			// SetEquals ignores order, unlike the list slot.
			return _value == null || _value.SetEquals(typed._value);
		}
	}
}
