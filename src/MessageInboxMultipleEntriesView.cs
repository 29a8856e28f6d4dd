/*
 * Shows one inbox category as a line of sender names with profile pictures and one accept-all
 * button. Init picks the accept handler from the request type and groups entries by user.
 * ShowCollatedEntries then picks the names that fit within about two label lines and builds the
 * body text. It writes RequestData, BodyText and FacebookIDs back into the category object, and
 * CreateEntry copies them into the view. A click sends _requestData to ButtonAction, so Init must
 * run first. Both accept paths complete the batch through MessageInboxUtils and then fire the
 * destroyed callback.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using Match3;
using Facebook.MiniJSON;

public class MessageInboxMultipleEntriesView : MonoBehaviour
{
	#region Inspector variables

	public UILabel _BodyLabel;
	public GameObject _Button;
	public GameObject[] _ProfilePictures;

	#endregion

	#region Member variables

	private string[] _facebookIDs;
	private InboxUISelectorData[] _requestData;
	private IMessageInboxData _messageInboxCategoryData;
	private Action _categoryCreatedAction;
	private Action _categoryDestroyedAction;

	#endregion

	#region Unity methods

	private void Awake()
	{
		// Registered once here; the handler reads _requestData when clicked, and that field stays
		// null until Init reaches CreateEntry.
		UIEventListener.Get( _Button ).onClick += HandleButtonClicked;
	}

	#endregion

	#region Public methods
	public void Init( IMessageInboxData messageInboxCategoryData, Action categoryCreatedAction, Action categoryDestroyedAction )
	{
		_messageInboxCategoryData = messageInboxCategoryData;
		// Fake currency categories skip AcceptCategoryRequest entirely and only report each
		// request through FakeRequestAccepted.
		if( _messageInboxCategoryData.RequestType == FacebookUtils.RequestType.FAKE_GIFT_CURRENCY ||
			_messageInboxCategoryData.RequestType == FacebookUtils.RequestType.FAKE_REQUEST_CURRENCY )
		{
			_messageInboxCategoryData.ButtonAction = AcceptAllFakeRequests;
		}
		else
		{
			_messageInboxCategoryData.ButtonAction = AcceptAllRequests;
		}

		_categoryCreatedAction   = categoryCreatedAction;
		_categoryDestroyedAction = categoryDestroyedAction;

		//hide all profile pictures initially to make checking for which to use nice and simple
		foreach( var profilePic in _ProfilePictures )
		{
			profilePic.SetActive( false );
		}

		var entriesByUser = MessageInboxUtils.GroupEntriesByUser( messageInboxCategoryData.Entries );

		ShowCollatedEntries( entriesByUser );
	}

	private void ShowCollatedEntries( IDictionary<string, List<InboxUISelectorData>> entriesByUser )
	{
		// Users come back ordered by first-name length, shortest first, so the printed order is
		// not the order of Entries.
		var userIDsToCollate = GetUserIDsToCollate( entriesByUser ).ToList();
		// At most one name is printed per profile picture slot.
		int maxCollatedEntries = _ProfilePictures.Count();

		var pickedEntries = new List<InboxUISelectorData>();

		foreach( var userID in userIDsToCollate )
		{
			var entries = entriesByUser[ userID ];
			pickedEntries.AddRange( entries );
		}

		// pickedEntries can hold several entries for one user; keeping the first per FromID makes
		// each name print once.
		List<InboxUISelectorData> sortedDistinctEntries = pickedEntries.DistinctBy( entry => entry.FromID ).ToList();
		var sb = new StringBuilder();
		int count = Mathf.Min( maxCollatedEntries, sortedDistinctEntries.Count );

		// Compared with the number of users, not entries: true only when every grouped user gets a
		// name. Example: 3 users, all fitting, 4 slots gives count 3 and lastSeperatorIndex 1, so
		// A, separator, B, last separator, C.
		bool acceptingAll = count == entriesByUser.Count;
		int lastSeperatorIndex = acceptingAll ? count - 2 : count - 1;
		for( int i = 0; i < count; ++i )
		{
			InboxUISelectorData entry = sortedDistinctEntries[ i ];
			sb.Append( entry.From.FirstName );

			if( i == lastSeperatorIndex )
			{
				if( acceptingAll )
					sb.Append( SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "MAILBOX_LAST_NAME_SEPARATOR" ) );
				else
				{
					// Counts users left out: 5 users with 3 printed gives 2 and the plural key, 4
					// users with 3 printed gives 1 and the singular key.
					int remainder = entriesByUser.Count - count;
					string lastSeperator;
					if( remainder > 1 )
					{
                        lastSeperator = string.Format(
							SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "MAILBOX_LAST_NAME_SEPARATOR_AND_OTHERS" ),
							remainder );
					}
                    else
                    {
                        lastSeperator = string.Format(
							SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "MAILBOX_LAST_NAME_SEPARATOR_AND_OTHER" ),
							remainder );
                    }

					sb.Append( lastSeperator );
				}
			}
			else if( i < lastSeperatorIndex )
			{
				sb.Append( SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "MAILBOX_NAME_SEPARATOR" ) );
			}
		}

		// Only collated users get pictures, so the pictures follow the printed names.
		var facebookIDs = pickedEntries.Select( entry => entry.FromID ).Distinct().ToArray();
		sb.Append( " " );
		sb.Append( SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( _messageInboxCategoryData.MessageLocalKey ) );

		// RequestData, unlike FacebookIDs, holds every entry of every grouped user, so accepting
		// also covers users whose names did not fit.
		_messageInboxCategoryData.RequestData = entriesByUser.SelectMany( element => element.Value.ToArray() ).ToArray();
		_messageInboxCategoryData.BodyText    = sb.ToString();
		_messageInboxCategoryData.FacebookIDs = facebookIDs;

		CreateEntry();
	}

	private IEnumerable<string> GetUserIDsToCollate( IDictionary<string, List<InboxUISelectorData>> entriesByUser )
	{
		float maxWidth = _BodyLabel.lineWidth * 2; //too wide for one line, but with new line we don't need to check
		UIFont font = _BodyLabel.font;

		// Trying the shortest names first lets the most names fit in the width budget.
		List<string> sortedKeys = entriesByUser.Keys.OrderBy( userID => SingletonBehaviour<DataCacheManager>.Instance.FriendData[ userID ].FirstName.Length ).ToList();

		var sb = new StringBuilder();
		var nameSeparator     = SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "MAILBOX_NAME_SEPARATOR" );
		var lastNameSeparator = SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( "MAILBOX_LAST_NAME_SEPARATOR" );
		var categoryText      = SelfInstantiatingSingleton<LocalisationController>.Instance.GetStringForKey( _messageInboxCategoryData.MessageLocalKey );

		var validKeys         = new List<string>();
		foreach( var userID in sortedKeys )
		{
			string name = SingletonBehaviour<DataCacheManager>.Instance.FriendData[ userID ].FirstName;

			bool first = sb.Length == 0;
			var testString = new StringBuilder();
			testString.Append( sb );
			testString.Append( lastNameSeparator );
			testString.Append( name );
			testString.Append( categoryText );
			Vector2 testWordSize = font.CalculatePrintedSize( testString.ToString(), false, _BodyLabel.symbolStyle );

			testWordSize.Scale( _BodyLabel.transform.localScale );
			// The first name is always kept even if it overflows. Each later name is kept only if
			// the names so far, the last separator, this name and the category text measure under
			// maxWidth.
			if( first || testWordSize.x < maxWidth )
			{
				sb.Append( name );
				sb.Append( nameSeparator );
				validKeys.Add( userID );
			}

			// Stops at the first overflow because later names are no shorter in characters; a
			// width exactly equal to maxWidth skips that name without stopping.
			if( testWordSize.x > maxWidth )
				break;
		}

		return validKeys;
	}

	#endregion

	#region Private methods

	private void HandleButtonClicked(
		GameObject chestObject )
	{
		SingletonBehaviour<SoundManager>.Instance.PlaySound( SoundManager.SoundType.UI_SELECT );
		// _requestData comes from RequestData via CreateEntry, so it covers every entry of every
		// grouped user.
		_messageInboxCategoryData.ButtonAction( _requestData );
	}

	private void CreateEntry()
	{
		_requestData  = _messageInboxCategoryData.RequestData;
		_facebookIDs  = _messageInboxCategoryData.FacebookIDs;

		_BodyLabel.text = _messageInboxCategoryData.BodyText;
		transform.name  = _messageInboxCategoryData.Priority;

		// With no IDs all pictures stay hidden, as Init deactivated them.
		if( _facebookIDs.Length > 0 )
		{
			CreateProfilePictures( _facebookIDs );
		}

		//notify that new category is created
		_categoryCreatedAction();
	}

	private void CreateProfilePictures( string[] facebookIDs )
	{
		// IDs beyond the number of picture slots are dropped, and slots fill in order from index
		// 0.
		facebookIDs = facebookIDs.Take( _ProfilePictures.Count() ).ToArray();

		int index = 0;
		foreach( string facebookID in facebookIDs )
		{
			GameObject profilePicObject = _ProfilePictures[ index ];
			profilePicObject.SetActive( true );

			var imageController = profilePicObject.GetComponentInChildren<FacebookUITextureLookup>();
			imageController.SetData( facebookID, null );

			++index;
		}
	}

	private void AcceptAllFakeRequests(
		InboxUISelectorData[] requests )
	{
		// Every request, duplicates included, goes to FakeRequestAccepted; no deduplication or
		// FinaliseAcceptOnAttempt check happens here.
		foreach( InboxUISelectorData request in requests )
		{
			SingletonBehaviour<MessageInboxManager>.Instance.FakeRequestAccepted( request );
		}

		MessageInboxUtils.CompleteAcceptingRequests( requests, _messageInboxCategoryData );

		//notify that category is destroyed
		_categoryDestroyedAction();
	}

	private void AcceptAllRequests(
		InboxUISelectorData[] requests )
	{
		// Reference-based set, so Any does the sender-and-type match, as in MessageInboxChestView.
		var acceptedRequests = new HashSet<InboxUISelectorData>();

		foreach( InboxUISelectorData request in requests )
		{
			if( !acceptedRequests.Any( r => r.FromID == request.FromID && r.TypeAsRequestType == request.TypeAsRequestType ) )
			{
				MessageInboxUtils.AcceptCategoryRequest( request, _messageInboxCategoryData, _Button.transform.position );
				acceptedRequests.Add( request );
			}

			// Checked per request, so when the flag is true even duplicates that skipped
			// AcceptCategoryRequest reach RequestAccepted.
			if( _messageInboxCategoryData.FinaliseAcceptOnAttempt )
			{
				SingletonBehaviour<MessageInboxManager>.Instance.RequestAccepted( request );
			}
		}

		// Runs once for the whole array, before the destroyed callback.
		MessageInboxUtils.CompleteAcceptingRequests( requests, _messageInboxCategoryData );

		//notify that category is destroyed
		_categoryDestroyedAction();
	}

	#endregion
}
