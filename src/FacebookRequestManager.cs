/*
 * Keeps a saved list of Facebook request IDs queued for deletion, and turns incoming requests into
 * inbox entries. DeleteRequests adds IDs to the list, commits the save, then sends a delete for
 * every listed ID. Each delete callback drops its ID and commits again, so an ID whose delete
 * never answered stays listed across sessions. RegisterSaveSlots must run before the other
 * members, because the list field is null until then.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MiniJSON;
using Saving;

public class FacebookRequestManager : DependableSingleton<FacebookRequestManager>, IRegistersSaveSlots {

    // persistent data (saved)
    private const string REQUESTS_TO_DELETE = "Match3Facebook.RequestsToDelete";
    private static ListSaveable<string> _requestsToDelete;

    protected override void Awake() {
        base.Awake();
        Ready();
    }

    public static void RegisterSaveSlots() {
        // Registers the list as a save blob with an empty list as its initial value; Value is
        // later cast to List<string>.
        _requestsToDelete = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobOnlyMobile(REQUESTS_TO_DELETE, new ListSaveable<string>(new List<string>()));

        // Runs whatever subscribed before registration, then swaps in an empty handler so those
        // subscribers do not run again on a later registration.
        _onSaveInitialised();
        _onSaveInitialised = () => { };
    }

    private static event System.Action _onSaveInitialised = () => { };

    public void DeleteRequests(List<InboxUISelectorData> requests) {
        List<string> requestsToDelete = (List<string>)(_requestsToDelete.Value);
        // IDs already listed are skipped, so the list holds each ID once.
        foreach (InboxUISelectorData request in requests) {
            if (!requestsToDelete.Contains(request.RequestId)) {
                requestsToDelete.Add(request.RequestId);
            }
        }
        // Committing before any delete is sent keeps the IDs on disk if the app stops before the
        // responses arrive.
        SingletonBehaviour<SaveManager>.Instance.Commit();
        DeletePendingRequests();
    }

    public void DeleteRequest(string query) {
        // The callback ignores the result, so any response removes the ID; it commits only when
        // the ID was still listed.
        FacebookUtils.DeleteRequest(query, (FBResult result) => {
            List<string> requestsToDelete = (List<string>)(_requestsToDelete.Value);
            if (requestsToDelete.Contains(query)) {
                requestsToDelete.Remove(query);
                SingletonBehaviour<SaveManager>.Instance.Commit();
            }
        });
    }

    public void DeletePendingRequests() {
        List<string> requestsToDelete = (List<string>)(_requestsToDelete.Value);
        foreach (string request in requestsToDelete) {
            DeleteRequest(request);
        }
    }

    public void ProcessAndDeleteRequest(IDictionary request) {
        string requestId = request["id"] as string;
        List<string> requestsToDelete = (List<string>)(_requestsToDelete.Value);
        if (requestsToDelete.Contains(requestId)) {
            // We are in the middle of deleting this request and haven't received a response yet.
            // Do nothing. We will get another response if it truly has failed.
            return;
        }
        IDictionary from = (IDictionary)request["from"];
        string fromID = (string)from["id"];

        // Requests from senders not in the cached friend data are dropped.
        Dictionary<string, FacebookUserData> friendDictionary = SingletonBehaviour<DataCacheManager>.Instance.FriendData;
        if (!friendDictionary.ContainsKey(fromID)) {
            return;
        }

        // The data field is a JSON string; a request without it, or whose JSON is not an object,
        // is dropped.
        string data = request["data"] as string;
        if (data == null) {
            return;
        }
        var dataDict = Json.Deserialize(data) as Dictionary<string, object>;
        if (dataDict == null) {
            return;
        }
        Dictionary<string, string> dataStrings = dataDict.ToDictionary(kvp => kvp.Key, kvp => (string)kvp.Value);

        string rawRequestType;
        if (!dataStrings.TryGetValue("type", out rawRequestType)) {
            return;
        }
        FacebookUtils.RequestType requestType;
        // The type value must name a FacebookUtils.RequestType member, otherwise the request is
        // dropped.
        if (!EnumUtils.TryParseEnum(rawRequestType, out requestType)) {
            return;
        }
        // An entry is queued only while the inbox UI is missing or closed.
        if (SingletonBehaviour<MessageInboxUI>.Instance == null || !SingletonBehaviour<MessageInboxUI>.Instance.IsOpen()) {
            InboxUISelectorData inboxSelectorData = new InboxUISelectorData {
                Type = requestType.ToString(),
                FromID = fromID,
                RequestId = requestId,
            };
            SingletonBehaviour<MessageInboxManager>.Instance.AddInboxSelectorData(inboxSelectorData);
        }
    }

    public void DeleteAllTicketsGifted() {
        DeleteRequests(SocialGateInviteManager.AllTickets);
    }
}
