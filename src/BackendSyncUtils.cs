/*
 * Fetches three kinds of data from the match-3 server: stage stars and scores, community tool
 * updates for this device, and rewards. Each method builds a GET JsonServiceRequest against the
 * configured server URL with the application name as an extra argument, sets a versioned Accept
 * type and wires the callbacks. It then hands the request to BackendServices to send at once. On
 * success the parsed JSON is cast to the shape the caller expects and passed on. On failure the
 * error and response are dropped and only the failure callback runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackendSyncUtils
{
    public static void SyncStarsAndScores(System.Action<Dictionary<string, object>> completeCallback, System.Action failedCallback)
    {
        var request = new JsonServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(),
            BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.Levels, new object[] { }),
            HttpMethod.GET, true, new object[] { ServicesConfig.ApplicationName });

        request.AcceptType = BackendRequestUtil.BuildContentTypeString("vnd.zensarex.match3.stages.v1");

        request.SuccessCallback = o =>
        {
            // The cast throws InvalidCastException if the server returns a JSON array or a scalar
            // here instead of an object.
            Dictionary<string, object> completeData = (Dictionary<string, object>)o;
            completeCallback(completeData);
        };

        request.FailureCallback = (error, response) =>
        {
            failedCallback();
        };

        SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(request);
    }

    public static void SyncCommunityTool(System.Action<List<object>> completeCallback, System.Action failedCallback)
    {
        // Unlike the other two requests, this path carries the device identifier, so the updates
        // asked for are tied to this device.
        var url = BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.CommunityToolUpdates, 
                                                                new object[] { DeviceManager.GenerateUniqueDeviceIdentifier() });

        var request = new JsonServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(), url,
                                                                           HttpMethod.GET, true, new object[] { ServicesConfig.ApplicationName});

        request.AcceptType = BackendRequestUtil.BuildContentTypeString("vnd.zensarex.match3.user.updates.v1");

        request.SuccessCallback = o =>
        {
            // Community updates arrive as a JSON array, so the result is cast to a list rather
            // than a dictionary; a non-array payload makes the cast throw.
            List<object> completeData = (List<object>)o;
            completeCallback(completeData);
        };

        request.FailureCallback = (error, response) =>
        {
            failedCallback();
        };
        
        SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(request);
    }

    public static void SyncRewards(System.Action<Dictionary<string, object>> completeCallback, System.Action failedCallback)
    {
        var request = new JsonServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(),
                                                                                 BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.Rewards, new object[] { }),
                                                                                 HttpMethod.GET, true, new object[] { ServicesConfig.ApplicationName});

        request.AcceptType = BackendRequestUtil.BuildContentTypeString("vnd.zensarex.match3.user.rewards.v1");

        request.SuccessCallback = o =>
        {
            Dictionary<string, object> completeData = (Dictionary<string, object>)o;
            completeCallback(completeData);
        };

        request.FailureCallback = (error, response) =>
        {
            failedCallback();
        };
        
        SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(request);
    }
}
