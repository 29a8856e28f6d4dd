/*
 * Sends HTTP requests to an identity server and a match3 game server. BackendRequestUtil turns a
 * RequestType into a formatted, escaped relative path and stamps session headers onto requests.
 * BackendServices builds registration, login, canvas-session and user-tag requests and sends them
 * at once through InstantBackendRequest. Requests without callbacks can instead go into a FIFO
 * queue. The PumpQueue coroutine sends that queue one request at a time once IsLoggedIn is true,
 * removes the head only on success, and retries failures after a growing delay. Static delegates
 * let other code observe instant and queued outcomes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MiniJSON;
using Opencoding.CommandHandlerSystem;
using SchizoWeb;
using UnityEngine;

/// <summary>
/// Stateless helpers that map RequestType values to path templates and copy session values from
/// PlayerData into request headers.
/// </summary>
public static class BackendRequestUtil
{
	public enum RequestType
	{
		RegisterAnonymouslyWithIdentity,
		LoginToIdentityAnonymously,
		RegisterWithIdentity,
		LoginToIdentity,
		RegisterWithBackend,
		StartCanvasSession,
		CheckCanvasSession,
		ReceiptValidation,
		Map,
		MapFriends,
		Friends,
		Analytics,
		AB,
		PushNotification,
		ResetUser,
		LevelRecording,
		Version_Supported,
		CommunityToolUpdates,
		Level,
		Levels,
		FacebookSave,
		IdentityTags,
		VerifyDelayedPurchase,
		Rewards,
	}

	/// <summary>
	/// Each {n} placeholder here must receive an argument in BuildRequestString. Every enum value
	/// needs an entry, or the dictionary lookup throws KeyNotFoundException.
	/// </summary>
	static private Dictionary<RequestType, string> _requestStrings = new Dictionary<RequestType, string>
	{
		{ RequestType.RegisterAnonymouslyWithIdentity,		"api/v2/providers/anonymous/games/match3/users" },
		{ RequestType.LoginToIdentityAnonymously,			"api/v2/providers/anonymous/games/match3/session?{0}" },
		{ RequestType.RegisterWithIdentity,					"api/v2/providers/facebook/games/match3/users?{0}" },
		{ RequestType.LoginToIdentity,						"api/v2/providers/facebook/games/match3/session?{0}" },
		{ RequestType.IdentityTags,							"api/v2/users/tags" },

		{ RequestType.RegisterWithBackend,					"user/register" },
		{ RequestType.StartCanvasSession,					"facebook/canvas/start" },
		{ RequestType.CheckCanvasSession,					"facebook/canvas" },
		{ RequestType.ReceiptValidation,					"receiptvalidation/" },
		{ RequestType.Map,									"map" },
		{ RequestType.MapFriends,							"map/friends" },
		{ RequestType.Friends,								"friends?orderFor={0}" },
		{ RequestType.Analytics,							"games/MoshlingRescue/versions/{0}/events/{1}" },
		{ RequestType.AB,									"abquery/games/MoshlingRescue/versions/{0}?tag-match3_device={1}&tag-match3_platform={2}&tag-match3_os={3}&tag-match3_locale={4}" },
		{ RequestType.PushNotification,						"user/device/register" },
		{ RequestType.ResetUser,							"resetuser" },
		{ RequestType.LevelRecording,						"levelrecording" },
		{ RequestType.Version_Supported,					"version/{0}/{1}/supported" },
		{ RequestType.CommunityToolUpdates,					"user/device/{0}/updates"},
		{ RequestType.Level,								"stage/{0}" },
		{ RequestType.Levels,								"stage" },
		{ RequestType.FacebookSave,							"facebook/canvas/gamedata" },
		{ RequestType.VerifyDelayedPurchase,				"facebook/delayed/{0}" },
		{ RequestType.Rewards,								"user/rewards" },
	};
	
	/// <summary>
	/// Each argument is cast to string and URI-escaped before substitution. A non-string argument
	/// throws InvalidCastException, and null becomes empty. Example: Friends with "a b" gives
	/// "friends?orderFor=a%20b". Fewer arguments than placeholders makes String.Format throw
	/// FormatException; extra arguments are ignored.
	/// </summary>
	static public string BuildRequestString(RequestType requestType, params object[] args)
	{
		var escapedArguments = args.Select(arg => { return escapeParameter((string)arg); });
		return String.Format(_requestStrings[requestType], escapedArguments.ToArray());
	}
		
	public static string escapeParameter(string arg)
	{
		if (arg != null)
		{
			return Uri.EscapeUriString(arg);
		}
		return string.Empty;
	}
	
	/// <summary>
	/// Wraps a base type in the structured +json form, e.g. "foo" becomes "application/foo+json".
	/// </summary>
	static public string BuildContentTypeString(string baseContentType)
	{
		return string.Format("application/{0}+json", baseContentType);
	}

	const string IDENTITY_SESSION_HEADER_NAME = "identitySessionToken";
	const string FACEBOOK_CANVAS_SESSION_HEADER_NAME = "FacebookCanvasSession";

	const string GAME_USER_ID = "GameUserID";
	const string FACEBOOK_USER_ID = "FacebookID";
	
	/// <summary>
	/// InstantBackendRequest and PumpQueue call this right before each send, so the header carries
	/// whatever token PlayerData holds at that moment.
	/// </summary>
	public static void SetIdentitySession(BaseServiceRequest request)
	{
		request.AddHeader(IDENTITY_SESSION_HEADER_NAME, PlayerData.Instance.IdentityGameSessionToken);
	}
	
	public static void SetFacebookCanvasHeaders(BaseServiceRequest request)
	{
		request.AddHeader(FACEBOOK_CANVAS_SESSION_HEADER_NAME, PlayerData.Instance.FacebookCanvasSessionToken);
		request.AddHeader(GAME_USER_ID, PlayerData.Instance.IdentityGameUserId);
		request.AddHeader(FACEBOOK_USER_ID, PlayerData.Instance.FacebookUserId);
	}
}

/// <summary>
/// Singleton behaviour that owns login state and the guaranteed-delivery queue of requests.
/// </summary>
[Dependency(typeof(DefferredCallbackManager))]
public class BackendServices : DependableSingleton<BackendServices>
{
	/// <summary>
	/// These start as no-op lambdas. The first three are invoked without null checks, so they must
	/// not be set to null.
	/// </summary>
	public static Action<BaseServiceRequest, bool> onQueuedRequestProcessedDelegate = (a, b) => { };
	public static Action<BaseServiceRequest, bool> onRequestFireAndForgetDelegate = (a, b) => { };
	public static Action<BaseServiceRequest> onRequestGuaranteedDelegate = (a) => { };
	public static Action onFacebookCanvasSessionError = () => { };

	/// <summary>
	/// Set true only when match3 registration succeeds or returns 409; PumpQueue sends nothing
	/// while it is false.
	/// </summary>
	public bool IsLoggedIn { get; private set; }

	public bool HasAttemptedLogin { get; private set; }

	/// <summary>
	/// Seconds PumpQueue waits between checks. It stays between _baseCooldown and 30, grows after
	/// each queued failure and resets on success.
	/// </summary>
	private float _cooldown;

	/// <summary>
	/// True from the moment the queue head is sent until its success or failure handler runs; this
	/// stops PumpQueue from sending it a second time.
	/// </summary>
	private bool _processingRequestQueue;

	private float _baseCooldown = 0.5f;
	private Queue<BaseServiceRequest> _queuedRequests = new Queue<BaseServiceRequest>();

	public const string IDENTITY_COOKIE_NAME = "sessionAuth";

	/// <summary>
	/// Actions waiting for the queue to drain; only GuaranteedDeliverySuccess runs and clears them.
	/// </summary>
	List<Action> _allRequestsCompletedCallbacks = new List<Action>();
	/// <summary>
	/// Resets login state and cooldown, marks the singleton ready, registers this object's command
	/// handlers and starts the queue pump, which loops for the object's lifetime.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		IsLoggedIn = false;
		HasAttemptedLogin = false;
		_cooldown = _baseCooldown;
		Ready();

		CommandHandlers.RegisterCommandHandlers(this);

		StartCoroutine(PumpQueue());
	}

	/// <summary>
	/// Removes the command handlers registered in Awake.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		CommandHandlers.UnregisterCommandHandlers(this);
	}

	/// <summary>
	/// Waits one second, then runs identity registration with no-op conflict and failure handlers,
	/// so only success reaches the caller.
	/// </summary>
	IEnumerator RegisterOnCoroutine(Action LoginSuccessCallback)
	{
		yield return new WaitForSeconds(1f);
		RegisterWithIdentity(LoginSuccessCallback, () => { }, () => { });
	}

	/// <summary>
	/// Counts only guaranteed-delivery work; instant requests in flight are not tracked.
	/// </summary>
	public bool HasPendingRequests()
	{
		if (_processingRequestQueue)
		{
			return true;
		}
		if (_queuedRequests.Count > 0)
		{
			return true;
		}
		return false;
	}

	public void RegisterWithIdentity(Action registerSuccessCallback, Action registerConflictCallback, Action registerFailureCallback)
	{
		// Returns without calling any callback when registration has already completed.
		if (LoginManager.Instance.HasCompletedIdentityRegistration) return;
		
		Dictionary<string, object> bodyDict = CreateUniqueRegistrationData();

		// An existing game user id is sent along so the server can tie this registration to that
		// user.
		if(PlayerData.Instance.HasIdentityGameUserId)
		{
			bodyDict["gameUserID"] = PlayerData.Instance.IdentityGameUserId;
		}
		
		// The whole query string is passed as one argument, so its = and & survive escaping while
		// characters such as spaces are percent-encoded.
		var defaultRequest = new JsonServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetIdentityServerURL(), BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.RegisterWithIdentity, string.Format("facebookID={0}&accessToken={1}", FB.UserId, FB.AccessToken)), HttpMethod.POST, false, ServicesConfig.ApplicationName);

		defaultRequest.SerializableDataObject = bodyDict;
		defaultRequest.RequiresLogin = false;
		defaultRequest.SuccessCallback = (obj) => {
			var jsonObject = obj as Dictionary<string, object>;
			
			LoginManager.Instance.UpdateIdentityInformation(jsonObject);
			
			registerSuccessCallback();
		};

		defaultRequest.FailureCallback = (error, response) => { 

			if(error == ServiceReturnError.NotModified) // (304)
			{
				// A 304 carries no body, so identity data is read from the response headers and
				// treated as success.
				LoginManager.Instance.UpdateIdentityInformation(response.Headers);
				registerSuccessCallback();
			}
			else if (error == ServiceReturnError.Conflict) // (409)
			{
				// A 409 also reads identity data from the headers, passing true, and reports a
				// conflict instead of success.
				LoginManager.Instance.UpdateIdentityInformation(response.Headers, true);
				registerConflictCallback();
			}
			else
			{
				Debug.LogError(string.Format("Failed to register with identity (error {0}: {1}).", error, defaultRequest.ServiceHostUri));
				registerFailureCallback();
			}
		};

		defaultRequest.Request();
	}
	
	/// <summary>
	/// Unlike RegisterWithIdentity, this has no early return and no query string, and every error
	/// code goes to the failure callback.
	/// </summary>
	public void RegisterAnonymouslyWithIdentity(Action registerSuccessCallback, Action registerFailureCallback)
	{
		Dictionary<string, object> bodyDict = CreateUniqueRegistrationData();
		
		var defaultRequest = new JsonServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetIdentityServerURL(), BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.RegisterAnonymouslyWithIdentity), HttpMethod.POST, false, ServicesConfig.ApplicationName)
		{
			RequiresLogin = false,
			SerializableDataObject = bodyDict,
			SuccessCallback = (obj) => {
				var jsonObject = obj as Dictionary<string, object>;
				
				LoginManager.Instance.UpdateIdentityInformation(jsonObject);
				
				registerSuccessCallback();
			},
			FailureCallback = (error, response) => { registerFailureCallback(); }
		};
		
		defaultRequest.Request();
	}

	public void Logout()
	{
		// Clearing IsLoggedIn pauses PumpQueue; queued requests stay queued until the next
		// successful registration.
		IsLoggedIn = false;
		HasAttemptedLogin = false;
	}

	/// <summary>
	/// Console command that starts push-notification device registration.
	/// </summary>
	[CommandHandler(Name = "RegisterDeviceWithMatch3Backend")]
	public void RegisterDeviceWithMatch3Backend() {
		Debug.LogFormat("Register Device With Match3 Backend", Debug.Color.cyan);
		PushNotificationService.Instance.Register();
	}

	public void RegisterWithMatch3Backend(Action loginSuccessCallback, Action loginFailureCallback)
	{
		// Sends a PUT with a fixed plain-text body. Success, or a 409, sets IsLoggedIn, which lets
		// PumpQueue start sending.
		ServiceRequest registerRequest = new ServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(), BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.RegisterWithBackend), HttpMethod.PUT, true, ServicesConfig.ApplicationName);
		registerRequest.SuccessCallback = (obj) => { Match3RegisterSuccessCallback(loginSuccessCallback); };
		registerRequest.FailureCallback = (error, response) => { 
			//Note might be a problem here because we returned a conflict in one implementation
			//but a success/unauthorized in another. If this becomes a problem, look in LoginManager.
			if (error == ServiceReturnError.Conflict) {
				Match3RegisterSuccessCallback(loginSuccessCallback);
			} else {
				loginFailureCallback();
				Match3RegisterFailed(error);
			} 
		};
		registerRequest.RequiresLogin = false;
		registerRequest.ContentType = "text/plain";
		registerRequest.SerializableDataObject = "Can't stop the signal Mal!";
		// Going through InstantBackendRequest adds the identity session header and reports the
		// outcome to onRequestFireAndForgetDelegate.
		InstantBackendRequest(registerRequest);
	}

	void Match3RegisterSuccessCallback(Action loginSuccessCallback)
	{
		IsLoggedIn = true;

		loginSuccessCallback();
	}

	void Match3RegisterFailed(ServiceReturnError obj)
	{
		IsLoggedIn = false;
	}

	/*********************** Queue Requests ***********************/

	public void QueuedBackendRequest(BaseServiceRequest request)
	{
		// Queued requests may be sent many times and are not waited on, so callbacks are refused.
		// Any non-null delegate has at least one invocation entry, so any non-null callback throws
		// here.
		if (request.SuccessCallback != null && request.SuccessCallback.GetInvocationList().Length > 0) 
			throw new InvalidOperationException("You can't specify SuccessCallbacks for a queued backend request as we can't serialize that and you can't wait for the response.");
		if (request.FailureCallback != null && request.FailureCallback.GetInvocationList().Length > 0)
			throw new InvalidOperationException("You can't specify FailureCallback for a queued backend request as we can't serialize that and you can't wait for the response.");

		// Enqueued even when not logged in; PumpQueue holds it until IsLoggedIn is true.
		_queuedRequests.Enqueue(request);
		onRequestGuaranteedDelegate(request);
	}

	/*********************** Send Requests ***********************/

	public void InstantBackendRequest(BaseServiceRequest request)
	{
		BackendRequestUtil.SetIdentitySession(request);

		// Using += appends these after any caller handlers, so the caller's callbacks run first
		// and the observer still fires for each outcome.
		request.SuccessCallback += (response) => { onRequestFireAndForgetDelegate(request, true); };
		request.FailureCallback += (error, response) =>
		{
			onRequestFireAndForgetDelegate(request, false);
			InstantBackendRequestFailure(error, response);

		};
		request.Request();
	}

	void InstantBackendRequestFailure(ServiceReturnError error, Response response)
	{
	}

	/*********************** Canvas ***********************/

	public void CreateNewCanvasSession(Action<string> sessionStartedCallback)
	{
		// No login check is required, and the fixed text body is sent as plain text.
		JsonServiceRequest defaultSessionStartRequest = new JsonServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(), BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.StartCanvasSession), HttpMethod.POST, true, ServicesConfig.ApplicationName);
		defaultSessionStartRequest.RequiresLogin = false;
		defaultSessionStartRequest.ContentType = "text/plain";
		defaultSessionStartRequest.SerializableDataObject = "Once I caught a fish alive";

		defaultSessionStartRequest.SuccessCallback = (obj) =>
		{
			// The token arrives as a JSON string. Re-serializing it and trimming the quotes yields
			// bare text: a response abc serializes to "abc" and is passed on as abc.
			string jsonString = Json.Serialize(obj).Trim(new[] { '"' });
			sessionStartedCallback(jsonString);
		};
		defaultSessionStartRequest.FailureCallback = (error, response) => { Debug.LogError("Failed to create session on Canvas."); };

		InstantBackendRequest(defaultSessionStartRequest);
	}

	public void CheckCanvasSessionIsStillValid(Action sessionValidCallback, Action sessionInvalidCallback)
	{
		// Perform Request 
		JsonServiceRequest defaultSessionValidRequest = new JsonServiceRequest(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL(), BackendRequestUtil.BuildRequestString(BackendRequestUtil.RequestType.CheckCanvasSession), HttpMethod.GET, true, ServicesConfig.ApplicationName);
		defaultSessionValidRequest.RequiresLogin = false;

		defaultSessionValidRequest.SuccessCallback = (obj) =>
		{
			Debug.LogFormat("<color=orange>Session is still valid</color>");
			sessionValidCallback();
		};
		defaultSessionValidRequest.FailureCallback = (error, response) =>
		{
			// Only 409 counts as an invalid session; any other error calls neither callback.
			if (error == ServiceReturnError.Conflict)
			{
				sessionInvalidCallback();
			}
		};

		InstantBackendRequest(defaultSessionValidRequest);
	}

	/**********************	Guaranteed Delivery *******************/

	private void GuaranteedDeliverySuccess(object notNeeded)
	{
		// Peek comes before Dequeue so the observer receives the request that just succeeded.
		onQueuedRequestProcessedDelegate(_queuedRequests.Peek(), true);

		_queuedRequests.Dequeue();
		_processingRequestQueue = false;
		_cooldown = _baseCooldown;

		// Completion callbacks fire only when this success leaves nothing queued or in flight.
		if (!HasPendingRequests())
		{
			foreach (var action in _allRequestsCompletedCallbacks)
			{
				action();
			}
			_allRequestsCompletedCallbacks.Clear();
		}
	}

	private void GuaranteedDeliveryFailure(ServiceReturnError error, Response response)
	{
		BaseServiceRequest request = _queuedRequests.Peek();

		// The handlers are detached so the next PumpQueue attempt can attach them again without
		// them running twice.
		request.SuccessCallback -= GuaranteedDeliverySuccess;
		request.FailureCallback -= GuaranteedDeliveryFailure;

		if (error == ServiceReturnError.Unauthorized)
		{
			// A 401 means the session token is no longer known, so identity registration runs again
			// and its outcome is ignored. The retry picks up any new token through SetIdentitySession.
			LoginManager.Instance.HasCompletedIdentityRegistration = false;
			RegisterWithIdentity(() => { }, () => { }, () => { });
		}

		// The request stays at the head for a retry. Dividing by 0.75 multiplies the delay by 4/3,
		// giving 0.5, 0.67, 0.89 seconds and so on, and the fifteenth consecutive failure reaches
		// the 30-second cap.
		_processingRequestQueue = false;
		_cooldown /= 0.75f;
		_cooldown = Mathf.Clamp(_cooldown, _baseCooldown, 30f);
	}

	IEnumerator PumpQueue()
	{
		while (true)
		{
			// Only one request is in flight at a time. It is peeked, not dequeued, so it stays
			// first until GuaranteedDeliverySuccess removes it.
			if (IsLoggedIn && _queuedRequests.Count > 0 && !_processingRequestQueue)
			{
				_processingRequestQueue = true;
				BaseServiceRequest serviceRequest = _queuedRequests.Peek();

				BackendRequestUtil.SetIdentitySession(serviceRequest);

				serviceRequest.SuccessCallback += GuaranteedDeliverySuccess;
				serviceRequest.FailureCallback += GuaranteedDeliveryFailure;

				serviceRequest.Request();
			}
			// _cooldown is read on every pass, so changes made by the callbacks apply to the next
			// wait.
			yield return new WaitForSeconds(_cooldown);
		}
	}

	/// <summary>
	/// Drops the head request. The failure handler first detaches its callbacks and raises the
	/// cooldown, and ServerNotFound avoids the re-registration that Unauthorized would start.
	/// Completion callbacks are not run here.
	/// </summary>
	public void DebugDequeue()
	{
		if (_queuedRequests.Count == 0) return;

		GuaranteedDeliveryFailure(ServiceReturnError.ServerNotFound, null);
		_queuedRequests.Dequeue();
		_processingRequestQueue = false;
	}

	/// <summary>
	/// Runs the callback now if the queue is idle; otherwise it waits for a queued success that
	/// leaves nothing pending, and queue failures never run it.
	/// </summary>
	public void CallbackOnceAllRequestsProcessed(Action callback)
	{
		if (!HasPendingRequests())
		{
			callback();
		}
		else
		{
			_allRequestsCompletedCallbacks.Add(callback);
		}
	}

	/// <summary>
	/// Builds the registration body: device (deviceID, deviceType), clientVersion and isDebug set
	/// to false.
	/// </summary>
	Dictionary<string, object> CreateUniqueRegistrationData()
	{
		Dictionary<string, object> bodyDict = new Dictionary<string, object>();

		Dictionary<string, object> identityDeviceInformationDict = new Dictionary<string, object>();

		identityDeviceInformationDict["deviceID"] = DeviceManager.GenerateUniqueDeviceIdentifier();
		identityDeviceInformationDict["deviceType"] = DeviceManager.GenerateUniqueDeviceType();

		bodyDict["device"] = identityDeviceInformationDict;

		bodyDict["clientVersion"] = SelfInstantiatingSingletonBehaviour<VersionNumber>.Instance.VersionInfo.FriendlyVersion;
		bodyDict["isDebug"] = false;

		return bodyDict;
	}

	/* User tagging. pwetty pwease only use when absolutely necessary.
	 * Examples of currently plausible tag use-cases:
	 * - pushed to test group
	 * - advertising tag
	 * - has completed tutorial but not made an IAP */
	public void SetUserTag(string category, string value, DateTime expiry = default(DateTime))
	{
		// Posts one category/value tag to the identity server, with an access-token header and the
		// session token sent as a cookie.
		var req = new ServiceRequest(
			SelfInstantiatingSingleton<ServicesConfig>.Instance.GetIdentityServerURL(),
			BackendRequestUtil.BuildRequestString(
				BackendRequestUtil.RequestType.IdentityTags
			),
			HttpMethod.POST,
			false,
			ServicesConfig.ApplicationName);
		
		Dictionary<string, string> tagMapping = new Dictionary<string, string>();
		tagMapping.Add(category, value);
		Dictionary<string, object> body = new Dictionary<string, object>();
		// The default DateTime means no expiry, so expiryDate is left out; otherwise only the date
		// part is sent, formatted yyyy-MM-dd.
		if(expiry != default(DateTime))
		{
			var expiryString = expiry.ToString("yyyy-MM-dd");
			body.Add("expiryDate", expiryString);
		}
		body.Add("mapping", tagMapping);

		req.RequiresLogin = false;
		req.AddHeader("X-Access-Token", SelfInstantiatingSingleton<ServicesConfig>.Instance.GetTaggingAccessToken());
		req.AddHeader("Cookie", "sessionAuth=" + PlayerData.Instance.IdentityGameSessionToken);
		req.SerializableDataObject = body;

		// InstantBackendRequest also adds the identitySessionToken header.
		InstantBackendRequest(req);
	}
}
