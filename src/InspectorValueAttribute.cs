/*
 * Attribute for fields and properties that records a display name, a description and optional
 * minimum, maximum and default values, all exposed read-only. The three constructors differ only
 * in which of these they set. Each constructor overwrites the initial name and description, and
 * any bound or default it does not set stays null.
 */
using System;

[System.AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class InspectorValueAttribute : System.Attribute
{
	/// <summary>
	/// These are held as object so values of any type can be stored boxed, and readers must cast
	/// them to the member's type.
	/// </summary>
	private object _minValue;
	private object _maxValue;
	private object _defaultValue;
	private string _name = "TweakTweakableValue";
	private string _description = "A variable that can be altered by the A/B Testing system";

	public InspectorValueAttribute(string name
		, string description
		, object minValue
		, object maxValue
		, object defaultValue)
	{
		_name = name;
		_description = description;

		_minValue = minValue;
		_maxValue = maxValue;
		_defaultValue = defaultValue;
	}

	public InspectorValueAttribute(string name, string description, object defaultValue)
	{
		_name = name;
		_description = description;
		_defaultValue = defaultValue;
	}

	public InspectorValueAttribute(string name, string description)
	{
		_name = name;
		_description = description;
	}

	public string Name
	{
		get
		{
			return _name;
		}
	}

	public string Description
	{
		get
		{
			return _description;
		}
	}

	public object MinValue
	{
		get
		{
			return _minValue;
		}
	}

	public object MaxValue
	{
		get
		{
			return _maxValue;
		}
	}

	public object DefaultValue
	{
		get
		{
			return _defaultValue;
		}
	}
}
