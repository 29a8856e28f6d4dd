/*
 * Base class for HTTP service requests. A subclass fixes the endpoint and callbacks, then
 * Request() checks login, spoof data and reachability before starting a coroutine on
 * DefferredCallbackManager. The coroutine builds the headers (Accept, custom headers, Basic auth,
 * stored cookies, content type) and writes a JSON, binary or multipart body. It can add a SHA-1
 * Validation-Hash, then sends the request and passes the status to the subclass's Success or
 * Failure. Requests that share a Queue name run one at a time through a static map of queues, and
 * each finished request starts the next. Cookies are shared statically per host, and only
 * replacing the whole set through SetCookies fires CookiesModified.
 */
using JsonFx.Json;
using SchizoWeb;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using UnityEngine;

public abstract class BaseServiceRequest {
    
    // A static integer for tracking how many requests have ever been made, used as the unique id of each request
    private static int _requestCount = 0;

    // The request ID of this instance
    private int _requestId;

    /// <summary>
    /// Set to true by the constructor; while true, Request() throws unless LoginManager reports
    /// that the player is logged in.
    /// </summary>
    public bool RequiresLogin { get; set; }

    /// <summary>
    /// Debug callback to handlers, keeping track of the request id
    /// </summary>
    public static Action<int, BaseServiceRequest> _OnServiceRequestQueued = (a, b) => { };
    /// <summary>
    /// These hooks start as no-op lambdas, so they can be invoked without a null check.
    /// InternalRequest calls _OnServiceRequest with the final body bytes, and
    /// ChooseCallbackFromStatusCode calls _OnServiceResponse with the UTF-8 bytes of the response
    /// body.
    /// </summary>
    public static Action<int, BaseServiceRequest, byte[]> _OnServiceRequest = (a, b, c) => { };
    public static Action<int, HttpStatusCode, byte[]> _OnServiceResponse = (a, b, c) => { };

    /// <summary>
    /// Holds one FIFO per Queue name. A name has an entry only while requests under it are pending
    /// or running, and the head of the queue is the request currently in flight.
    /// </summary>
    private static readonly Dictionary<string, Queue<BaseServiceRequest>> _requestQueues = new Dictionary<string, Queue<BaseServiceRequest>>();
    /// <summary>
    /// Lists of cookies keyed by host name (see GetCookieKey). Changing an inner list does not
    /// raise CookiesModified; only assigning a new dictionary through SetCookies does.
    /// </summary>
    private static Dictionary<string, List<Cookie>> _cookies = new Dictionary<string, List<Cookie>>();
    public static Dictionary<string, List<Cookie>> Cookies { get { return _cookies; } private set { _cookies = value; CookiesModified(); } }

    public static event Action CookiesModified = () => { };

    public static void SetCookies(Dictionary<string,List<Cookie>> cookies) {
        Cookies = cookies;
    }
    
    protected float _minRandomDelay = 1f;
    protected float _maxRandomDelay = 3.0f;
    
    public string Uri { get; private set; }
    public string ServiceHostUri { get; private set; }
    private HttpMethod _method;
    public HttpMethod HttpMethod { get { return _method; } private set { _method = value; } }
    private readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
    private Dictionary<string, string> _sentHeaders;

    public Dictionary<string, string> SentHeaders {
        get {
            return _sentHeaders;
        }
    }

    public KeyValuePair<string, string> BasicAuthorization { get; set; }

    /// <summary>
    /// In milliseconds; InternalRequest divides it by 1000, so the web client gets a 10 second
    /// timeout.
    /// </summary>
    private static readonly int TIME_OUT = 10000;

    private bool _secureRequest;
    private Response _response;
    private MemoryStream _dataStream;
    protected CookieContainer _cookieJar = new CookieContainer();
    private string _dataString = string.Empty;

    public object SerializableDataObject { get; set; }
    public byte[] BinaryData {get; set;}

    public Action<ServiceReturnError, Response> FailureCallback { get; set; }

    protected abstract void CallbackAfterRandomDelay();

    protected abstract bool HasCallback();

    public Action<object> SuccessCallback { get; set; }
    public string Queue { get; set; }
    public string ContentType { get; set; }
    public string AcceptType { get; set; }


    /// <summary>
    /// This is the server that all service requests will go to by default.  One can override this via a constructor param though.
    /// </summary>
    private static string GetDefaultServiceHostUri() {
        return SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL();
    }
    
    /// <summary>
    /// serviceHostUri must end in '/' because the address is built as ServiceHostUri + Uri with
    /// nothing between them. uri is a format string: uri "levels/{0}" with argument 7 gives Uri
    /// "levels/7".
    /// </summary>
    public BaseServiceRequest(string serviceHostUri, string uri, HttpMethod method, bool secureRequest, params object[] uirArgs) {
        _secureRequest = secureRequest;
        RequiresLogin = true;
        SerializableDataObject = null;
        if (!serviceHostUri.EndsWith("/")) {
            throw new InvalidOperationException("Service host URI must end with a slash " + serviceHostUri);
        }
        ServiceHostUri = serviceHostUri;
        Uri = string.Format(uri, uirArgs);
        HttpMethod = method;
    }

    /// <summary>
    /// Works like the main constructor but targets the Match3 server URL from ServicesConfig. The
    /// third argument becomes secureRequest, which adds the Validation-Hash header.
    /// </summary>
    public BaseServiceRequest(string uri, HttpMethod method, bool useAuth, params object[] uriArgs) : this(GetDefaultServiceHostUri(), uri, method, useAuth, uriArgs) {}

	/// <summary>
	/// _response is set only after InternalRequest's send has finished, so before then this
	/// dereferences null.
	/// </summary>
	protected string ResponseBody() {
		return _response.Body;
	}

    public void AddHeader(string name, string value) {
        _headers[name] = value;
    }

    /// <summary>
    /// Keeps only the host, so every scheme, port and path on one host shares one cookie list. uri
    /// must be absolute, or the Uri constructor throws.
    /// </summary>
    private static string GetCookieKey(string uri) {
        var targetUri = new Uri(uri);
        return targetUri.Host;
    }

    /// <summary>
    /// Looks the cookie up under the host of the default Match3 server URL.
    /// </summary>
    public static Cookie TryGetCookie(string name) {
        string key = GetCookieKey(SelfInstantiatingSingleton<ServicesConfig>.Instance.GetMatch3ServerURL());
        return TryGetCookie(name, key);
    }

    public static Cookie TryGetCookie(string name, string domain) {
        // Returns null when the host has no list or no cookie of that name. If names repeat, the
        // first cookie in the list wins.
        Cookie result = (Cookies.ContainsKey(domain)) ? Cookies[domain].FirstOrDefault(cookie => cookie.Name == name) : null;
        return result;
    }

    /// <summary>
    /// Checks run in this order: login, non-empty Uri, spoof data, then reachability. A spoofed URI
    /// never touches the network; it only fires the subclass's delayed callback, if the subclass
    /// has one. When there is no network, Failure gets ServiceReturnError.Offline and a null
    /// response.
    /// </summary>
    public virtual void Request() {
        if (RequiresLogin && !SingletonBehaviour<LoginManager>.Instance.IsLoggedIn) {
			throw new InvalidOperationException(string.Format("Trying to send backend request when not logged in: {0}", Uri));
		}

        if (Uri == string.Empty) {
            throw new InvalidOperationException("Created a service request without a valid Uri");
        }

        if (SelfInstantiatingSingleton<ServicesConfig>.Instance.ShouldUseSpoofDataForURI(Uri)) {
            if (HasCallback()) {
                CallbackAfterRandomDelay();
            }
			//else we don't care about calling our callbacks
            return;
        }

        if (Application.internetReachability == NetworkReachability.NotReachable) {
			Failure (ServiceReturnError.Offline, null);
			return;
		}

        // Without a Queue name the request starts at once. With a name it joins that queue and
        // starts only if it is now the head (Count == 1). Otherwise StartNextInQueue of the
        // request ahead of it starts it later.
        var queue = GetQueue();
        if (queue == null) {
            SingletonBehaviour<DefferredCallbackManager>.Instance.StartCoroutine(InternalRequest());
        }
        else {
            queue.Enqueue(this);
            if (queue.Count == 1) {
                SingletonBehaviour<DefferredCallbackManager>.Instance.StartCoroutine(InternalRequest());
            }
        }
    }

	private IEnumerator InternalRequest() {
        // Ids come from a static counter, so they rise in the order requests actually start, not
        // the order they were queued.
        _requestId = _requestCount++;

        // _sentHeaders points at this dictionary before it is filled, so SentHeaders shows the
        // headers as they are built. Entries are added with Dictionary.Add, so a custom header
        // named Accept throws ArgumentException, as does Authorization or Content-Type when this
        // method also sets it.
        var headers = new Dictionary<string, string>();
        _sentHeaders = headers;
        string accept = "*/*";
        if(AcceptType != null && !AcceptType.Equals(string.Empty))
            accept = AcceptType;
        headers.Add("Accept", accept);

        if (_headers != null) {
            foreach (var header in _headers) {
                headers.Add(header.Key, header.Value);
            }
        }

        // if these are still empty strings, we don't need authorization
        if (!string.IsNullOrEmpty(BasicAuthorization.Key) || !string.IsNullOrEmpty(BasicAuthorization.Value))
        {
            // For example, key "user" and value "pw" give "Basic dXNlcjpwdw==", which is the
            // Base64 of "user:pw".
            headers.Add("Authorization", "Basic " + Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(BasicAuthorization.Key + ":" + BasicAuthorization.Value)));
        }

        SetRequestCookies(headers);

        if (!string.IsNullOrEmpty(ContentType)) {
            headers.Add("Content-Type", string.Format(ContentType));
        }


        // Both a data object and BinaryData make a multipart body. Only a data object makes JSON,
        // and only BinaryData sends raw bytes as image/png. Neither leaves the body empty.
        _dataStream = new MemoryStream();
        if (SerializableDataObject != null && BinaryData != null)
        {
            GenerateMultipartRequest(_dataStream, headers);
        }
        else if (SerializableDataObject != null)
        {
            AddJsonByteData(_dataStream);
        }
        else if(BinaryData != null)
        {
            headers.Remove("Content-Type");
            headers.Add("Content-Type", "image/png");
            GenerateImageBinaryRequest(_dataStream);
        }

        string uri = ServiceHostUri + Uri;

        // The hash is computed only after the body and Content-Type are final, because both feed
        // into it. Computing it earlier would hash an empty body.
        if (_secureRequest) {
            headers.Add("Validation-Hash", GenerateAuthHash(uri, headers));
        }

        // ToArray copies the whole stream whatever its Position, so reading the body back for the
        // hash does not change what is sent.
        byte[] body = _dataStream.ToArray();

        _OnServiceRequest(_requestId, this, body);

        var webClient = WebClientFactory.CreateWebClient(_method, uri, headers, body);
        IEnumerator coroutine = webClient.Send(TIME_OUT / 1000f);
        // Drains the send coroutine by hand and yields each of its values, so Unity waits on them
        // while this coroutine keeps control.
        while (coroutine.MoveNext()) {
            yield return coroutine.Current;
        }
        // Transport errors are logged and reported as Offline with no response; otherwise the HTTP
        // status decides. Either way the queue advances afterwards.
        _response = webClient.Response();
        if (!_response.HasError()) {
            ChooseCallbackFromStatusCode(_response.Status, _response);
        } else {
            Debug.LogError("Error in request: " + uri + " -> " + _response.Exception);
            Failure(ServiceReturnError.Offline, null);
        }
        StartNextInQueue();
    }

    private static string GetOr(Dictionary<string, string> dict, string key, string defaultVal) {
        if (dict.ContainsKey(key))
            return dict[key];
        return defaultVal;
    }

    /// <summary>
    /// Generates the validation hash used for authenticating requests on the Auth endpoint of the api
    /// </summary>
    private string GenerateAuthHash(string uri, Dictionary<string, string> headers) {
        // The hashed string is a fixed prefix, then the relative URI, the Accept value, the
        // Content-Type only when there is a body, the player's user id from PlayerData, and
        // finally the body read back as text. The method returns its SHA-1 digest string.
        var hashString = new StringBuilder();
        hashString.Append("HASH_SALT_PLACEHOLDER");
        hashString.Append(URLUtils.GetRelativeURI(uri));
        hashString.Append(GetOr(headers, "Accept", string.Empty));
        if (_dataStream.Length != 0) hashString.Append(GetOr(headers, "Content-Type", string.Empty));
        hashString.Append(SingletonBehaviour<PlayerData>.Instance.FacebookUserId);

        if (_dataStream.Length != 0) {
            // Move the position to the beginning of the memory stream so the stream reader can read the stream properly
            _dataStream.Position = 0;
            var reader = new StreamReader(_dataStream);
            var streamContents = reader.ReadToEnd();

            hashString.Append(streamContents);
        }

        var hashStringValue = hashString.ToString ();
        var hashDigest = HashUtils.GetHashString(hashStringValue, HashUtils.HashType.SHA1);

        return hashDigest;
    }

    /// <summary>
    /// Copies the host's stored cookies into _cookieJar and sends them as a name=value list:
    /// cookies a and b with values 1 and 2 give "a=1; b=2". Nothing is added when the host has no
    /// entry or an empty list.
    /// </summary>
    private void SetRequestCookies(Dictionary<string, string> headers) {
        string key = GetCookieKey(ServiceHostUri);
        if (!Cookies.ContainsKey(key)) return;
        foreach (Cookie netCookie in Cookies[key]) {
            _cookieJar.Add(netCookie);
        }
        if (Cookies[key].Count > 0) {
            string cookieHeader = string.Join("; ", Cookies[key].Select(c => c.Name + "=" + c.Value).ToArray());
            // A Cookie header the caller added keeps its cookies first.
            headers["Cookie"] = headers.ContainsKey("Cookie") ? headers["Cookie"] + "; " + cookieHeader : cookieHeader;
        }
    }

    private void AddJsonByteData(Stream stream) {
        // A string is written unchanged, with no serialization; any other object is serialized
        // with JsonFx. Either way the text is kept in _dataString and written as UTF-8.
        if (SerializableDataObject is string) {
            _dataString = (string)SerializableDataObject;
        }
        else {
            _dataString = JsonWriter.Serialize(SerializableDataObject);
        }

        byte[] jsonBytes = Encoding.UTF8.GetBytes(_dataString);
        stream.Write(jsonBytes, 0, jsonBytes.Length);
    }
    
    private void AddBinaryByteData(Stream stream) {
        stream.Write(BinaryData, 0, BinaryData.Length);
    }
    
    private void GenerateImageBinaryRequest(Stream stream) {
        AddBinaryByteData(stream);
    }

    /// <summary>
    /// Replaces the Content-Type header so it carries the boundary. Then writes two parts in order:
    /// the binary under name "binary", then the JSON under name "json". Each part opens with a
    /// boundary delimiter, and the body ends with the closing delimiter that has a trailing "--".
    /// </summary>
    private void GenerateMultipartRequest(Stream stream, Dictionary<string, string> headers) {
        string boundary = "--MoshiMonstersMobileMultipartPostBoundary";
        headers.Remove("Content-Type");
        headers.Add("Content-Type", "multipart/form-data; boundary=" + boundary);

        byte[] dataStart = Encoding.UTF8.GetBytes("--" + boundary + "\r\n");
        stream.Write(dataStart, 0, dataStart.Length);

        string mime = "Content-Disposition: form-data; name=\"binary\"; filename=\"binarydata\"\r\nContent-Type: application/octet-stream\r\n\r\n";
        byte[] mimeBytes = Encoding.UTF8.GetBytes(mime);
        stream.Write(mimeBytes, 0, mimeBytes.Length);
        AddBinaryByteData(stream);

        dataStart = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
        stream.Write(dataStart, 0, dataStart.Length);

        mime = "Content-Disposition: form-data; name=\"json\"\r\n\r\n";
        mimeBytes = Encoding.UTF8.GetBytes(mime);
        stream.Write(mimeBytes, 0, mimeBytes.Length);

        AddJsonByteData(stream);

        dataStart = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
        stream.Write(dataStart, 0, dataStart.Length);
    }
    
    /// <summary>
    /// Parses a Set-Cookie header into Cookie objects through a throwaway CookieContainer scoped to
    /// cookieKey, so cookieKey must be an absolute URI, not a bare host.
    /// </summary>
    private static CookieCollection GetCookiesFromResponse(string cookieKey, string setCookieHeader) {
        Uri targetUri = new Uri(cookieKey);
        var queryJar = new CookieContainer();
        queryJar.SetCookies(targetUri, setCookieHeader);
        CookieCollection cookies = queryJar.GetCookies(targetUri);
        return cookies;
    }
    
    /// <summary>
    /// Only 200, 201, 202 and 204 count as success. Every other status, including other 2xx codes,
    /// goes to Failure with a mapped error and the response.
    /// </summary>
    private void ChooseCallbackFromStatusCode(HttpStatusCode status, Response response) {
        _OnServiceResponse(_requestId, status, Encoding.UTF8.GetBytes(response.Body));

        if ((int)status == 200 || (int)status == 204 || (int)status == 202 || (int)status == 201) {
            Success();
        } else {
            ServiceReturnError ret = HttpWebResponseToServiceReturnError(status);
            Failure(ret, response);
        }
    }
    
    protected abstract void Success();
    
    public abstract void Failure(ServiceReturnError returnStatus, Response response);

    /// <summary>
    /// Creates and registers the named queue on first use. Returns null when Queue is null or
    /// empty, which means the request is not queued.
    /// </summary>
    private Queue<BaseServiceRequest> GetQueue() {
        if (string.IsNullOrEmpty(Queue)) return null;
        Queue<BaseServiceRequest> queue = null;
        if (!_requestQueues.TryGetValue(Queue, out queue)) {
            queue = new Queue<BaseServiceRequest>();
            _requestQueues[Queue] = queue;
        }
        return queue;
    }

    /// <summary>
    /// Throws unless this request is at the head of its queue. It removes this request, deletes the
    /// queue from the map once it is empty, and otherwise starts the coroutine of the new head.
    /// </summary>
    protected void StartNextInQueue() {
        var queue = GetQueue();
        if (queue == null) return;
        if (queue.Dequeue() != this) throw new InvalidOperationException("A service request finished that wasn't at the head of the queue");
        if (queue.Count == 0) { 
            _requestQueues.Remove(Queue);
            return;
        }
        SingletonBehaviour<DefferredCallbackManager>.Instance.StartCoroutine(queue.Peek().InternalRequest());
    }
    
    public override string ToString() {
        return "JsonServiceRequest: Uri: " + Uri;
    }

    /// <summary>
    /// Maps known failures to ServiceReturnError: 404 and 504 both become ServerNotFound, and any
    /// status not listed becomes Other.
    /// </summary>
    private static ServiceReturnError HttpWebResponseToServiceReturnError(HttpStatusCode status) {
        switch (status) 
        {
            case HttpStatusCode.NotFound:
            case HttpStatusCode.GatewayTimeout:
                return ServiceReturnError.ServerNotFound;
            case HttpStatusCode.InternalServerError:
                return ServiceReturnError.ServerError;
            case HttpStatusCode.Unauthorized:
                return ServiceReturnError.Unauthorized;
            case HttpStatusCode.NotModified:
                return ServiceReturnError.NotModified;
            case HttpStatusCode.BadRequest:
                return ServiceReturnError.BadRequest;
            case HttpStatusCode.Conflict:
                return ServiceReturnError.Conflict;
            case (HttpStatusCode)418: // Used for store receipt validation
                return ServiceReturnError.InvalidReceipt;
            default:
                return ServiceReturnError.Other;
        }
    }
}
