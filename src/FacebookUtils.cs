#define USE_FACEBOOK
using Facebook;
using Facebook.MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public static class FacebookUtils {
#if USE_FACEBOOK
    private static System.Action _receivedMeDataAction = null;
#endif

    public enum RequestType
    {
        INVALID                 = 0,        // do not use
        GIFT_CURRENCY           = 1,        // gifting currency, free gift
        REQUEST_CURRENCY        = 2,        // currency request
        REQUEST_TICKETS         = 3,        // ticket request
        GIFT_TICKET             = 4,        // ticket gift, free gift
        INVITE_FRIENDS          = 5,        // regular invite
        REWARD_JELLYBEANS       = 6,        // fake reward event for tracking purpose
        REWARD_DIAMONDS         = 7,        // fake reward event for tracking purpose
        REWARD_INVITES          = 8,        // fake reward event for tracking purpose
        FAKE_GIFT_CURRENCY      = 9,        // fake reward event for tracking purpose
        FAKE_REQUEST_CURRENCY   = 10,       // fake reward event for tracking purpose
        REQUEST_WRITE_PERMISSIONS = 11,     // request additional app wrtie permission
        PERFORM_LOGIN           = 12,       // perform facebook post login
        SALES_NOTIFICATION      = 13,       // Server initiated request to tell user the sale was continuing
    }

    public class DialogRequestResult
    {
        public DialogRequestResult( bool success, string resultString ) {
            Success      = success;
            ResultString = resultString;
        }

        public bool Success { get; private set; }

        public string ResultString { get; private set; }
    }

    public class DialogRequest
    {
        public DialogRequest( string dialogType, Dictionary<string, string> parameters, Action<DialogRequestResult> finishedDelegate ) {
            DialogType       = dialogType;
            Parameters       = parameters;
            FinishedDelegate = finishedDelegate;
        }

        public string DialogType { get; private set; }

        public Dictionary<string, string> Parameters { get; private set; }

        public Action<DialogRequestResult> FinishedDelegate { get; private set; }
    }

    public static void UpdateRequests( System.Action<Dictionary<string, object>> completeCallback, System.Action failedCallback ) {
#if USE_FACEBOOK
        FB.API( "me/apprequests", HttpMethod.GET, result =>
        {
            var appRequestsDictionary = DebugDeserailize( result.Text ) as Dictionary<string, object>;
            completeCallback( appRequestsDictionary );
        } );
#endif
    }

    public static void SendCurrencyToFriends( String[] users, bool nonUsersOnly, string sendLocation, FacebookDelegate onCompleteCallback ) {
#if USE_FACEBOOK
        Dictionary<string, object> data = new Dictionary<string, object>() {
            { "type", RequestType.GIFT_CURRENCY }
        };

        String[] filteredUsers = (users.Where( ( user ) => SingletonBehaviour<PlayerData>.Instance.LastCurrencySendTimeStamps.CanInteract( user ) ) ).ToArray();

        // If all users were filtered and wasn't a non users request only, just return
        if (filteredUsers.Count() <= 0 && !nonUsersOnly) {
            return;
        }

        onCompleteCallback += result =>
        {
            SendRequestToFriendsCompleted( "send_currency", sendLocation, result );
        };

        FB.AppRequest( SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "FACEBOOK_SEND_CURRENCY_MESSAGE" ),
            filteredUsers,
            nonUsersOnly ? new List<object> { "app_non_users" } : null,
            null,
            int.MaxValue,
            Json.Serialize( data ),
            SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "FACEBOOK_SEND_CURRENCY_TITLE" ), result =>
            {
                var dictionary = (Dictionary<string, object>)DebugDeserailize( result.Text );
                bool canceled = dictionary.ContainsKey( "cancelled" ) ? (bool)dictionary[ "cancelled" ] : false;
                // Treat requests that hadn't been cancelled as triggered interactions
                if (!canceled) {
                    SingletonBehaviour<PlayerData>.Instance.LastCurrencySendTimeStamps.Interaction( users );
                }
                onCompleteCallback( result );
            }
        );
#endif
    }

    private static void SendRequestToFriendsCompleted( string type, string sendLocation, FBResult result ) {
        if (!string.IsNullOrEmpty( result.Error )) {
            // cancelled      
            return;
        }
        var dictionary = (Dictionary<string, object>)DebugDeserailize( result.Text );
        if (!dictionary.ContainsKey( "request" )) {
            return;
        }
        object gid = dictionary[ "request" ];

        List<object> usersObjects = (List<object>)dictionary[ "to" ];

        int usersCount = usersObjects.Count;
        Dictionary<string, object> analyticEvent = new Dictionary<string, object>();
        analyticEvent.Add( "req_uuid", gid );
        analyticEvent.Add( "to_user_ids", usersObjects );
        analyticEvent.Add( "to_users_count", usersCount );
        analyticEvent.Add( "type", type );
        analyticEvent.Add( "send_location", sendLocation );
        SingletonBehaviour<AnalyticManager>.Instance.PublishEvent( AnalyticDescription.GetAnalyticKey( AnalyticDescription.AnalyticType.REQUEST_SENT ), analyticEvent );
    }

    public static void SendTicketToFriends( String[] users, string sendLocation, FacebookDelegate onCompleteCallback ) {
#if USE_FACEBOOK
        Dictionary<string, object> data = new Dictionary<string, object>() {
            { "type", RequestType.GIFT_TICKET }
        };

        onCompleteCallback += result =>
        {
            SendRequestToFriendsCompleted( "send_ticket", sendLocation, result );
        };

        string playersFirstname = (SingletonBehaviour<PlayerData>.Instance.PlayerName.Split( new char[] { ' ' } ))[ 0 ];
        FB.AppRequest( String.Format( SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "FACEBOOK_SEND_GIFT_TICKET_MESSAGE" ), playersFirstname ),
            users,
            null,
            null,
            int.MaxValue,
            Json.Serialize( data ),
            SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "FACEBOOK_SEND_GIFT_TICKET_TITLE" ), onCompleteCallback
        );
#endif
    }

    public static void RequestCurrencyFromFriends( String[] users, string sendLocation, FacebookDelegate onCompleteCallback ) {
#if USE_FACEBOOK
        Dictionary<string, object> data = new Dictionary<string, object>() {
            { "type", RequestType.REQUEST_CURRENCY }
        };

        onCompleteCallback += result =>
        {
            SendRequestToFriendsCompleted( "request_currency", sendLocation, result );
        };

        // Filter out any users who we've made a request for recently
        String[] filteredUsers = (users.Where( ( user ) => SingletonBehaviour<PlayerData>.Instance.LastCurrencyRequestedTimeStamps.CanInteract( user ) ) ).ToArray();

        // If all users got filtered out or there's nobody left to ask - just return
        if (filteredUsers.Count() <= 0) {
            return;
        }

        FB.AppRequest( SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "FACEBOOK_SEND_CURRENCY_REQUEST_MESSAGE" ),
            filteredUsers,
            null,
            null,
            int.MaxValue,
            Json.Serialize( data ),
            SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "FACEBOOK_SEND_CURRENCY_REQUEST_TITLE" ), result =>
            {
                // Record the current time as the time that we sent a currency request to this batch
                SingletonBehaviour<PlayerData>.Instance.LastCurrencyRequestedTimeStamps.Interaction( users );
                onCompleteCallback( result );
            }
        );
#endif
    }

    public static void RequestTicketsFromFriends( String[] users, string sendLocation, FacebookDelegate onCompleteCallback ) {
#if USE_FACEBOOK
        Dictionary<string, object> data = new Dictionary<string, object>() {
            { "type", RequestType.REQUEST_TICKETS }
        };

        onCompleteCallback += result =>
        {
            SendRequestToFriendsCompleted( "request_ticket", sendLocation, result );
        };

        FB.AppRequest( SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "FACEBOOK_SEND_REQUEST_TICKET_MESSAGE" ),
            users,
            null,
            null,
            int.MaxValue,
            Json.Serialize( data ),
            SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "FACEBOOK_SEND_REQUEST_TICKET_TITLE" ), onCompleteCallback
        );
#endif
    }

    public static void SendMessageToUsers( string title, string message, string caption, string to, string pictureUrl, string linkUrl, Dictionary<string, object> data,
        FacebookDelegate onCompleteCallBack ) {
#if USE_FACEBOOK
        FB.Feed( to, linkUrl, title, caption, message, pictureUrl, String.Empty, String.Empty, String.Empty, String.Empty, null, onCompleteCallBack );
#endif
    }

    public static void RequestProductData( string product, Action<string> completionHandler ) {
#if USE_FACEBOOK
        FB.API( product, HttpMethod.GET, result =>
        {
            completionHandler( result.Text );
        } );
#endif
    }

    private static object DebugDeserailize( string json ) {
        try {
            #pragma warning disable 0162
            return Json.Deserialize( json );
        } catch {
            UnityEngine.Debug.LogWarning( string.Format( "Exception deserializing json. JSON was:\n{0}", json ) );
            throw;
        }
    }

    // Retrieves user friend data that is accessible due to their permit to contact settings
    public static void RequestFriendData(Action<Dictionary<string, object>> completeCallback, Action failedCallback )
    {    
        FB.API( "me?fields=friends.fields(name,devices,installed,gender,picture,first_name,last_name)", HttpMethod.GET, result =>
        {
            if (result.Error != null) {
                failedCallback();
            } else {
                var friendsDictionary = (Dictionary<string, object>)DebugDeserailize( result.Text );
                completeCallback( friendsDictionary );
            }
        } );
    }

    // Retrieves user public facebook data
    public static void RequestMeData( Action<FacebookUserData> completeCallback, Action failedCallback ) {
        FB.API( "me?fields=id,name,first_name,last_name,location,age_range,installed,gender,devices,picture,currency,locale", HttpMethod.GET, result =>
        {
            if (result.Error != null) {
                failedCallback();
            } else {
                var meDictionary = (Dictionary<string, object>)DebugDeserailize( result.Text );
                var data = new FacebookUserData( meDictionary );
                completeCallback(data);
            }
        } );
    }

    public static void RequestUserPermissions( Action<Dictionary<string, object>> completeCallback, Action failedCallback )
    {
        FB.API( "me/permissions", HttpMethod.GET, result =>
        {
            if (result.Error != null) {
                failedCallback();
            } else {
                Dictionary<string, object> permissions = (Dictionary<string, object>)DebugDeserailize( result.Text );
                completeCallback( permissions );
            }
        } );
    }

    public static void RequestAdditionalAppPermissions( String permissions, Action<FBResult> completeCallback = null ) {
        FB.Login( permissions, response =>
        {
            if (completeCallback != null) {
                completeCallback( response );
            }
            AppPermissionsRequestComplete( response );
        } );
    }

    private static void AppPermissionsRequestComplete( FBResult response ) {
        bool success = response.Error == string.Empty;
        Dictionary<string, object> facebookPermissionsAnalytic = new Dictionary<string, object>();
        facebookPermissionsAnalytic.Add( "result", success );
        SingletonBehaviour<AnalyticManager>.Instance.PublishEvent( AnalyticDescription.GetAnalyticKey( AnalyticDescription.AnalyticType.FACEBOOK_WRITE_PERMISSION ), facebookPermissionsAnalytic );
    }

    public static void RefreshAndDeleteAllRequests( Action completeCallback ) {       
        var needToWait = false;

        var deleteAllTotal = 0;
        var deleteAllCount = 0;
        needToWait = true;

        FB.API( "me/apprequests", HttpMethod.GET, result =>
        {
            needToWait = false;
            var requestsDictionary = (Dictionary<string, object>)DebugDeserailize( result.Text );                                                                   

            if (requestsDictionary.ContainsKey( "data" )) {                
                var dataList = requestsDictionary[ "data" ] as IList;
                if (dataList != null) {                
                    deleteAllTotal = dataList.Count;
                    foreach (IDictionary dictionary in dataList) {            
                        needToWait = true;
                        var key = dictionary[ "id" ] as String;

                        var deleteParameters = new Dictionary<string, string> {
                            { "method", "delete" }
                        };

                        FB.API( key, HttpMethod.POST, requestResult => {
                            deleteAllCount++;
                            if (deleteAllCount >= deleteAllTotal && completeCallback != null)
                                completeCallback();
                        }, deleteParameters );
                    }
                }
            }
            // No requests to wait for so finish early
            if (!needToWait && completeCallback != null)
                completeCallback();
        } );
        
        if (!needToWait && completeCallback != null)
            completeCallback();
    }

    public static void DeleteRequest( string query, FacebookDelegate completeCallback ) {
        var deleteParameters = new Dictionary<string, string> {
            { "method", "delete" }
        };

        FB.API( query, HttpMethod.POST, completeCallback, deleteParameters );
    }
}
