/*
 * Keeps the in-memory set of inbox entries, plus the saved flags and timestamps that decide which
 * system messages appear. Awake marks the singleton ready, then waits for LoginManager before
 * Initialise adds the login prompt and subscribes to login events. A successful login swaps those
 * handlers for a logout handler and builds the logged-in system categories, now and after each
 * sync. Logout undoes that and runs Initialise again. Saved values live in static saveables that
 * RegisterSaveSlots must fill before their properties are read. MessageInboxSettings supplies the
 * intervals, which are used as minutes, and the start level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Saving;

using LevelDefinition = SimpleJSON.JSONNode;

using UnityEngine;

public class MessageInboxManager : DependableSingleton<MessageInboxManager>, IRegistersSaveSlots
{
	private const string SHOULD_SHOW_JELLYBEANS_REWARD = "PlayerData.ShouldShowJellybeansReward";
	private const string NEXT_MESSAGE_INBOX_AUTO_SHOW = "PlayerData.NextMessageInboxAutoShow";

	private static BoolSaveable _shouldShowDiamondsReward;
	private static BoolSaveable _shouldShowJellyBeansReward;
	private static IntSaveable _diamondsRewardToGive;
	private static BoolSaveable _hasReceivedDiamondsReward;
	private static DateTimeSaveable _nextMessageInboxAutoShow;
	private static DateTimeSaveable _nextTimeInboxFakeSendCurrencyShown;
	private static DateTimeSaveable _nextTimeInboxFakeRequestCurrencyShown;
	private static DateTimeSaveable _nextTimeInboxInviteFriendsShown;

	/// <summary>
	/// Friend ids saved under the key "InvitedFriends", with an empty list as the first-run
	/// default.
	/// </summary>
	private static ListSaveable<string> _friendsInvitedForDiamonds;

	/// <summary>
	/// The live inbox. Entries are removed by instance, and the set is handed out directly through
	/// InboxData.
	/// </summary>
	private HashSet<InboxUISelectorData> _inboxData = new HashSet<InboxUISelectorData>();
	/// <summary>
	/// These three flags are session-only and not saved. Reset sets all of them back to true.
	/// </summary>
	private bool _shouldCreateFakeCurrencyRequest = true;
	private bool _shouldCreateFakeCurrencySend = true;
	private bool _shouldShowInviteFriends = true;
	/// <summary>
	/// Backs ShouldPerformFacebookLogin. It is not saved, so it starts false each session.
	/// </summary>
	private bool _hasRequestedFacebookLogin = false;

	/// <summary>
	/// Both events start with an empty handler, so they can be raised without a null check even
	/// when nothing has subscribed.
	/// </summary>
	public static event Action MessagesChanged = () => { };
	public static event Action CategoriesInitialised = () => { };

	private static bool DEFAULT_SHOULD_SHOW_JELLYBEANS_REWARD = false;

	private MessageInboxSettings _settings;

	private bool _inboxViewedThisSession = false;
	private bool _invitedFriendsThisSession = false;

	protected override void Awake()
	{
		base.Awake();

		Ready();

		_settings = new MessageInboxSettings();

		// Initialise subscribes to LoginManager.Instance events, so it must wait until that
		// singleton reports ready.
		DependableSingleton<LoginManager>.WhenReady(
			() => { Initialise(); });
	}

	/// <summary>
	/// Runs at startup and again after every logout. UserLoginSuccess removes these three handlers,
	/// so the next call does not subscribe them a second time.
	/// </summary>
	private void Initialise()
	{
		CreateInternalLoggedOutMessages();

		LoginManager.Instance.OnLoginStart += Reset;
		LoginManager.Instance.OnLoginFail += CreateInternalLoggedOutMessages;
		LoginManager.Instance.OnLoginSuccess += UserLoginSuccess;
	}

	/// <summary>
	/// Counts one entry per pair of sender and request type, and skips types listed in
	/// RequestTypesNotShownInInbox. For example, two gifts and one request from the same friend
	/// count as 2. The duplicate check scans the growing set for each entry, so the cost grows with
	/// the square of the inbox size.
	/// </summary>
	public int NumberOfMessages
	{
		get
		{
			var filteredList = new HashSet<InboxUISelectorData>();
			foreach (var item in _inboxData.Where(item => !Match3.MessageInboxUtils.RequestTypesNotShownInInbox.Contains(item.TypeAsRequestType)))
			{
				var inboxEntry = item;
				if (!filteredList.Any(entry => entry.FromID == inboxEntry.FromID && entry.TypeAsRequestType == inboxEntry.TypeAsRequestType))
				{
					filteredList.Add(inboxEntry);
				}
			}

			return filteredList.Count;
		}
	}

	/// <summary>
	/// Runs when a login starts. It removes the system categories and re-enables the three fake or
	/// invite flags, but leaves friend entries in place.
	/// </summary>
	public void Reset()
	{
		RemoveSystemCategories();
		
		ShouldShowInviteFriends = true;
		ShouldCreateFakeCurrencyRequest = true;
		ShouldCreateFakeCurrencySend = true;

		MessagesChanged();
	}

	private void RemoveSystemCategories()
	{
		RemoveInboxSelectorDataByType(FacebookUtils.RequestType.FAKE_GIFT_CURRENCY);
		RemoveInboxSelectorDataByType(FacebookUtils.RequestType.FAKE_REQUEST_CURRENCY);
		RemoveInboxSelectorDataByType(FacebookUtils.RequestType.PERFORM_LOGIN);
		RemoveInboxSelectorDataByType(FacebookUtils.RequestType.REQUEST_WRITE_PERMISSIONS);
		RemoveInboxSelectorDataByType(FacebookUtils.RequestType.REWARD_DIAMONDS);
		RemoveInboxSelectorDataByType(FacebookUtils.RequestType.REWARD_JELLYBEANS);
	}

	/// <summary>
	/// GIFT_TICKET entries are kept only while the player is at a gate; every other type is always
	/// added. A rejected ticket is dropped silently and raises no event.
	/// </summary>
	public void AddInboxSelectorData(InboxUISelectorData data)
	{
		if (data.TypeAsRequestType != FacebookUtils.RequestType.GIFT_TICKET || SingletonBehaviour<PlayerData>.Instance.PlayerIsAtGate())
		{
			_inboxData.Add(data);
			MessagesChanged();
		}
	}

	/// <summary>
	/// Loops over a copy, because removing from a HashSet while enumerating it throws
	/// InvalidOperationException. It does not raise MessagesChanged; callers that need the event
	/// raise it themselves.
	/// </summary>
	private void RemoveInboxSelectorDataByType(FacebookUtils.RequestType requestType)
	{
		foreach (var item in _inboxData.ToList())
		{
			if (item.TypeAsRequestType == requestType)
			{
				_inboxData.Remove(item);
			}
		}
	}

	private bool InboxContainsDataByType(FacebookUtils.RequestType requestType)
	{
		foreach (var inboxData in _inboxData.ToList())
		{
			if (inboxData.TypeAsRequestType == requestType)
			{
				return true;
			}
		}

		return false;
	}

	private void CreateInternalLoggedOutMessages()
	{
		MessageInboxCategoryCreator.CreateSystemMessageCategory(FacebookUtils.RequestType.PERFORM_LOGIN);
	}

	/// <summary>
	/// Replaces the login prompt with the logged-in categories.
	/// </summary>
	private void UserLoginSuccess()
	{
		RemoveInboxSelectorDataByType(FacebookUtils.RequestType.PERFORM_LOGIN);
		CreateInternalLoggedInMessages();
		// The logged-in messages are built again after every sync completes while logged in; this
		// handler is removed again on logout.
		SyncManager.Instance.SyncComplete += CreateInternalLoggedInMessages;

		// Unsubscribing the login handlers here, and subscribing OnLogout, makes logout the only
		// way back into Initialise.
		LoginManager.Instance.OnLoginStart -= Reset;
		LoginManager.Instance.OnLoginFail -= CreateInternalLoggedOutMessages;
		LoginManager.Instance.OnLoginSuccess -= UserLoginSuccess;

		LoginManager.Instance.OnLogout += UserLogout;
	}

	/// <summary>
	/// All of the work waits for the first save load, because it reads saveables. INVITE_FRIENDS is
	/// added only when the saved time has passed and the session flag is true. Clearing the flag
	/// keeps later syncs from adding it again until Reset or ResetInboxInviteFriendsShown.
	/// REWARD_DIAMONDS and REQUEST_WRITE_PERMISSIONS are checked first so they are not added twice.
	/// Write permissions are removed once publish permission is held.
	/// </summary>
	public void CreateInternalLoggedInMessages()
	{
		SaveManager.Instance.WaitForFirstLoad(() =>
		{
			if (System.DateTime.Now > NextTimeInboxInviteFriendsShown && ShouldShowInviteFriends)
			{
				ShouldShowInviteFriends = false;
				MessageInboxCategoryCreator.CreateSystemMessageCategory(FacebookUtils.RequestType.INVITE_FRIENDS);
			}

			if (ShouldShowJellyBeansReward)
			{
				MessageInboxCategoryCreator.CreateSystemMessageCategory(FacebookUtils.RequestType.REWARD_JELLYBEANS);
			}

			if (DiamondsRewardToGive > 0 || ShouldShowDiamondsReward)
			{
				if (!InboxContainsDataByType(FacebookUtils.RequestType.REWARD_DIAMONDS))
				{
					MessageInboxCategoryCreator.CreateSystemMessageCategory(FacebookUtils.RequestType.REWARD_DIAMONDS);					
				}
			}

			MessageInboxCategoryCreator.CreateInviteRewardsCategory();

			if (SingletonBehaviour<PlayerData>.Instance.HasFacebookPublishPermissions)
			{
				RemoveInboxSelectorDataByType(FacebookUtils.RequestType.REQUEST_WRITE_PERMISSIONS);
			} 
			else if (!InboxContainsDataByType(FacebookUtils.RequestType.REQUEST_WRITE_PERMISSIONS))
			{
				MessageInboxCategoryCreator.CreateSystemMessageCategory(FacebookUtils.RequestType.REQUEST_WRITE_PERMISSIONS);
			}
			
			CategoriesInitialised();
		});
	}

	/// <summary>
	/// Does nothing when PlayerData has no instance or the player is at a gate. Otherwise it
	/// deletes each GIFT_TICKET request through FacebookRequestManager and drops it from a
	/// copy-driven loop. MessagesChanged fires even when nothing was removed.
	/// </summary>
	private void RemoveTicketsIfNotAtGate()
	{
		if (PlayerData.Instance == null || PlayerData.Instance.PlayerIsAtGate())
		{
			return;
		}

		List<InboxUISelectorData> tempList = new List<InboxUISelectorData>(_inboxData);
		foreach (var item in tempList)
		{
			if (item.TypeAsRequestType == FacebookUtils.RequestType.GIFT_TICKET)
			{
				FacebookRequestManager.Instance.DeleteRequest(item.RequestId);
				_inboxData.Remove(item);
			}
		}
		MessagesChanged();
	}

	/// <summary>
	/// Returns the live set. Changes made through it raise no MessagesChanged.
	/// </summary>
	public HashSet<InboxUISelectorData> InboxData
	{
		get
		{
			return _inboxData;
		}
	}

	public List<InboxUISelectorData> GetInboxDataForRequestType(FacebookUtils.RequestType requestType)
	{
		var filteredList = _inboxData.Where(inboxData => inboxData.TypeAsRequestType == requestType).ToList();

		return filteredList;
	}

	/// <summary>
	/// Sends analytics, removes the entry locally, then deletes the backing request.
	/// </summary>
	public void RequestAccepted(InboxUISelectorData request)
	{
		SingletonBehaviour<AnalyticManager>.Instance.SendRequestAcceptedEvent(request);
		
		_inboxData.Remove(request);
		FacebookRequestManager.Instance.DeleteRequest(request.RequestId);

		MessagesChanged();
	}

	/// <summary>
	/// Same as RequestAccepted but without calling DeleteRequest.
	/// </summary>
	public void FakeRequestAccepted(InboxUISelectorData request)
	{
		SingletonBehaviour<AnalyticManager>.Instance.SendRequestAcceptedEvent(request);

		_inboxData.Remove(request);
		
		MessagesChanged();
	}

	public void RewardAccepted(InboxUISelectorData request)
	{
		_inboxData.Remove(request);

		MessagesChanged();
	}

	/// <summary>
	/// Drops every entry whose sender is missing from the cached friend data and deletes its
	/// request. No MessagesChanged is raised.
	/// </summary>
	public void RemoveInvalidRequests()
	{
		_inboxData.RemoveWhere(item =>
			{ 
				if (!SingletonBehaviour<DataCacheManager>.Instance.FriendData.ContainsKey(item.FromID))
				{
					SingletonBehaviour<FacebookRequestManager>.Instance.DeleteRequest(item.RequestId);
					return true;
				}
				return false;
			});
	}

	// SAVING

	public static void RegisterSaveSlots()
	{
		// The string keys identify saved data, so changing one leaves earlier saves unread. Dates
		// default to the registration time, so on a first run each timer is already due.
		_shouldShowDiamondsReward = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobAllPlatforms<BoolSaveable>("SHOULD_SHOW_DIAMONDS_REWARD", new BoolSaveable(false));
		_shouldShowJellyBeansReward = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobAllPlatforms<BoolSaveable>(SHOULD_SHOW_JELLYBEANS_REWARD, new BoolSaveable(DEFAULT_SHOULD_SHOW_JELLYBEANS_REWARD));
		_diamondsRewardToGive = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobAllPlatforms<IntSaveable>("DIAMONDS_REWARD_TO_GIVE", new IntSaveable(0));
		_hasReceivedDiamondsReward = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobAllPlatforms<BoolSaveable>("HAS_RECEIVED_DIAMONDS_REWARD", new BoolSaveable(false));

		_nextTimeInboxFakeSendCurrencyShown = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobAllPlatforms<DateTimeSaveable>("NEXT_TIME_INBOX_FAKE_SEND_SHOWN", new DateTimeSaveable(System.DateTime.Now));
		_nextTimeInboxFakeRequestCurrencyShown = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobAllPlatforms<DateTimeSaveable>("NEXT_TIME_INBOX_FAKE_REQUEST_SHOWN", new DateTimeSaveable(System.DateTime.Now));
		_nextTimeInboxInviteFriendsShown = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobAllPlatforms<DateTimeSaveable>("NEXT_TIME_INBOX_INVITE_FRIENDS_SHOWN", new DateTimeSaveable(System.DateTime.Now));

		_nextMessageInboxAutoShow = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobAllPlatforms<DateTimeSaveable>(NEXT_MESSAGE_INBOX_AUTO_SHOW, new DateTimeSaveable(System.DateTime.Now));

		_friendsInvitedForDiamonds = SingletonBehaviour<SaveManager>.Instance.Save.RegisterBlobAllPlatforms<ListSaveable<string>>("InvitedFriends", new ListSaveable<string>(new List<string>()));
	}

	/// <summary>
	/// These setters commit to storage at once.
	/// </summary>
	public bool ShouldShowJellyBeansReward
	{
		get
		{
			return (bool)_shouldShowJellyBeansReward.Value;
		}
		set
		{
			_shouldShowJellyBeansReward.Value = value;
			SingletonBehaviour<SaveManager>.Instance.Commit();
		}
	}

	public bool ShouldShowDiamondsReward
	{
		get
		{
			return (bool)_shouldShowDiamondsReward.Value;
		}
		set
		{
			_shouldShowDiamondsReward.Value = value;
			SingletonBehaviour<SaveManager>.Instance.Commit();
		}
	}

	public int DiamondsRewardToGive
	{
		get
		{
			return (int)_diamondsRewardToGive.Value;
		}
		set
		{
			_diamondsRewardToGive.Value = value;
			SingletonBehaviour<SaveManager>.Instance.Commit();
		}
	}

	/// <summary>
	/// Unlike the other saved properties, this setter does not commit. The value is only written on
	/// the next Commit made elsewhere.
	/// </summary>
	public bool HasReceivedDiamondsReward
	{
		get
		{
			return (bool)_hasReceivedDiamondsReward.Value;
		}
		set
		{
			_hasReceivedDiamondsReward.Value = value;
		}
	}

	/// <summary>
	/// True only when no diamond reward is pending, flagged or already received. For example,
	/// DiamondsRewardToGive = 5 gives false.
	/// </summary>
	public bool ShouldSyncRewards
	{
		get{ return DiamondsRewardToGive == 0 && !ShouldShowDiamondsReward && !HasReceivedDiamondsReward; }
	}

	public bool ShouldCreateFakeCurrencyRequest
	{
		get
		{
			return _shouldCreateFakeCurrencyRequest;
		}
		set
		{
			_shouldCreateFakeCurrencyRequest = value;
		}
	}

	public bool ShouldCreateFakeCurrencySend
	{
		get
		{
			return _shouldCreateFakeCurrencySend;
		}
		set
		{
			_shouldCreateFakeCurrencySend = value;
		}
	}

	public bool ShouldShowInviteFriends
	{
		get
		{
				return _shouldShowInviteFriends;
			}
			set
			{
				_shouldShowInviteFriends = value;
			}
	}

	public bool ShouldPerformFacebookLogin
	{
		get
		{
			return _hasRequestedFacebookLogin;
		}
		set
		{
			_hasRequestedFacebookLogin = value;
		}
	}

	public List<string> FriendsInvitedForDiamonds
	{
		get
		{
			return (List<string>)_friendsInvitedForDiamonds.Value;
		}
		set
		{
			_friendsInvitedForDiamonds.Value = value;
			SingletonBehaviour<SaveManager>.Instance.Commit();
		}
	}

	public DateTime NextTimeInboxInviteFriendsShown
	{
		get
		{
			return (DateTime)_nextTimeInboxInviteFriendsShown.Value;
		}
	}

	public int LevelToStartShowing
	{
		get
		{
			return _settings.LevelToStartShowing;
		}
	}

	/// <summary>
	/// Re-enables the flag on the singleton instance and moves the saved time
	/// TimeBetweenFakeInboxFakeEntries minutes ahead (60 by the listed value, so one hour). There
	/// is no Commit here, so the time persists on a later commit.
	/// </summary>
	public void ResetInboxFakeRequestCurrencyShown()
	{
		SingletonBehaviour<MessageInboxManager>.Instance.ShouldCreateFakeCurrencyRequest = true;
		_nextTimeInboxFakeRequestCurrencyShown.Value = System.DateTime.Now.AddMinutes(_settings.TimeBetweenFakeInboxFakeEntries);
	}

	public void ResetInboxFakeSendCurrencyShown()
	{
		SingletonBehaviour<MessageInboxManager>.Instance.ShouldCreateFakeCurrencySend = true;
		_nextTimeInboxFakeSendCurrencyShown.Value = System.DateTime.Now.AddMinutes(_settings.TimeBetweenFakeInboxFakeEntries);
	}

	public void ResetInboxInviteFriendsShown()
	{
		SingletonBehaviour<MessageInboxManager>.Instance.ShouldShowInviteFriends = true;
		_nextTimeInboxInviteFriendsShown.Value = System.DateTime.Now.AddMinutes(_settings.TimeBetweenInviteFriendsShown);
	}

	public DateTime NextMessageInboxAutoShow
	{
		get
		{
			return (DateTime)_nextMessageInboxAutoShow.Value;
		}
	}

	/// <summary>
	/// Using the listed value of 720, the next auto-show falls 12 hours from now. It commits at
	/// once.
	/// </summary>
	public void ResetMessageInboxAutoShow()
	{
		_nextMessageInboxAutoShow.Value = System.DateTime.Now.AddMinutes(_settings.TimeBetweenMobileAutoShow);
		SingletonBehaviour<SaveManager>.Instance.Commit();
	}

	/// <summary>
	/// Undoes the login-success subscriptions, then lets Initialise restore the login prompt and
	/// login handlers.
	/// </summary>
	private void UserLogout()
	{
		LoginManager.Instance.OnLogout -= UserLogout;
		SyncManager.Instance.SyncComplete -= CreateInternalLoggedInMessages;
		Initialise();
	}

	public DateTimeSaveable NextMessageInboxAutoShowTime
	{
		get
		{
			return _nextMessageInboxAutoShow;
		}
	}

	public bool InboxViewedThisSession
	{
		get
		{
			return _inboxViewedThisSession;
		}
		set
		{
			_inboxViewedThisSession = value;
		}
	}

	public bool InvitedFriendsShownThisSession
	{
		get
		{
			return _invitedFriendsThisSession;
		}
		set
		{
			_invitedFriendsThisSession = value;
		}
	}
}

/// <summary>
/// Values are registered through TweakAutoRegister under "Settings" and "MessageInbox". Where the
/// intervals are read, they are passed to AddMinutes.
/// </summary>
public class MessageInboxSettings
{
	public TweakAutoRegister _tweakAutoRegister;

	public MessageInboxSettings()
	{
		_tweakAutoRegister = new TweakAutoRegister(this, "Settings", "MessageInbox");
	}

	[InspectorValue("TimeBetweenInboxFakeEntries", "The amount of time between fake entries being shown to the user.", "60")]
	public int TimeBetweenFakeInboxFakeEntries{ get; set; }

	[InspectorValue("TimeBetweenInviteFriendsShown", "The amount of time between the invite friends category automatically showing to the user.", "60")]
	public int TimeBetweenInviteFriendsShown{ get; set; }

	[InspectorValue("MessageInboxMaxFakeEntries", "The maximum fake entries the message inbox can show.", "0")]
	public int MessageInboxMaxFakeEntries{ get; set; }

	[InspectorValue("TimeBetweenCanvasAutoShow", "The amount of time between the Inbox automatically showing on Canvas to the user.", "180")]
	public int TimeBetweenCanvasAutoShow{ get; set; }

	[InspectorValue("TimeBetweenMobileAutoShow", "The amount of time between the Inbox automatically showing on Mobile to the user.", "720")]
	public int TimeBetweenMobileAutoShow{ get; set; }

	[InspectorValue("LevelToStartShowing", "The level to start showing the Message Inbox to the user", "2")]
	public int LevelToStartShowing{ get; set; }
}
