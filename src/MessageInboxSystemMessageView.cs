/*
 * Shows a system message row whose icon, localised body and row name come from the category data,
 * and reports creation once they are set. A click plays a sound, accepts the category, reports
 * destruction and then hands the first entry to the manager as a reward.
 */
using System;
using System.Linq;
using UnityEngine;
using Match3;
public class MessageInboxSystemMessageView : MonoBehaviour
{
    public UILabel _BodyLabel;
    public UISprite _IconSprite;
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

        // The array is captured now and passed to ButtonAction on click.
        _requestData = _messageInboxCategoryData.RequestData;
        _IconSprite.spriteName = _messageInboxCategoryData.IconSpriteName;

        _BodyLabel.text = SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey(_messageInboxCategoryData.MessageLocalKey);

        // ButtonAction was pointed at this view's AcceptAllRequests in Init, so a click goes there
        // unless the data object changes it later.
        UIEventListener.Get(_Button).onClick += (go) => 
        {
            _messageInboxCategoryData.ButtonAction(_requestData);
        };

        transform.name = _messageInboxCategoryData.Priority;

        _categoryCreatedAction();
    }

    void AcceptAllRequests(InboxUISelectorData[] requests)
    {
        SingletonBehaviour<SoundManager>.Instance.PlaySound(SoundManager.SoundType.UI_SELECT);

        // A new InboxUISelectorData is passed rather than any element of requests.
        MessageInboxUtils.AcceptCategoryRequest(new InboxUISelectorData(), _messageInboxCategoryData, _Button.transform.position);
        // The destroyed callback runs before the reward is handed over.
        _categoryDestroyedAction();

        //System messages can only ever have one "entry" so guard against this just in case
        if (_messageInboxCategoryData.Entries != null)
        {
          // First() still throws if Entries is non-null but empty.
          SingletonBehaviour<MessageInboxManager>.Instance.RewardAccepted(_messageInboxCategoryData.Entries.First());
        }
    }
}
