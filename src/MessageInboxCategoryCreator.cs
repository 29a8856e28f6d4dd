using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Puts the game's own entries into the message inbox: system messages (log in, invite friends,
/// rewards, write permissions) and one reward entry per invited friend who has joined since.
/// </summary>
public static class MessageInboxCategoryCreator
{
	/// <summary>
	/// Adds one system entry of this type, unless the inbox already holds one.
	/// </summary>
	public static void CreateSystemMessageCategory(FacebookUtils.RequestType requestType)
	{
		MessageInboxManager inbox = SingletonBehaviour<MessageInboxManager>.Instance;
		if (inbox == null || inbox.GetInboxDataForRequestType(requestType).Count > 0)
		{
			return;
		}

		inbox.AddInboxSelectorData(new InboxUISelectorData
		{
			Type = requestType.ToString(),
			FromID = string.Empty,
			RequestId = string.Empty,
		});
	}

	/// <summary>
	/// An invite counts once the invited friend plays the game (their friend data says the app is
	/// installed); each such friend gets a REWARD_INVITES entry, once.
	/// </summary>
	public static void CreateInviteRewardsCategory()
	{
		MessageInboxManager inbox = SingletonBehaviour<MessageInboxManager>.Instance;
		DataCacheManager cache = SingletonBehaviour<DataCacheManager>.Instance;
		if (inbox == null || cache == null || cache.FriendData == null)
		{
			return;
		}

		List<InboxUISelectorData> existing = inbox.GetInboxDataForRequestType(FacebookUtils.RequestType.REWARD_INVITES);
		foreach (string friendId in inbox.FriendsInvitedForDiamonds.ToList())
		{
			FacebookUserData friend;
			if (!cache.FriendData.TryGetValue(friendId, out friend) || !friend.HasAppInstalled)
			{
				continue;
			}
			if (existing.Any(entry => entry.FromID == friendId))
			{
				continue;
			}
			inbox.AddInboxSelectorData(new InboxUISelectorData
			{
				Type = FacebookUtils.RequestType.REWARD_INVITES.ToString(),
				FromID = friendId,
				RequestId = string.Empty,
			});
		}
	}
}
