/*
 * Every event leaves by the same route: its attributes are copied and stamped with the event name,
 * this manager's session id, the client time and, when known, the game user id. The event goes to
 * GameAnalytics at once and joins a local list that is flushed to the backend on each publish and
 * again on every Update. Only the instance that survives Awake marks itself ready and opens the
 * session with a SESSION_START event. Events stay in order in the local list until BackendServices
 * exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends the game's analytics events. Each event is named by its key (AnalyticDescription, or a
/// plain string) and carries a dictionary of attributes; it goes to GameAnalytics as a design
/// event and to the match-3 server's analytics route (games/.../versions/{version}/events/{key})
/// through the backend's queued, guaranteed-delivery requests. Events raised before the backend
/// exists wait here and are handed over once it does.
/// </summary>
public class AnalyticManager : DependableSingleton<AnalyticManager>
{
	/// <summary>
	/// Passed through BuildContentTypeString for every analytics request this manager sends.
	/// </summary>
	private const string EVENT_CONTENT_TYPE = "vnd.zensarex.match3.analytics.event.v1";

	/// <summary>
	/// Keeps the key, the client version read when the event was raised, and the finished body, so
	/// a late send still carries those values.
	/// </summary>
	private class PendingEvent
	{
		public string Key;
		public string Version;
		public Dictionary<string, object> Body;
	}

	/// <summary>
	/// One id per manager instance, in "N" format: 32 hex digits with no hyphens. Every event body
	/// carries it.
	/// </summary>
	private readonly string _sessionId = Guid.NewGuid().ToString("N");
	/// <summary>
	/// Filled by Publish and emptied only by SendWaitingEvents, in the order the events were
	/// raised.
	/// </summary>
	private readonly List<PendingEvent> _waitingForBackend = new List<PendingEvent>();

	protected override void Awake()
	{
		base.Awake();
		// A duplicate instance stops here, so it neither calls Ready nor sends a second
		// session-start event.
		if ((object)Instance != this)
		{
			return;
		}

		Ready();
		PublishEvent(AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.SESSION_START), null);
	}

	/// <summary>
	/// Runs the action with the manager once it is ready (at once when it already is).
	/// </summary>
	public static void WhenReady(Action<AnalyticManager> onReady)
	{
		// Wraps the base class's WhenReady so the callback gets the manager itself.
		DependableSingleton<AnalyticManager>.WhenReady(() => onReady(Instance));
	}

	private void Update()
	{
		// Retries every frame, so events raised before the backend existed go out on the first
		// frame it does.
		SendWaitingEvents();
	}

	#region Publishing
	/// <summary>
	/// Sends one event. The attributes may be null; the caller's dictionary is not changed.
	/// </summary>
	public void PublishEvent(string key, Dictionary<string, object> parameters)
	{
		Publish(key, parameters, null);
	}

	private void Publish(string key, Dictionary<string, object> parameters, float? value)
	{
		// The copy keeps the caller's dictionary unchanged. The keys set below overwrite any
		// caller entries with the same names.
		Dictionary<string, object> body = parameters == null ? new Dictionary<string, object>() : new Dictionary<string, object>(parameters);
		body["event"] = key;
		body["session_id"] = _sessionId;
		// Whole seconds since the Unix epoch, in UTC.
		body["client_time"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		// When PlayerData isn't ready or has no identity id yet, game_user_id is left out rather
		// than sent empty.
		if (PlayerData.IsReady && PlayerData.Instance.HasIdentityGameUserId)
		{
			body["game_user_id"] = PlayerData.Instance.IdentityGameUserId;
		}

		// Only the cinematic and load-end events pass a value. It becomes the GameAnalytics
		// event's value and is not added to the backend body.
		if (value.HasValue)
		{
			GA.API.Design.NewEvent(key, value.Value);
		}
		else
		{
			GA.API.Design.NewEvent(key);
		}

		// The version is read now, not when the event is sent, so an event waiting for the backend
		// keeps the version it was raised under.
		_waitingForBackend.Add(new PendingEvent { Key = key, Version = ClientVersion(), Body = body });
		// Flushes at once when the backend already exists. Otherwise Update picks the event up
		// later.
		SendWaitingEvents();
	}

	/// <summary>
	/// Hands the waiting events, in order, to the backend's queue once the backend exists.
	/// </summary>
	private void SendWaitingEvents()
	{
		BackendServices backend = SingletonBehaviour<BackendServices>.Instance;
		if (_waitingForBackend.Count == 0 || backend == null)
		{
			return;
		}

		// The list is copied and cleared before any request is made, so each waiting event is
		// handed to the backend queue exactly once.
		PendingEvent[] waiting = _waitingForBackend.ToArray();
		_waitingForBackend.Clear();
		foreach (PendingEvent pending in waiting)
		{
			JsonServiceRequest request = new JsonServiceRequest(
				SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(),
				BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.Analytics, pending.Version, pending.Key),
				HttpMethod.POST,
				true);
			request.ContentType = BackendRequestUtil.BuildContentTypeString(EVENT_CONTENT_TYPE);
			request.SerializableDataObject = pending.Body;
			backend.QueuedBackendRequest(request);
		}
	}

	private static string ClientVersion()
	{
		// When VersionNumber or its info is missing, "Unknown" goes into the request path in place
		// of a version.
		VersionNumber versionNumber = VersionNumber.Instance;
		if (versionNumber != null && versionNumber.VersionInfo != null)
		{
			return versionNumber.VersionInfo.Version;
		}
		return "Unknown";
	}
	#endregion Publishing

	#region Events
	public void SendButtonAnalytics(string path)
	{
		PublishEvent("button_pressed", new Dictionary<string, object> { { "button", path } });
	}

	/// <summary>
	/// Adds amount and bundle to the shared boost attributes before publishing.
	/// </summary>
	public void SendBoostObtained(Type boostType, string source, double playUuid, string levelId, int roundIndex, int amount, string bundleName)
	{
		Dictionary<string, object> data = BoostData(boostType, source, playUuid, levelId, roundIndex);
		data["amount"] = amount;
		data["bundle"] = bundleName;
		PublishEvent("boost_obtained", data);
	}

	public void SendBoostUsed(Type boostType, string source, double playUuid, string levelId, int roundIndex)
	{
		PublishEvent("boost_used", BoostData(boostType, source, playUuid, levelId, roundIndex));
	}

	/// <summary>
	/// A null boost type is sent as an empty string instead of throwing.
	/// </summary>
	private static Dictionary<string, object> BoostData(Type boostType, string source, double playUuid, string levelId, int roundIndex)
	{
		return new Dictionary<string, object> {
			{ "boost", boostType == null ? string.Empty : boostType.Name },
			{ "source", source },
			{ "play_uuid", playUuid },
			{ "level_id", levelId },
			{ "round", roundIndex },
		};
	}

	public void SendCinematicViewedInfo(long milliseconds)
	{
		// The attribute keeps milliseconds while the GameAnalytics value is in seconds: 2500 ms
		// gives 2.5f.
		Publish(AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.TUTORIAL_CINEMATIC),
			new Dictionary<string, object> { { "viewed_ms", milliseconds } }, milliseconds / 1000f);
	}

	public void SendContinueUsedInfo(InGameCurrencyItemPurchaser.PurchaseType purchaseType, double playUuid)
	{
		PublishEvent("continue_used", new Dictionary<string, object> {
			{ "continue_type", purchaseType.ToString() },
			{ "play_uuid", playUuid },
		});
	}

	public void SendGateReachedEvent(string gateId)
	{
		PublishEvent(AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.GATE_REACHED),
			new Dictionary<string, object> { { "gate_id", gateId } });
	}

	public void SendGateUnlockedEvent(string levelId, string unlockMethod)
	{
		PublishEvent(AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.GATE_UNLOCKED),
			new Dictionary<string, object> { { "level_id", levelId }, { "unlock_method", unlockMethod } });
	}

	public void SendInviteForDiamondsEvent(string action, string location, string friendId)
	{
		PublishEvent("invite_for_diamonds", new Dictionary<string, object> {
			{ "action", action },
			{ "location", location },
			{ "friend_id", friendId },
		});
	}

	public void SendLoadStartEvent(string fromScene, string toScene, double startTime)
	{
		PublishEvent(AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.LOAD_START), LoadData(fromScene, toScene, startTime));
	}

	public void SendLoadEndEvent(string fromScene, string toScene, double startTime, double duration)
	{
		Dictionary<string, object> data = LoadData(fromScene, toScene, startTime);
		data["duration"] = duration;
		// The duration is sent twice: as a double attribute and, cast to float, as the
		// GameAnalytics value.
		Publish(AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.LOAD_END), data, (float)duration);
	}

	public void SendStillLoadingEvent(string fromScene, string toScene, double startTime, double now)
	{
		Dictionary<string, object> data = LoadData(fromScene, toScene, startTime);
		// Elapsed time is computed here, e.g. now 12.0 with start 10.5 gives 1.5, in whatever unit
		// the caller uses for both.
		data["elapsed"] = now - startTime;
		PublishEvent(AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.LOAD_PROGRESS), data);
	}

	/// <summary>
	/// Shared by the load start, progress and end events so all three carry the same scene pair and
	/// start time.
	/// </summary>
	private static Dictionary<string, object> LoadData(string fromScene, string toScene, double startTime)
	{
		return new Dictionary<string, object> {
			{ "from_scene", fromScene },
			{ "to_scene", toScene },
			{ "start_time", startTime },
		};
	}

	public void SendMultiFriendSelectorEvent(MultiFriendSelector.Config config, string action, string location, int friendCount, MultiFriendSelectorModeSelector.ModeSelection mode)
	{
		PublishEvent("multi_friend_selector", new Dictionary<string, object> {
			{ "config", config.ToString() },
			{ "action", action },
			{ "location", location },
			{ "friend_count", friendCount },
			{ "mode", mode.ToString() },
		});
	}

	public void SendRequestAcceptedEvent(InboxUISelectorData request)
	{
		PublishEvent(AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.REQUEST_ACCEPTED), new Dictionary<string, object> {
			{ "request_type", request.Type },
			{ "request_id", request.RequestId },
			{ "from_id", request.FromID },
		});
	}

	public void SendUserInfo(FacebookUserData user)
	{
		PublishEvent(AnalyticDescription.GetAnalyticKey(AnalyticDescription.AnalyticType.USER_INFO), new Dictionary<string, object> {
			{ "gender", user.Gender.ToString() },
			{ "age_range", user.AgeRange },
			{ "locale", user.Locale },
			{ "location", user.Location },
			{ "currency", user.Currency },
			{ "usd_exchange", user.USDExchange },
		});
	}
	#endregion Events
}
