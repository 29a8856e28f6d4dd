using System.Collections;

/// <summary>
/// One entry of the Graph "devices" field of a user: the operating system and, when given, the
/// hardware (e.g. {"os": "iOS", "hardware": "iPhone"}).
/// </summary>
public class FacebookDeviceData
{
	public FacebookDeviceData(IDictionary entry)
	{
		OS = entry != null && entry.Contains("os") && entry["os"] != null ? entry["os"].ToString() : string.Empty;
		Hardware = entry != null && entry.Contains("hardware") && entry["hardware"] != null ? entry["hardware"].ToString() : string.Empty;
	}

	public string OS { get; private set; }
	public string Hardware { get; private set; }

	public override string ToString()
	{
		return string.IsNullOrEmpty(Hardware) ? OS : OS + " (" + Hardware + ")";
	}
}
