/*
 * Serves friends lists fetched from the backend, keeping one cache object per request reason in
 * static fields. GetListFor picks the object for the reason and calls its RequestFriendsList. That
 * call either sends a GET to the friends endpoint or, for the two currency reasons, may reuse a
 * list fetched earlier. Parsed entries become FriendData values that are passed to the caller's
 * callback. FriendsListCachedMultiple always fetches the None list, keeps it unfiltered, and on
 * each call filters it by the player's currency send or request timestamps before ordering it.
 * Reset swaps in fresh cache objects.
 */
using System.Collections.Generic;
using System.Linq;
using System;

public static class BackEndFriendsListCached
{
    private static FriendsListCachedBase _friendsListForNone = new FriendsListCachedBase();	
    private static FriendsListCachedBase _friendsListForRequestTicket = new FriendsListCachedBase();
    private static FriendsListCachedMultiple _friendsListForGiftCurrency = new FriendsListCachedMultiple();	
    private static FriendsListCachedMultiple _friendsListForRequestCurrency = new FriendsListCachedMultiple();

    /// <summary>
    /// Wraps the callback overload in a Future: a successful fetch completes it with the list, and
    /// a failure marks it failed with no error detail.
    /// </summary>
    public static Future<List<FriendData>> GetListFor(FriendsListRequestReason reason, string additionalURI)
    {
        Future<List<FriendData>> future = new Future<List<FriendData>>();
        GetListFor(reason, (list) => { future.Succeeded(list); }, () => { future.Failed(); }, additionalURI);
        return future;
    }

    /// <summary>
    /// Each reason has its own instance, so the two currency reasons never share stored lists.
    /// Count, or any value outside the enum, reaches the default case and throws before any request
    /// is made.
    /// </summary>
    public static void GetListFor(FriendsListRequestReason reason, Action<List<FriendData>> callback, Action errorCallback, string additionalURI)
    {
        FriendsListCachedBase currentCacheData = null;
        switch(reason)
        {
            case FriendsListRequestReason.None:
                currentCacheData = _friendsListForNone;
                break;
            case FriendsListRequestReason.RequestTicket:
                currentCacheData = _friendsListForRequestTicket;
                break;
            case FriendsListRequestReason.GiftCurrency:
                currentCacheData = _friendsListForGiftCurrency;
                break;
            case FriendsListRequestReason.RequestCurrency:
                currentCacheData = _friendsListForRequestCurrency;
                break;
            default:
                throw new Exception("Request Type Not Implemented");
        }

        currentCacheData.RequestFriendsList(reason, callback, errorCallback, additionalURI);
    }

    /// <summary>
    /// New instances drop every stored list and the stored-None flag. Requests already in flight
    /// keep references to the old instances, so they still fill those and still call their
    /// callbacks.
    /// </summary>
    public static void Reset()
    {
        _friendsListForNone = new FriendsListCachedBase();
        _friendsListForRequestTicket = new FriendsListCachedBase();
        _friendsListForGiftCurrency = new FriendsListCachedMultiple();
        _friendsListForRequestCurrency = new FriendsListCachedMultiple();
    }

    public struct FriendData
    {
        public string id;
        public string facebookId;
        public string moshlingCount;
    }

    /// <summary>
    /// The enum name is sent as text: RequestTicket with additionalURI "x" builds the request
    /// string from "RequestTicketx". Count has no cache and throws in GetListFor.
    /// </summary>
    public enum FriendsListRequestReason
    {
        None,
        RequestTicket,
        RequestCurrency,
        GiftCurrency,
        Count
    }
}

/// <summary>
/// Sends a fresh request on every call; FriendsList holds the latest parsed result and is the same
/// list handed to the callback.
/// </summary>
public class FriendsListCachedBase
{
    protected List<BackEndFriendsListCached.FriendData> FriendsList { get; set; }

    public FriendsListCachedBase()
    {

    }

    public virtual void RequestFriendsList(BackEndFriendsListCached.FriendsListRequestReason reason, Action<List<BackEndFriendsListCached.FriendData>> callback, Action failureCallback, string additionalURI)
    {
        Debug.Log("Requesting friends list " + reason);
        // The reason name followed by additionalURI is what BuildRequestString turns into the
        // request path.
        var request = new JsonServiceRequest(
            SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(),
            BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.Friends, reason.ToString() + additionalURI),
            HttpMethod.GET,
            true,
            ServicesConfig.ApplicationName);
        request.AcceptType = BackendRequestUtil.BuildContentTypeString("application/vnd.zensarex.match3.friends.v1");

        request.SuccessCallback = (object obj) =>
            {
                CacheData(reason, obj, callback);
            };

        // The error and response are dropped, so callers only learn that the fetch failed.
        request.FailureCallback = (ServiceReturnError error, SchizoWeb.Response response) =>
            {
                failureCallback();
            };
        SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(request);
    }

    /// <summary>
    /// Expects the parsed JSON to be a List&lt;object&gt; whose items are Dictionary&lt;string,
    /// object&gt;; any other shape throws a cast exception. The reason argument is not read here.
    /// </summary>
    private void CacheData(BackEndFriendsListCached.FriendsListRequestReason reason, object data, Action<List<BackEndFriendsListCached.FriendData>> callback)
    {
        List<object> friendArray = (List<object>)data;
        IEnumerable<Dictionary<string, object>> friendArrayEntries = friendArray.Cast<Dictionary<string, object>>();

        List<BackEndFriendsListCached.FriendData> friendData = new List<BackEndFriendsListCached.FriendData>();
        foreach (Dictionary<string, object> friendArrayEntry in friendArrayEntries)
        {
            BackEndFriendsListCached.FriendData curFriend = new BackEndFriendsListCached.FriendData();

            // Each field is copied with ToString when present. A missing key or a null value
            // leaves that field null, so consumers must allow null id, count or facebookId.
            object obj;
            friendArrayEntry.TryGetValue("id", out obj);
            if (obj != null)
                curFriend.id = obj.ToString();

            friendArrayEntry.TryGetValue("moshlingCount", out obj);
            if (obj != null)
                curFriend.moshlingCount = obj.ToString();

            friendArrayEntry.TryGetValue("facebookId", out obj);
            if (obj != null)
                curFriend.facebookId = obj.ToString();

            friendData.Add(curFriend);
        }
        FriendsList = friendData;

        callback(FriendsList);
    }
}

/// <summary>
/// Used for the currency reasons. It always asks the server for the None list, keeps that
/// unfiltered copy in _friendsForNone and filters it on each call, so a call after a successful
/// fetch is answered without a request.
/// </summary>
public class FriendsListCachedMultiple : FriendsListCachedBase
{
    List<BackEndFriendsListCached.FriendData> _friendsForNone = new List<BackEndFriendsListCached.FriendData>();
    private bool HasFriendsForNone { get; set; }

    public FriendsListCachedMultiple() : base()
    {
    }

    public override void RequestFriendsList(BackEndFriendsListCached.FriendsListRequestReason reason, Action<List<BackEndFriendsListCached.FriendData>> callback, Action failureCallback, string additionalURI)
    {
        // The flag is cleared before either branch runs. A failed request therefore leaves it
        // false, and the next call fetches again rather than reusing the stored list.
        bool hasStoredList = HasFriendsForNone;
        HasFriendsForNone = false;
        if (hasStoredList)
        {
            // Copied before the clears below so that FilterFriends still receives the stored
            // entries after _friendsForNone is emptied.
            List<BackEndFriendsListCached.FriendData> oldFriendsListForNone = _friendsForNone.ToList();
            FriendsList.Clear();
            _friendsForNone.Clear();

            // Passing None as newReason stores the copy back and refills FriendsList. The inner
            // callback is a no-op, so the caller is called once, on the next line.
            FilterFriends(reason, BackEndFriendsListCached.FriendsListRequestReason.None, oldFriendsListForNone, (List<BackEndFriendsListCached.FriendData> dontcare) => { });
            callback(FriendsList);
        }
        else
        {
            // Init containers
            FriendsList = new List<BackEndFriendsListCached.FriendData>();
            _friendsForNone.Clear();

            // Requests with None whatever reason was passed in; the reason is kept only to choose
            // the filter later.
            var request = new JsonServiceRequest(
                SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(),
                BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.Friends, BackEndFriendsListCached.FriendsListRequestReason.None.ToString() + additionalURI),
                HttpMethod.GET,
                true,
                ServicesConfig.ApplicationName);
            request.AcceptType = BackendRequestUtil.BuildContentTypeString("application/vnd.zensarex.match3.friends.v1");

            request.SuccessCallback = (object obj) =>
                {
                    // originalReason picks the filter, and newReason None tells FilterFriends to
                    // store this list as the unfiltered copy.
                    CacheData(reason, BackEndFriendsListCached.FriendsListRequestReason.None, obj, callback);
                };

            request.FailureCallback = (ServiceReturnError error, SchizoWeb.Response response) =>
                {
                    failureCallback();
                };
            SingletonBehaviour<BackendServices>.Instance.InstantBackendRequest(request);
        }
    }

    private void CacheData(BackEndFriendsListCached.FriendsListRequestReason originalReason, BackEndFriendsListCached.FriendsListRequestReason newReason, object data, Action<List<BackEndFriendsListCached.FriendData>> callback)
    {
        List<object> friendArray = (List<object>)data;
        IEnumerable<Dictionary<string, object>> friendArrayEntries = friendArray.Cast<Dictionary<string, object>>();

        List<BackEndFriendsListCached.FriendData> friendData = new List<BackEndFriendsListCached.FriendData>();
        foreach (Dictionary<string, object> friendArrayEntry in friendArrayEntries)
        {
            BackEndFriendsListCached.FriendData curFriend = new BackEndFriendsListCached.FriendData();

            object obj;
            friendArrayEntry.TryGetValue("id", out obj);
            if (obj != null)
                curFriend.id = obj.ToString();

            friendArrayEntry.TryGetValue("moshlingCount", out obj);
            if (obj != null)
                curFriend.moshlingCount = obj.ToString();

            friendArrayEntry.TryGetValue("facebookId", out obj);
            if (obj != null)
                curFriend.facebookId = obj.ToString();

            friendData.Add(curFriend);
        }

        FilterFriends(originalReason, newReason, friendData, callback);
    }

    /// <summary>
    /// Skips friends the player cannot yet interact with for the original reason. GiftCurrency
    /// checks send timestamps, RequestCurrency checks request timestamps, and any other reason
    /// keeps everyone. CanInteract receives facebookId, which may be null.
    /// </summary>
    private void FilterFriends(BackEndFriendsListCached.FriendsListRequestReason originalReason, BackEndFriendsListCached.FriendsListRequestReason newReason, List<BackEndFriendsListCached.FriendData> existingFriendList, Action<List<BackEndFriendsListCached.FriendData>> callback)
    {
        List<BackEndFriendsListCached.FriendData> filteredFriends = new List<BackEndFriendsListCached.FriendData>();
        foreach (BackEndFriendsListCached.FriendData fD in existingFriendList)
        {
            if ((originalReason == BackEndFriendsListCached.FriendsListRequestReason.GiftCurrency) &&
                (!PlayerData.Instance.LastCurrencySendTimeStamps.CanInteract(fD.facebookId)))
                continue;
            if ((originalReason == BackEndFriendsListCached.FriendsListRequestReason.RequestCurrency) &&
                (!PlayerData.Instance.LastCurrencyRequestedTimeStamps.CanInteract(fD.facebookId)))
                continue;

            filteredFriends.Add(fD);
        }

        // Only a None fetch updates the stored list. FriendsList is emptied here so that the adds
        // below replace its contents rather than append to them.
        if (newReason == BackEndFriendsListCached.FriendsListRequestReason.None)
        {
            HasFriendsForNone = true;
            // The stored None list is the unfiltered result. Each call filters it again.
            _friendsForNone = existingFriendList;
            FriendsList.Clear();
        }

        // With no None list stored, nothing is added and the callback is not called.
        if (HasFriendsForNone)
        {
            // FriendsList gets the first four filtered entries, then every later entry not equal
            // to one of those four; Except also drops repeats. Example: filtered [A,B,C,D,E,E]
            // yields [A,B,C,D,E].
            var subset = filteredFriends.Take(4);
            FriendsList.AddRange(subset);
            FriendsList.AddRange(filteredFriends.Except(subset));

            callback(FriendsList);
        }
    }
}
