/*
 * Holds the list of device presets offered by name, each pairing a label with a Match3Device.Type
 * and a pixel width and height, and looks a preset up by its exact label.
 * DeviceManager.SetDeviceForEditor takes such a preset but reads only its type and applies sizes
 * of its own.
 */
using System;
using System.Collections.Generic;


public class Match3Device
{
	private const string IPHONE_3GS_DROPDOWN_NAME = "Match3 - iPhone 3GS";
	private const string IPHONE_UNKNOWN_NON_RETINA_DROPDOWN_NAME = "Match3 - iPhone non retina (unknown)";
	private const string IPHONE_4_DROPDOWN_NAME = "Match3 - iPhone 4";
	private const string IPOD_TOUCH_4_DROPDOWN_NAME = "Match3 - iPod Touch 4";
	private const string IPHONE_4S_DROPDOWN_NAME = "Match3 - iPhone 4S";
	private const string IPHONE_UNKNOWN_RETINA_DROPDOWN_NAME = "Match3 - iPhone retina (unknown)";
	private const string IPHONE_WIDESCREEN_DROPDOWN_NAME = "Match3 - iPhone Widescreen (5, 5c, 5s";
	private const string IPAD_DROPDOWN_NAME = "Match3 - iPad (2, mini)";
	private const string IPAD_RETINA_DROPDOWN_NAME = "Match3 - iPad Retina (3, 4)";
	private const string IPAD_UNKNOWN_NON_RETINA_DROPDOWN_NAME = "Match3 - iPad (unknown)";
	private const string IPAD_UNKNOWN_RETINA_DROPDOWN_NAME = "Match3 - iPad Retina (unknown)";
	private const string ANDROID_PORTRAIT_S4_MINI_DROPDOWN_NAME = "Match3 - Android P (S4 Mini)";
	private const string THE_WEB_DROPDOWN_NAME = "Match3 - The Web";

	/// <summary>
	/// UNSET is the first member, so it is the value of any unassigned Type field.
	/// </summary>
	public enum Type
	{
		UNSET,
		IPHONE_UNKNOWN_NON_RETINA,
		IPHONE_UNKNOWN_RETINA,
		IPHONE_3GS,
		IPHONE_4,
		IPOD_TOUCH_4,
		IPHONE_4S,
		IPHONE_RETINA_WIDESCREEN,
		IPAD,
		IPAD_RETINA,
		IPAD_UNKNOWN_NON_RETINA,
		IPAD_UNKNOWN_RETINA,
		ANDROID_PORTRAIT,
		INTERNET
	};

	public string DropDownName{get; private set;}
	public Match3Device.Type Device{get; private set;}
	public int Width{get; private set;}
	public int Height{get; private set;}

	/// <summary>
	/// Every label in this list is distinct, so each name finds at most one preset; if entries were
	/// added with a repeated label, the lookup would return the first one in list order.
	/// </summary>
	public static List<Match3Device> MATCH3_DEVICES = new List<Match3Device>{
		new Match3Device(IPHONE_3GS_DROPDOWN_NAME, Type.IPHONE_3GS, 320, 480),
		new Match3Device(IPHONE_UNKNOWN_NON_RETINA_DROPDOWN_NAME, Type.IPHONE_UNKNOWN_NON_RETINA, 320, 480),
		new Match3Device(IPHONE_4_DROPDOWN_NAME, Type.IPHONE_4, 640, 960),
		new Match3Device(IPOD_TOUCH_4_DROPDOWN_NAME, Type.IPOD_TOUCH_4, 640, 960),
		new Match3Device(IPHONE_4S_DROPDOWN_NAME, Type.IPHONE_4S, 640, 960),
		new Match3Device(IPHONE_UNKNOWN_RETINA_DROPDOWN_NAME, Type.IPHONE_UNKNOWN_RETINA, 640, 960),
		new Match3Device(IPHONE_WIDESCREEN_DROPDOWN_NAME, Type.IPHONE_RETINA_WIDESCREEN, 640, 1136),
		new Match3Device(IPAD_DROPDOWN_NAME, Type.IPAD, 1024, 768),
		new Match3Device(IPAD_UNKNOWN_NON_RETINA_DROPDOWN_NAME, Type.IPAD_UNKNOWN_NON_RETINA, 1024, 768),
		new Match3Device(IPAD_RETINA_DROPDOWN_NAME, Type.IPAD_RETINA, 2048, 1536),
		new Match3Device(IPAD_UNKNOWN_RETINA_DROPDOWN_NAME, Type.IPAD_UNKNOWN_RETINA, 2048, 1536),
		new Match3Device(ANDROID_PORTRAIT_S4_MINI_DROPDOWN_NAME, Type.ANDROID_PORTRAIT, 540,960),
		new Match3Device(THE_WEB_DROPDOWN_NAME, Type.INTERNET, 760, 570)
	};

	public Match3Device(string dropDownName, Type device, int width, int height)
	{
		DropDownName = dropDownName;
		Device = device;
		Width = width;
		Height = height;
	}

	/// <summary>
	/// Uses string.Equals, which is exact and case-sensitive, so a label must match character for
	/// character. An unmatched or null name returns null, which SetDeviceForEditor treats as UNSET
	/// and sizes from the live screen.
	/// </summary>
	public static Match3Device GetMatch3DeviceForDropDownName(string dropDownName)
	{
		foreach(Match3Device match3Device in Match3Device.MATCH3_DEVICES)
		{
			if(match3Device.DropDownName.Equals(dropDownName))
			{
				return match3Device;
		
			}
		}
		return null;
	}
}
