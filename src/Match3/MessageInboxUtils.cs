using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Match3
{
	/// <summary>
	/// What accepting an inbox entry does, for every category. The entry views call
	/// AcceptCategoryRequest once per sender and type, then CompleteAcceptingRequests once for the
	/// whole batch; they remove the entries from the inbox themselves, except for categories that
	/// finalise only when their action has been done (FinaliseAcceptOnAttempt false), which are
	/// finalised here.
	/// </summary>
	public static class MessageInboxUtils
	{
		/// <summary>
		/// Jelly beans a friend's gift gives.
		/// </summary>
		public const int GIFTED_SOFT_CURRENCY = 10;

		/// <summary>
		/// Jelly beans given once for granting the publish permissions.
		/// </summary>
		public const int PUBLISH_PERMISSIONS_SOFT_CURRENCY_REWARD = 50;

		private const string INBOX_LOCATION = "message_inbox";

		/// <summary>
		/// Request types that are never counted as inbox messages.
		/// </summary>
		public static readonly HashSet<FacebookUtils.RequestType> RequestTypesNotShownInInbox = new HashSet<FacebookUtils.RequestType>
		{
			FacebookUtils.RequestType.INVALID
		};

		/// <summary>
		/// The entries by sender, in the order the senders first appear.
		/// </summary>
		public static Dictionary<string, List<InboxUISelectorData>> GroupEntriesByUser(IEnumerable<InboxUISelectorData> entries)
		{
			var groups = new Dictionary<string, List<InboxUISelectorData>>();
			if (entries == null)
			{
				return groups;
			}
			foreach (InboxUISelectorData entry in entries)
			{
				string from = entry.FromID ?? string.Empty;
				List<InboxUISelectorData> group;
				if (!groups.TryGetValue(from, out group))
				{
					group = new List<InboxUISelectorData>();
					groups.Add(from, group);
				}
				group.Add(entry);
			}
			return groups;
		}

		/// <summary>
		/// Grants or starts what one entry of the category gives. request may be an empty entry
		/// (system messages): then only the category counts. dooberStart is where currency flies
		/// from.
		/// </summary>
		public static void AcceptCategoryRequest(InboxUISelectorData request, IMessageInboxData categoryData, Vector3 dooberStart)
		{
			PlayerData player = SingletonBehaviour<PlayerData>.Instance;
			MessageInboxManager inbox = SingletonBehaviour<MessageInboxManager>.Instance;

			if (SingletonBehaviour<SoundManager>.Instance != null && categoryData.Sound != SoundManager.SoundType.NONE)
			{
				SingletonBehaviour<SoundManager>.Instance.PlaySound(categoryData.Sound);
			}

			switch (categoryData.RequestType)
			{
				case FacebookUtils.RequestType.GIFT_CURRENCY:
					player.Bank.SoftCurrency.Add(GIFTED_SOFT_CURRENCY, "friend_gift", request.RequestId, dooberStart);
					break;

				case FacebookUtils.RequestType.GIFT_TICKET:
					SocialGateInviteManager.AcceptSocialGateTicket(request.FromID);
					break;

				case FacebookUtils.RequestType.REWARD_JELLYBEANS:
					player.Bank.SoftCurrency.Add(PUBLISH_PERMISSIONS_SOFT_CURRENCY_REWARD, "publish_permissions_reward", string.Empty, dooberStart);
					inbox.ShouldShowJellyBeansReward = false;
					break;

				case FacebookUtils.RequestType.REWARD_DIAMONDS:
					int diamonds = inbox.DiamondsRewardToGive > 0 ? inbox.DiamondsRewardToGive : SelfInstantiatingSingleton<FeatureUnlockManager>.Instance.RewardHardCurrencyAmount;
					if (diamonds > 0)
					{
						player.Bank.HardCurrency.Add(diamonds, "facebook_connect_reward", string.Empty, dooberStart);
					}
					inbox.HasReceivedDiamondsReward = true;
					inbox.ShouldShowDiamondsReward = false;
					inbox.DiamondsRewardToGive = 0;
					break;

				case FacebookUtils.RequestType.REWARD_INVITES:
					List<string> invited = inbox.FriendsInvitedForDiamonds;
					if (invited.Remove(request.FromID))
					{
						player.Bank.HardCurrency.Add(SelfInstantiatingSingleton<FeatureUnlockManager>.Instance.RewardHardCurrencyForInvitesAmount, "invite_reward", request.FromID, dooberStart);
						inbox.FriendsInvitedForDiamonds = invited;
					}
					break;

				case FacebookUtils.RequestType.INVITE_FRIENDS:
					inbox.ResetInboxInviteFriendsShown();
					InviteFriendsView.ShowFor(INBOX_LOCATION);
					break;

				case FacebookUtils.RequestType.REQUEST_WRITE_PERMISSIONS:
					RequestFacebookWritePermissions.Show();
					break;

				case FacebookUtils.RequestType.PERFORM_LOGIN:
					if (UIWindow<MessageInboxUI>.IsUIWindowOpen())
					{
						UIWindow<MessageInboxUI>.CloseUIWindow();
					}
					SingletonBehaviour<LoginManager>.Instance.PerformFacebookLogin();
					break;

				case FacebookUtils.RequestType.SALES_NOTIFICATION:
					SalesUI.SetupAndShow(INBOX_LOCATION);
					break;

				// Answering a friend's request and the fake entries act once for the whole batch
				// (CompleteAcceptingRequests).
				default:
					break;
			}
		}

		/// <summary>
		/// Does what the batch needs once: one Facebook request to all friends who asked for jelly
		/// beans or tickets, the actions of the fake entries, and the finalising of categories that
		/// finalise only once their action was done.
		/// </summary>
		public static void CompleteAcceptingRequests(InboxUISelectorData[] requests, IMessageInboxData categoryData)
		{
			MessageInboxManager inbox = SingletonBehaviour<MessageInboxManager>.Instance;
			requests = requests ?? new InboxUISelectorData[0];
			string[] senders = requests.Select(r => r.FromID).Where(id => !string.IsNullOrEmpty(id)).Distinct().ToArray();

			switch (categoryData.RequestType)
			{
				case FacebookUtils.RequestType.REQUEST_CURRENCY:
					if (senders.Length > 0)
					{
						FacebookUtils.SendCurrencyToFriends(senders, false, INBOX_LOCATION, result => { });
					}
					break;

				case FacebookUtils.RequestType.REQUEST_TICKETS:
					if (senders.Length > 0)
					{
						// The requests stay in the inbox until the tickets have really been sent.
						FacebookUtils.SendTicketToFriends(senders, INBOX_LOCATION, result =>
						{
							if (string.IsNullOrEmpty(result.Error) && !WasCancelled(result))
							{
								foreach (InboxUISelectorData request in requests)
								{
									SingletonBehaviour<MessageInboxManager>.Instance.RequestAccepted(request);
								}
							}
						});
					}
					break;

				case FacebookUtils.RequestType.FAKE_REQUEST_CURRENCY:
					inbox.ResetInboxFakeRequestCurrencyShown();
					MultiFriendSelector.ShowFor(MultiFriendSelector.Config.REQUEST_CURRENCY, INBOX_LOCATION);
					break;

				case FacebookUtils.RequestType.FAKE_GIFT_CURRENCY:
					inbox.ResetInboxFakeSendCurrencyShown();
					string[] playingFriends = PlayingFriends();
					if (playingFriends.Length > 0)
					{
						FacebookUtils.SendCurrencyToFriends(playingFriends, false, INBOX_LOCATION, result => { });
					}
					break;

				case FacebookUtils.RequestType.SALES_NOTIFICATION:
					foreach (InboxUISelectorData request in requests)
					{
						if (!string.IsNullOrEmpty(request.RequestId))
						{
							inbox.RequestAccepted(request);
						}
						else
						{
							inbox.RewardAccepted(request);
						}
					}
					break;
			}
		}

		private static bool WasCancelled(FBResult result)
		{
			var answer = MiniJSON.Json.Deserialize(result.Text ?? string.Empty) as Dictionary<string, object>;
			object cancelled;
			return answer != null && answer.TryGetValue("cancelled", out cancelled) && cancelled is bool && (bool)cancelled;
		}

		private static string[] PlayingFriends()
		{
			DataCacheManager cache = SingletonBehaviour<DataCacheManager>.Instance;
			if (cache == null || cache.FriendData == null)
			{
				return new string[0];
			}
			return cache.FriendData.Values.Where(friend => friend.HasAppInstalled).Select(friend => friend.UserID).ToArray();
		}
	}
}
