/*
 * Fetches the user agent and session id from the hosting web page once and caches them. The first
 * request makes an external call naming this object and its handler. The page's reply, a JSON
 * string, fills the cache and runs the queued callbacks.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;

public class UserAgentUtils : SingletonBehaviour<UserAgentUtils>
{
    Action<SessionInfo>   _onObtainedCallback;
    SessionInfo           _sessionInfo;


    public void RequestSessionInfo(Action<SessionInfo> onObtainedCallback)
    {
        if(_sessionInfo != null)
        {
            onObtainedCallback(_sessionInfo);
            return;
        }

        // Each request made before the reply arrives queues its callback and issues another
        // external call.
        _onObtainedCallback += onObtainedCallback;
        Application.ExternalCall("Unity_GetSessionInfo", gameObject.name, "OnSessionInfoObtained");
    }

    public void OnSessionInfoObtained(string serializedSessionInfo)
    {
        Dictionary<string, object> sessionInfo = (Dictionary<string, object>)Json.Deserialize(serializedSessionInfo);

        _sessionInfo = new SessionInfo(sessionInfo);
        if(_onObtainedCallback != null)
            _onObtainedCallback(_sessionInfo);

        _onObtainedCallback = (SessionInfo) => {};   // Bit of a hack to avoid a nullcheck
    }

    public class SessionInfo
    {
        public SessionInfo(Dictionary<string, object> sessionInfo)
        {
            UserAgent   = (string) sessionInfo["userAgent"];
            SessionGuid = (string) sessionInfo["sessionGuid"];
        }

        public string  UserAgent   { get; private set; }
        public string  SessionGuid { get; private set; }
    }
}
