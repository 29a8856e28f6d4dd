using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Asks the game server whether this build may still be played (GET version/{platform}/{version}/supported,
/// answer {"supported": true|false}). The future fails when the server cannot be asked or answers
/// something else; callers then treat the version as supported.
/// </summary>
public static class SupportedVersion
{
	public static Future<bool> IsCurrentVersionSupported()
	{
		var future = new Future<bool>();

		VersionNumber versionNumber = SelfInstantiatingSingletonBehaviour<VersionNumber>.Instance;
		if (versionNumber == null || versionNumber.VersionInfo == null)
		{
			future.Failed();
			return future;
		}

		string platform = SelfInstantiatingSingleton<DeviceManager>.Instance.GetPlatformString();
		string version = versionNumber.VersionInfo.MajorMinorRevision;

		var request = new JsonServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(),
			BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.Version_Supported, platform, version),
			HttpMethod.GET, false, ServicesConfig.ApplicationName);
		request.RequiresLogin = false;
		request.SuccessCallback = (obj) =>
		{
			var answer = obj as Dictionary<string, object>;
			object supported;
			if (answer != null && answer.TryGetValue("supported", out supported) && supported is bool)
			{
				future.Succeeded((bool)supported);
			}
			else
			{
				Debug.LogWarning("SupportedVersion: unexpected answer from the server.");
				future.Failed();
			}
		};
		request.FailureCallback = (error, response) =>
		{
			Debug.LogWarning("SupportedVersion: could not ask the server (" + error + ").");
			future.Failed();
		};
		request.Request();
		return future;
	}

	/// <summary>
	/// Asks the game server for this build's A/B data (version, device, platform, OS, locale); an answer with a new state key
	/// is written to the A/B file, which the next boot's tweak data applies.
	/// </summary>
	public static void RequestABData()
	{
		string version = SelfInstantiatingSingletonBehaviour<VersionNumber>.Instance.VersionInfo.MajorMinorRevision;
		var request = new JsonServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(),
			BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.AB, version, DeviceManager.GenerateUniqueDeviceType(),
				SelfInstantiatingSingleton<DeviceManager>.Instance.GetPlatformString(), SystemInfo.operatingSystem, PlayerData.Instance.PlayerLocale),
			HttpMethod.GET, false, ServicesConfig.ApplicationName);
		request.RequiresLogin = false;
		request.SuccessCallback = (obj) => TweakService.ReceivedABData(obj, version, TweakSystem.Instance.ABDataFile(version));
		request.Request();
	}
}
