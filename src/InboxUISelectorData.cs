/*
 * Holds one inbox entry, its sender ID, request ID, content and type string, with getters that
 * look the sender up in the friend cache and turn the type string into a request enum.
 */
using System;
using Facebook.MiniJSON;

public class InboxUISelectorData
{
    #region Properties

    public string FromID { get; set; }
    public string RequestId { get; set; } //from Facebook, must be returned to them when accepting a request

    public FacebookUserData From { get { return SingletonBehaviour<DataCacheManager>.Instance.FriendData[FromID]; } }

    public FacebookUtils.RequestType TypeAsRequestType
    {
        get
        {
            FacebookUtils.RequestType result;
            // Type is parsed again on every read, with INVALID passed as the fallback value.
            EnumUtils.TryParseEnum<FacebookUtils.RequestType>( Type, FacebookUtils.RequestType.INVALID, out result );
            return result;
        }
    }

    public string Content { get; set; }
    public string Type { get; set; }

    #endregion
}
