/*
 * Two request types share a base class: ServiceRequest hands the raw response body to its success
 * callback, while JsonServiceRequest first parses it with MiniJSON. Both queue every callback on
 * DefferredCallbackManager, so caller code runs during its Update rather than on the thread that
 * finished the request. CallbackAfterRandomDelay produces a fake reply after a random delay. It
 * uses a System.Timers.Timer whose Elapsed handler runs on a pool thread and therefore also queues
 * its callback.
 */
using UnityEngine;
using System;

public class ServiceRequest : BaseServiceRequest
{
    public ServiceRequest(string serviceHostUri, string uri, HttpMethod method, bool secureRequest, params object[] uriArgs) : base(serviceHostUri, uri, method, secureRequest, uriArgs) { }

    public ServiceRequest(string uri, HttpMethod method, bool secureRequest, params object[] uriArgs) : base(uri, method, secureRequest, uriArgs) { }

    protected override void CallbackAfterRandomDelay()
    {
        Debug.LogError("CallbackAfterRandomDelay");
        // System.Timers.Timer reads this value as milliseconds and throws if it is not above zero,
        // so the delay range must be positive.
        float randomDelay = UnityEngine.Random.Range(_minRandomDelay, _maxRandomDelay);

        System.Timers.Timer delayTimer = new System.Timers.Timer(randomDelay);
        // Fires once; Close in the handler releases the timer after that single tick.
        delayTimer.AutoReset = false;
        delayTimer.Elapsed += (System.Object a, System.Timers.ElapsedEventArgs b) =>
        {
            SingletonBehaviour<DefferredCallbackManager>.Instance.AddCallback(() =>
                {
                    // The fake reply for a plain request is always null.
                    SuccessCallback(null);
                });
            delayTimer.Close();
        };
        delayTimer.Enabled = true;
    }

    protected override bool HasCallback()
    {
        // Parses as (SuccessCallback == null) == false, so it is true when a success callback is
        // set.
        return (SuccessCallback == null == false);
    }
    
    protected override void Success()
    {
        
        try{
            // The body is read before queuing, so the queued action captures the text. An
            // exception while reading is logged as a warning, and neither callback is queued.
            string body = ResponseBody();
            if(SuccessCallback != null)
            {
                SingletonBehaviour<DefferredCallbackManager>.Instance.AddCallback(() => { SuccessCallback(body); });
            }
        }catch(Exception e){
            Debug.LogWarning(e);
        }
    }
    
    public override void Failure(ServiceReturnError returnStatus, SchizoWeb.Response response)
    {
        if(FailureCallback != null)
        {
            SingletonBehaviour<DefferredCallbackManager>.Instance.AddCallback(() => { FailureCallback(returnStatus, response); });
        }
    }
}

public class JsonServiceRequest : BaseServiceRequest
{
    private object _fakeResponseDataObject = null;
    private string _fakeResponseDataString = string.Empty;

    public JsonServiceRequest(string serviceHostUri, string uri, HttpMethod method, bool secureRequest, params object[] uriArgs) : base(serviceHostUri, uri, method, secureRequest, uriArgs) { }

    public JsonServiceRequest(string uri, HttpMethod method, bool secureRequest, params object[] uriArgs) : base(uri, method, secureRequest, uriArgs) { }

    public object FakeResponseDataObject
    {
        get { return _fakeResponseDataObject; }
        set
        {
            // The fake data holds either an object or a string, never both; setting one after the
            // other has been given a value throws.
            if (FakeResponseDataString != string.Empty)
            {
                throw new InvalidOperationException("Attempting to add a data object to a service request which already has a data string");
            }
            else
            {
                _fakeResponseDataObject = value;
            }
        }
    }

    public string FakeResponseDataString
    {
        get { return _fakeResponseDataString; }
        set
        {
            if (object.Equals(FakeResponseDataObject, null) == false)
            {
                throw new InvalidOperationException("Attempting to add a data string to a service request which already has a data object");
            }
            else
            {
                _fakeResponseDataString = value;
            }
        }
    }

    protected override bool HasCallback()
    {
        return (SuccessCallback == null == false);
    }
    
    protected override void Success()
    {
        try{
            string responseBody = ResponseBody();
            object responseObject = null;
            // An empty or null body gives a null response object without calling the parser.
            if(!string.IsNullOrEmpty(responseBody)){
                responseObject = MiniJSON.Json.Deserialize(responseBody);
            }
            
            if(SuccessCallback != null){
                SingletonBehaviour<DefferredCallbackManager>.Instance.AddCallback(() => { SuccessCallback(responseObject); });
            }
        }catch(Exception e){
            Debug.LogWarning(e);
        }
    }
    
    public override void Failure(ServiceReturnError returnStatus, SchizoWeb.Response response)
    {
        if(FailureCallback != null)
        {
            SingletonBehaviour<DefferredCallbackManager>.Instance.AddCallback(() => { FailureCallback(returnStatus, response); });
        }
    }

    protected override void CallbackAfterRandomDelay()
    {
        object Response;
        // The object wins over the string. Because the string starts as string.Empty, the string
        // branch runs whenever no object is set; the throw is reached only if the string was set
        // to null.
        if (FakeResponseDataObject != null)
        {
            Response = FakeResponseDataObject;
        }
        else if (FakeResponseDataString != null)
        {
            // Parsed once, before the timer starts, so the delayed callback receives this same
            // object.
            Response = MiniJSON.Json.Deserialize(FakeResponseDataString);
        }
        else
        {
            throw new System.InvalidOperationException("No offline data supplied when initiating fake offline service response");
        }

        float randomDelay = UnityEngine.Random.Range(_minRandomDelay, _maxRandomDelay);

        System.Timers.Timer delayTimer = new System.Timers.Timer(randomDelay);
        delayTimer.AutoReset = false;
        delayTimer.Elapsed += (System.Object a, System.Timers.ElapsedEventArgs b) =>
        {
            SingletonBehaviour<DefferredCallbackManager>.Instance.AddCallback(() =>
                {
                    SuccessCallback(Response);
                });
            delayTimer.Close();
        };
        delayTimer.Enabled = true;
    }
}
