/*
 * Holds one Facebook user's profile fields, built either from a saved two-field record or from a
 * parsed JSON dictionary. The saved-record constructor sets only UserID and Name and leaves every
 * other property at its default, including a null Devices list. The dictionary constructor reads
 * id and name directly and each optional field only when present or castable. Missing text fields
 * are filled with empty strings. ToString prints a subset of the fields for logging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// The data object for an Facebook friend. The ID is the Facebook ID of that friend.
/// </summary>
public class FacebookUserData
{
    public enum FacebookGender
    {
        male,
        female,
        unknown
    }

    public FacebookUserData(FacebookSerialisedFriendData data)
    {
        UserID = data.UserID;
        Name = data.Name;
    }

    public FacebookUserData(IDictionary data)
    {
        // id and name are read without a presence check, unlike the optional keys below.
        UserID = data["id"].ToString();
        Name = data["name"].ToString();

        if (data.Contains("gender"))
        {
            string genderString = data["gender"].ToString();
            FacebookGender genderEnum;
            // An unrecognised gender string becomes unknown; with no gender key, Gender keeps the
            // enum default, male.
            EnumUtils.TryParseEnum(genderString, FacebookGender.unknown, out genderEnum);
            Gender = genderEnum;
        }

        // Devices is created before parsing, so it is non-null even with no devices key; each
        // entry is cast to a dictionary.
        Devices = new List<FacebookDeviceData>();
        if (data.Contains("devices"))
        {
            var deviceList = data["devices"] as IList;
            AOTSafe.ForEach<object>(deviceList, (deviceEntry) => {
                var device = new FacebookDeviceData((IDictionary)deviceEntry);
                Devices.Add(device);
            });
        }

        // The as cast skips this block when currency is not a dictionary; USDExchange stays 0
        // without usd_exchange.
        var currency = data["currency"] as IDictionary;
        if (currency != null) {
            Currency = GetValueOrDefault(currency, "user_currency");
            if (currency.Contains("usd_exchange")) {
                USDExchange = Convert.ToDouble(currency["usd_exchange"]);
            }
        }

        var picture = data["picture"] as IDictionary;
        if (picture != null)
        {
            var pictureData = picture["data"] as IDictionary;
            if (pictureData != null)
            {
                // ProfilePictureURL comes from picture.data.url and stays null if any level is
                // missing.
                ProfilePictureURL = pictureData["url"] as string;
            }
        }

        if (data.Contains("installed"))
        {
            // Boolean.Parse accepts true or false in any letter case; other text throws
            // FormatException.
            HasAppInstalled = Boolean.Parse(data["installed"].ToString());
        }
        else
        {
            HasAppInstalled = false;
        }

        FirstName = GetValueOrDefault(data, "first_name");
        LastName = GetValueOrDefault(data, "last_name");

        // Location is the name inside the location object, or empty when the object or its name is
        // missing.
        var location = GetValueOrDefaultAsDictionary(data, "location");
        if (location != null && location.Contains("name")) {
            Location = GetValueOrDefault(location, "name");
        } else {
            Location = String.Empty;
        }
        
        Locale = GetValueOrDefault(data, "locale");

        InitialiseAgeRange(data);
    }

    public string UserID { get; private set; }
    public string Name { get; private set; }
    public string FirstName { get; private set; }
    public string LastName { get; private set; }
    public string Location { get; private set; }
    public int AgeRangeMin { get; private set; }
    public int AgeRangeMax { get; private set; }
    public bool HasAppInstalled { get; private set; }
    public FacebookGender Gender { get; private set; }
    public List<FacebookDeviceData> Devices { get; private set; }
    public string ProfilePictureURL { get; private set; }
    public string Locale { get; private set; }
    public string Currency { get; private set; }
    public double USDExchange { get; private set; }

    /// <summary>
    /// A missing bound reads as 0, so an age_range holding only min 21 gives "21-0".
    /// </summary>
    public string AgeRange {
        get { return string.Format("{0}-{1}", AgeRangeMin, AgeRangeMax); }
    }
    
    /// <summary>
    /// Returns the value's string form, or an empty string when the key is absent.
    /// </summary>
    private string GetValueOrDefault(IDictionary data, string key) {
        return data.Contains(key) ? data[key].ToString() : string.Empty;
    }

    private IDictionary GetValueOrDefaultAsDictionary(IDictionary data, string key) {
        return data.Contains(key) ? data[key] as IDictionary : null;
    }

    private void InitialiseAgeRange(IDictionary data) {
        if (data.Contains("age_range")) {
            // Each bound is set only when present, otherwise it stays 0.
            IDictionary ageDict = (IDictionary)data["age_range"];
            if (ageDict.Contains("min")) {
                AgeRangeMin = Convert.ToInt32(ageDict["min"]);
            }

            if (ageDict.Contains("max")) {
                AgeRangeMax = Convert.ToInt32(ageDict["max"]);
            }
        }
    }

	// Output the FB user deets in a more readable format.
	public override string ToString() {
		StringBuilder builder = new StringBuilder();
		builder.AppendLine("[FBUserData]");
		builder.AppendLine("UserID: " + UserID);
		builder.AppendLine("Name: " + Name);
		builder.AppendLine("Gender: " + Gender);
		builder.AppendLine("HasAppInstalled: " + HasAppInstalled);
		builder.AppendLine("Profile Pic: " + ProfilePictureURL);
		builder.AppendLine("Devices: ");
		foreach (FacebookDeviceData deviceData in Devices) {
			builder.AppendLine(deviceData.ToString());
		}

		// Trim removes the trailing newline left by the last AppendLine.
		return builder.ToString().Trim();
	}
}
