/*
 * Lets the tweak system find conversion routines for types it cannot read directly. Classes marked
 * with InspectorConversionClassAttribute provide a public static Convert(object, Type).
 * TweakUtility scans the executing assembly once for such classes and caches each target type with
 * its Convert method. Callers ask CanSerializeDataType whether a type is covered and
 * GetConversionFunctionFor for the method to invoke.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

[System.AttributeUsage(AttributeTargets.Class)]
public sealed class InspectorInspectAttribute : System.Attribute
{
	public InspectorInspectAttribute(System.Type inspectionType)
	{
		InspectionType = inspectionType;
	}
	public System.Type InspectionType { get; set; }
}

[System.AttributeUsage(AttributeTargets.Class)]
public sealed class InspectorConversionClassAttribute : System.Attribute
{
	public InspectorConversionClassAttribute(System.Type conversionType)
	{
		ConversionType = conversionType;
	}
	public System.Type ConversionType { get; set; }
}

[InspectorConversionClassAttribute(typeof(UnityEngine.Vector4))]
public class InspectorConversionVector4
{
	public static object Convert(object value, Type type)
	{
		// Expects a List<object> of numbers and converts each element to float, so both ints and
		// doubles work. A list of any other length yields Vector4.zero.
		var dict = (List<object>)value;
		if (dict.Count != 4)
			return UnityEngine.Vector4.zero;
		return new UnityEngine.Vector4((float)System.Convert.ChangeType(dict[0], typeof(float))
									   , (float)System.Convert.ChangeType(dict[1], typeof(float))
									   , (float)System.Convert.ChangeType(dict[2], typeof(float))
									   , (float)System.Convert.ChangeType(dict[3], typeof(float)));
	}
}

[InspectorConversionClassAttribute(typeof(UnityEngine.Vector3))]
public class InspectorConversionVector3
{
	public static object Convert(object value, Type type)
	{
		var dict = (List<object>)value;
		if (dict.Count != 3)
			return UnityEngine.Vector3.zero;
		return new UnityEngine.Vector3((float)System.Convert.ChangeType(dict[0], typeof(float))
									   , (float)System.Convert.ChangeType(dict[1], typeof(float))
									   , (float)System.Convert.ChangeType(dict[2], typeof(float)));
	}
}

[InspectorConversionClassAttribute(typeof(UnityEngine.Vector2))]
public class InspectorConversionVector2
{
	public static object Convert(object value, Type type)
	{
		var dict = (List<object>)value;
		// Only the first two elements are read.
		return new UnityEngine.Vector2((float)System.Convert.ChangeType(dict[0], typeof(float))
									   , (float)System.Convert.ChangeType(dict[1], typeof(float)));
	}
}

public static class TweakUtility
{

	private static bool hasTriedToGetCustomAttributes = false;
	private static Dictionary<Type, MethodInfo> _supportedTypes = new Dictionary<Type, MethodInfo>();
	public static bool CanSerializeDataType(Type type)
	{
		// Array types collapse to System.Array, so one converter registered for Array covers every
		// array type.
		if (type.IsArray)
		{
			type = typeof(Array);
		}

		if (_supportedTypes.Count == 0) // We have not yet assessed which conversions are in the game.
		{
			// The flag keeps the assembly scan from repeating when it finds no converters and
			// leaves _supportedTypes empty.
			if (!hasTriedToGetCustomAttributes)
			{
				hasTriedToGetCustomAttributes = true;
				// If any type fails to load, GetTypes throws and no converters are registered, and
				// the flag keeps the scan from being retried.
				try
				{
					var types = Assembly.GetExecutingAssembly().GetTypes();
					foreach (var entity in types)
					{
						var attributes = entity.GetCustomAttributes(false);
						foreach (var attr in attributes)
						{
							var attribute = attr as InspectorConversionClassAttribute;
							if (attribute != null)
							{
								var convertMethod = entity.GetMethod("Convert", BindingFlags.Public | BindingFlags.Static);
								_supportedTypes.Add(attribute.ConversionType, convertMethod);
							}
						}
					}
				}
				catch (ReflectionTypeLoadException)
				{ }
			}
		}

		foreach (var item in _supportedTypes)
		{
			// A registered type also matches any type assignable to it, so a converter keyed on
			// Array accepts int[] after the collapse above.
			if (item.Key.IsAssignableFrom(type))
				return true;
		}

		return _supportedTypes.ContainsKey(type);
	}

	public static MethodInfo GetConversionFunctionFor(Type type)
	{
		if (type.IsArray)
		{
			type = typeof(Array);
		}

		if (!CanSerializeDataType(type))
			throw new NotImplementedException("The Tweak system cannot serialize data type : " + type);

		// Returns the first assignable entry, and dictionary enumeration order decides which one
		// when several match.
		foreach (var item in _supportedTypes)
		{
			if (item.Key.IsAssignableFrom(type))
				return item.Value;
		}
		throw new NotImplementedException("The Tweak system cannot serialize data type : " + type);
	}
}
