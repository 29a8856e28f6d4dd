/*
 * Shows one inbox category as a single card. Init keeps one entry per sender and fills the body
 * label from the localised message, with the collated first names as {0} and a per-invite reward
 * multiplied by the sender count as {1}. It then points the category's ButtonAction at
 * AcceptAllRequests and hooks the button. A click passes all of Entries to that handler. The
 * handler accepts each sender and type pair once, reports analytics and a fake acceptance for
 * every request, completes the batch, then fires the destroyed callback.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using System.Linq;

using Match3;

public class MessageInboxChestView : MonoBehaviour
{
	#region Inspector Variables

	public UILabel _BodyLabel;
	public GameObject _Button;

	#endregion

	#region Member Variables

	private InboxUISelectorData[] _requestData;
	private IMessageInboxData _messageInboxCategoryData;
	private Action _categoryCreatedAction;
	private Action _categoryDestroyedAction;

	#endregion

	#region Public Methods

	public void Init( IMessageInboxData messageInboxCategoryData, Action categoryCreatedAction, Action categoryDestroyedAction )
	{
		_messageInboxCategoryData = messageInboxCategoryData;
		// This replaces any handler the category object already held, so the click below always
		// reaches this view's AcceptAllRequests.
		_messageInboxCategoryData.ButtonAction = AcceptAllRequests;

		_categoryCreatedAction      = categoryCreatedAction;
		_categoryDestroyedAction    = categoryDestroyedAction;

		// The deduplicated array drives both the names and the reward count, so two requests from
		// one friend count once.
		_requestData = _messageInboxCategoryData.Entries.DistinctBy( data => data.FromID ).ToArray();

		string entryNames = GetEntryNames( _requestData );
		// Example: a per-invite amount of 5 with three distinct senders gives 15 for the {1} slot.
		int amount = SelfInstantiatingSingleton<FeatureUnlockManager>.Instance.RewardHardCurrencyForInvitesAmount * _requestData.Length;
		_BodyLabel.text = string.Format(
			SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( _messageInboxCategoryData.MessageLocalKey ),
			entryNames,
			amount );

		// The handler reads Entries at click time, so it sends every entry, duplicates included,
		// rather than _requestData.
		UIEventListener.Get( _Button ).onClick += delegate ( GameObject go )
		{
			_messageInboxCategoryData.ButtonAction( _messageInboxCategoryData.Entries.ToArray() );
		};

		transform.name = _messageInboxCategoryData.Priority;

		// Fired only after the label, button handler and object name are set.
		_categoryCreatedAction();
	}

	#endregion

	#region Private Methods

	private void AcceptAllRequests(
		InboxUISelectorData[] requests )
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound( SoundManager.SoundType.UI_SELECT );
		// The set compares request objects by reference, so the Any check is what matches on
		// FromID plus parsed type; only the first request per pair goes to AcceptCategoryRequest.
		var acceptedRequests = new HashSet<InboxUISelectorData>();

		foreach( InboxUISelectorData request in requests )
		{
			if( !acceptedRequests.Any( r => r.FromID == request.FromID && r.TypeAsRequestType == request.TypeAsRequestType ) )
			{
				MessageInboxUtils.AcceptCategoryRequest( request, _messageInboxCategoryData, _Button.transform.position );
				acceptedRequests.Add( request );
			}

			// These run for every request, including ones skipped above as duplicates.
			SingletonBehaviour<AnalyticManager>.Instance.SendInviteForDiamondsEvent( "invite-accepted", "inbox", request.FromID );
			SingletonBehaviour<MessageInboxManager>.Instance.FakeRequestAccepted( request );
		}

		// Called once with the whole array after the loop, before the destroyed callback.
		MessageInboxUtils.CompleteAcceptingRequests( requests, _messageInboxCategoryData );

		//notify that category is destroyed
		_categoryDestroyedAction();
	}

	private string GetEntryNames(
		InboxUISelectorData[] entries )
	{
		string entryNames;
		// One entry gives just that friend's first name with no separators; an empty array falls
		// to CreateCollatedEntries, whose loop does not run, giving an empty string.
		if( entries.Length == 1 )
			entryNames = SingletonBehaviour<DataCacheManager>.Instance.FriendData[ entries[0].FromID ].FirstName;
		else
			entryNames = CreateCollatedEntries( entries );

		return entryNames;
	}

	private string CreateCollatedEntries(
		InboxUISelectorData[] entries )
	{
		var entryNames = new System.Collections.Generic.List<string>();
		entries.ForEach( entry => entryNames.Add( SingletonBehaviour<DataCacheManager>.Instance.FriendData[ entry.FromID ].FirstName ) );

		int maxCollatedEntries = 4;

		var sb = new StringBuilder();
		int count = Mathf.Min( maxCollatedEntries, entryNames.Count );

		bool acceptingAll = count == entryNames.Count;
		// With 3 names, index 1 gets the last separator: A, separator, B, last separator, C. With
		// 6 names only 4 print, index is 3, so D is followed by the and-other text formatted with
		// remainder 2.
		int lastSeperatorIndex = acceptingAll ? count - 2 : count - 1;
		for( int i = 0; i < count; ++i )
		{
			sb.Append( entryNames[ i ] );

			if( i == lastSeperatorIndex )
			{
				if( acceptingAll )
					sb.Append( SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "MAILBOX_LAST_NAME_SEPARATOR" ) );
				else
				{
					int remainder = entryNames.Count - maxCollatedEntries;
					string lastSeperator = string.Format(
						SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "MAILBOX_LAST_NAME_SEPARATOR_AND_OTHER" ),
						remainder );
					sb.Append( lastSeperator );
				}
			}
			else if( i < lastSeperatorIndex )
				sb.Append( SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "MAILBOX_NAME_SEPARATOR" ) );
		}

		return sb.ToString();
	}

	#endregion
}
