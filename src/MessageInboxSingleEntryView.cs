/*
 * Builds one inbox row for all requests from a single sender. Init groups the category's entries
 * by user and keeps only the first group. It writes that sender's first name plus the localised
 * message, the sender's ID and their requests back into the shared category data. CreateEntry then
 * reads those values to fill the label, profile picture and click handler, and reports that the
 * row was created. A click runs AcceptAllRequests on the stored array, which accepts each distinct
 * sender and type pair once, completes the batch and reports that the row was destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Match3;
public class MessageInboxSingleEntryView : MonoBehaviour
{
    public UILabel _BodyLabel;
    public GameObject _ProfilePicture;
    public GameObject _Button;

    InboxUISelectorData[] _requestData;
    IMessageInboxData _messageInboxCategoryData;
    Action _categoryCreatedAction;
    Action _categoryDestroyedAction;

    public void Init(
        IMessageInboxData messageInboxCategoryData,
        Action categoryCreatedAction,
        Action categoryDestroyedAction)
    {
        _messageInboxCategoryData = messageInboxCategoryData;     
        _messageInboxCategoryData.ButtonAction = AcceptAllRequests;

        _categoryCreatedAction = categoryCreatedAction;
        _categoryDestroyedAction = categoryDestroyedAction;

        var entriesgroupedUp = MessageInboxUtils.GroupEntriesByUser(messageInboxCategoryData.Entries);
        // First() throws if grouping yields nothing; any groups beyond the first are not shown by
        // this row.
        var group = entriesgroupedUp.First();

        // The indexer lookup needs the grouped key to already exist in the cached friend data.
        var fromName = SingletonBehaviour<DataCacheManager>.Instance.FriendData[group.Key].FirstName;
        var friendIDs = new[] { group.Key };

        // For example, first name "Ana" and localised text "sent you a life" give "Ana sent you a
        // life".
        string messageWithFriendName = String.Format("{0} {1}", 
                                                      fromName,
                                                      SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey(_messageInboxCategoryData.MessageLocalKey));

        _messageInboxCategoryData.BodyText = messageWithFriendName;
        _messageInboxCategoryData.ButtonAction = AcceptAllRequests;
        _messageInboxCategoryData.FacebookIDs = friendIDs;
        // Only this sender's requests are stored, and CreateEntry copies them into _requestData.
        _messageInboxCategoryData.RequestData = group.Value.ToArray();

        CreateEntry();
    }

    void CreateEntry()
    {        
        // CreateEntry depends on Init having filled RequestData, BodyText and FacebookIDs first.
        _requestData = _messageInboxCategoryData.RequestData;

        _BodyLabel.text = _messageInboxCategoryData.BodyText;

        // The handler reads ButtonAction when clicked, not when added, and each call adds one more
        // handler to the button.
        UIEventListener.Get(_Button).onClick += (go) => 
        {
            _messageInboxCategoryData.ButtonAction(_requestData);
        };

        FacebookUITextureLookup facebookTextureLookup = _ProfilePicture.GetComponentInChildren<FacebookUITextureLookup>();
        // Index 0 is the single sender ID set in Init.
        facebookTextureLookup.SetData(_messageInboxCategoryData.FacebookIDs[0], null);

        transform.name = _messageInboxCategoryData.Priority;

        // Fires only after every visible part of the row is filled.
        _categoryCreatedAction();
    }

    void AcceptAllRequests(InboxUISelectorData[] requests)
    {
        SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_SELECT);       
        
        HashSet<InboxUISelectorData> processedRequests = new HashSet<InboxUISelectorData>();
        
        foreach (InboxUISelectorData request in requests)
        {
            // The set is scanned for a matching FromID and TypeAsRequestType, so requests A/life,
            // A/life, B/life make two AcceptCategoryRequest calls.
            if (!processedRequests.Any(r => r.FromID == request.FromID && r.TypeAsRequestType == request.TypeAsRequestType) ) {
               MessageInboxUtils.AcceptCategoryRequest(request, _messageInboxCategoryData, _Button.transform.position);
               processedRequests.Add(request);
            }
            
            //Always effectively append if it hasn't been accepted. This allows duplicated requests to update the time to complete (why there might be duplicates in the first place) 
            if (_messageInboxCategoryData.FinaliseAcceptOnAttempt) {
                 SingletonBehaviour<MessageInboxManager>.Instance.RequestAccepted(request);
            }
        }
        
        // Completion receives the full array, duplicates included, before the destroyed callback
        // runs.
        MessageInboxUtils.CompleteAcceptingRequests(requests, _messageInboxCategoryData);
        _categoryDestroyedAction();
    }
}
