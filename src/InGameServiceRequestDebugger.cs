/*
 * Tracks service requests reported through three static events on BaseServiceRequest and shows
 * them in a draggable IMGUI window opened by a command handler. Each request moves from queued to
 * in progress to success or failure. Ids are kept in arrival order in _serviceRequests, with
 * per-id state in a dictionary. Clicking a row expands its headers and bodies, and the window can
 * clear everything or show the shared cookie collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Opencoding.CommandHandlerSystem;
using UnityEngine;

public class InGameServiceRequestDebugger : DependableSingleton<InGameServiceRequestDebugger> {
    private enum State {
        QUEUED,
        IN_PROGRESS,
        FAILURE,
        SUCCESS
    }

    /// <summary>
    /// Filled in stages: the constructor sets QUEUED, OnServiceRequest adds the request body, and
    /// OnServiceResponse adds the status code and response body.
    /// </summary>
    private class RequestState {
        public State _State;
        public byte[] _RequestData;
        public byte[] _ResponseData;
        public HttpStatusCode _HttpStatusCode;
        public BaseServiceRequest _ServiceRequest;

        public RequestState(BaseServiceRequest serviceRequest) {
            _ServiceRequest = serviceRequest;
            _State = InGameServiceRequestDebugger.State.QUEUED;
        }
    }

    private const int WINDOW_WIDTH = 500;
    private const int WINDOW_HEIGHT = 600;

    private GUIStyle _boldLabelStyle;
    /// <summary>
    /// Null until the first enabled OnGUI. After that it holds the rect returned by
    /// GUILayout.Window, so a dragged position persists between frames.
    /// </summary>
    private Rect? _position;
    private Vector2 _listScrollPosition = new Vector2();
    private GUIStyle _widowBackgroundStyle;
    /// <summary>
    /// DrawServiceRequest indexes this dictionary directly, so each id in _serviceRequests must
    /// also have an entry here. An id queued twice is added to the list twice but has one entry
    /// here.
    /// </summary>
    private Dictionary<int, RequestState> _serviceRequestState = new Dictionary<int, RequestState>();
    private List<int> _serviceRequests = new List<int>();
    /// <summary>
    /// Ids whose detail section is open. DrawServiceRequest toggles them, and Clear empties the
    /// set.
    /// </summary>
    private HashSet<int> _expandedServiceRequests = new HashSet<int>();
    private GUIStyle _detailLabelStyle;
    private bool _showCookies;

    public bool Enabled {
        get;
        private set;
    }

    /// <summary>
    /// Registers this object's [CommandHandler] methods, such as ShowServiceRequests, and then
    /// hooks the three request events before calling Ready.
    /// </summary>
    protected override void Awake() {
        base.Awake();

        CommandHandlers.RegisterCommandHandlers(this);
        BaseServiceRequest._OnServiceRequestQueued += OnServiceRequestQueued;
        BaseServiceRequest._OnServiceRequest += OnServiceRequest;
        BaseServiceRequest._OnServiceResponse += OnServiceResponse;

        Ready();
    }

    private void OnServiceRequestQueued(int serviceRequestId, BaseServiceRequest serviceRequest) {
        _serviceRequests.Add(serviceRequestId);
        _serviceRequestState[serviceRequestId] = new RequestState(serviceRequest);
    }
    
    /// <summary>
    /// Covers requests that were never queued: an unknown id is registered here so its row still
    /// appears. In either case the body is stored and the state becomes IN_PROGRESS.
    /// </summary>
    private void OnServiceRequest(int serviceRequestId, BaseServiceRequest serviceRequest, byte[] requestData) {
        RequestState state = null;

        if (!_serviceRequestState.TryGetValue(serviceRequestId, out state)) {
            _serviceRequests.Add(serviceRequestId);
            state = new RequestState(serviceRequest);
            _serviceRequestState[serviceRequestId] = state;

        }

        state._RequestData = requestData;
        state._State = State.IN_PROGRESS;
    }
    
    [CommandHandler]
    private void ShowServiceRequests() {
        Enabled = true;
    }
    
    /// <summary>
    /// Ignores ids that are not tracked, for example after Clear. Only 200, 201, 202 and 204 count
    /// as success; any other code, including another 2xx such as 206, marks FAILURE.
    /// </summary>
    private void OnServiceResponse(int serviceRequestId, HttpStatusCode httpStatusCode, byte[] responseData) {
        RequestState state;
        if (!_serviceRequestState.TryGetValue(serviceRequestId, out state)) {
            return;
        }
        state._HttpStatusCode = httpStatusCode;
        state._ResponseData = responseData;

        if (httpStatusCode == HttpStatusCode.OK
            || httpStatusCode == HttpStatusCode.NoContent
            || httpStatusCode == HttpStatusCode.Accepted
            || httpStatusCode == HttpStatusCode.Created) {
            state._State = State.SUCCESS;
        } else {
            state._State = State.FAILURE;
        }
    }
    
    private void OnGUI() {
        if (!Enabled) {
            return;
        }
        
        // Integer division centres a 500 by 500 window. For example, on a 1920x1080 screen it
        // opens at (710, 290).
        if (_position == null) {
            _position = new Rect(Screen.width / 2 - 250, Screen.height / 2 - 250, WINDOW_WIDTH, 500);
        }

        CreateStyles();

        // Id 101 identifies this window to IMGUI from frame to frame. WindowGUI draws its
        // contents, and the returned rect carries any drag.
        _position = GUILayout.Window(101, _position.Value, WindowGUI, "Service Requests", _widowBackgroundStyle);
    }
    
    /// <summary>
    /// Runs only once, because a non-null _boldLabelStyle means every style has already been built.
    /// It must be called from OnGUI, since GUI.skin is only usable there.
    /// </summary>
    private void CreateStyles() {
        if (_boldLabelStyle != null) {
            return;
        }
        
        _boldLabelStyle = new GUIStyle(GUI.skin.label) {
            fontStyle = FontStyle.Bold
        };

        _widowBackgroundStyle = new GUIStyle(GUI.skin.window) {
            normal = {
                background = UIUtilities.CreateTexture(1, 1, new Color(0.15f, 0.15f, 0.15f, 0.9f))
            }
        };

        // Copies the 1x1 dark translucent texture into every state, and normal's text colour into
        // hover and onHover, so the window looks the same whether it is hovered, focused or
        // active.
        _widowBackgroundStyle.active.background = _widowBackgroundStyle.normal.background;
        _widowBackgroundStyle.focused.background = _widowBackgroundStyle.normal.background;
        _widowBackgroundStyle.hover.background = _widowBackgroundStyle.normal.background;
        _widowBackgroundStyle.hover.textColor = _widowBackgroundStyle.normal.textColor;
        _widowBackgroundStyle.onActive.background = _widowBackgroundStyle.normal.background;
        _widowBackgroundStyle.onFocused.background = _widowBackgroundStyle.normal.background;
        _widowBackgroundStyle.onHover.background = _widowBackgroundStyle.normal.background;
        _widowBackgroundStyle.onHover.textColor = _widowBackgroundStyle.normal.textColor;
        _widowBackgroundStyle.onNormal.background = _widowBackgroundStyle.normal.background;

        _detailLabelStyle = new GUIStyle(GUI.skin.label) {
            margin = new RectOffset()
        };
    }

    private void WindowGUI(int id) {
        // Only the top 20 pixels drag the window; the 10000 width simply spans the whole title
        // strip.
        GUI.DragWindow(new Rect(0f, 0f, 10000f, 20f));

        GUILayout.BeginVertical();

        GUILayout.BeginHorizontal();
        if (GUILayout.Button("Clear")) {
            _serviceRequests.Clear();
            _expandedServiceRequests.Clear();
            _serviceRequestState.Clear();
        }

        GUILayout.FlexibleSpace();

        if (GUILayout.Button("Close")) {
            Enabled = false;
        }
        GUILayout.EndHorizontal();
        
        _listScrollPosition = GUILayout.BeginScrollView(_listScrollPosition);
        GUILayout.BeginVertical();
        foreach (var requestId in _serviceRequests.FastReverse()) {
            DrawServiceRequest(requestId);
        }
        GUILayout.EndVertical();
        GUILayout.EndScrollView();

        GUILayout.BeginVertical("Box");
        // Counts cookies across every key by flattening each key's value collection.
        GUILayout.Label("Cookies (" + BaseServiceRequest.Cookies.SelectMany(x => x.Value).Count() + ")", _boldLabelStyle);
        GUILayout.EndVertical();
        
        // A MouseDown inside the Cookies box toggles the list. The list itself is drawn only for
        // other event types, which include the layout and repaint passes.
        if (Event.current.type == EventType.MouseDown) {
            var rect = GUILayoutUtility.GetLastRect();
            if (rect.Contains(Event.current.mousePosition)) {
                _showCookies = !_showCookies;
            }
        } else {
            if (_showCookies) {
                if (BaseServiceRequest.Cookies.Count > 0) {
                    foreach (var column in BaseServiceRequest.Cookies) {
                        GUILayout.Label(column.Key, _boldLabelStyle);
                        foreach (var cookie in column.Value) {
                            GUILayout.Label("   " + cookie.Name + " = " + cookie.Value);
                        }
                    }
                } else {
                    GUILayout.Label("None");
                }
            }
            
        }
        
        GUILayout.EndVertical();
    }

    private void DrawServiceRequest(int requestId) {
        // Colour follows state: cyan for queued, yellow for in progress, red or green once a
        // response arrives. The last two are prefixed with the numeric status, for example "[404]
        // " followed by the host and path.
        var requestState = _serviceRequestState[requestId];
        var uri = requestState._ServiceRequest.ServiceHostUri + requestState._ServiceRequest.Uri;
        string label = "";

        if (requestState._State == State.QUEUED) {
            GUI.color = Color.cyan;
            label = uri;
        } else if (requestState._State == State.IN_PROGRESS) {
            GUI.color = Color.yellow;
            label = uri;
        } else if (requestState._State == State.FAILURE) {
            GUI.color = Color.red;
            label = string.Format("[{0}] {1}", (int)requestState._HttpStatusCode, uri);
        } else if (requestState._State == State.SUCCESS) {
            GUI.color = Color.green;
            label = string.Format("[{0}] {1}", (int)requestState._HttpStatusCode, uri);
        }

        GUILayout.Label(label, _boldLabelStyle);
        // Reset so the state colour does not carry into later rows and the rest of the window.
        GUI.color = Color.white;

        // Toggle on MouseDown, but draw the details from the state read before the toggle on
        // every event, so later rows keep the rects computed in the layout pass.
        bool wasExpanded = _expandedServiceRequests.Contains(requestId);
        if (Event.current.type == EventType.MouseDown) {
            var rect = GUILayoutUtility.GetLastRect();
            if (rect.Contains(Event.current.mousePosition)) {
                if (_expandedServiceRequests.Contains(requestId)) {
                    _expandedServiceRequests.Remove(requestId);
                } else {
                    _expandedServiceRequests.Add(requestId);
                }
            }
        }
        if (wasExpanded) {
            DrawServiceRequestDetails(requestId);
        }
    }

    /// <summary>
    /// Shows the sent headers when present, then the request and response bodies decoded as UTF-8,
    /// leaving out null or empty bodies. The status line always appears; it prints the enum name
    /// and shows 0 before any response.
    /// </summary>
    private void DrawServiceRequestDetails(int requestId) {
        GUILayout.BeginVertical();
        GUILayout.Label("Request", "Box", GUILayout.ExpandWidth(true));
        var request = _serviceRequestState[requestId];
        var httpHeaders = request._ServiceRequest.SentHeaders;
        if (httpHeaders != null) {
            foreach (var pair in request._ServiceRequest.SentHeaders) {
                GUILayout.Label(pair.Key + ": " + pair.Value, _detailLabelStyle);
            }
        }
        
        if (request._RequestData != null && request._RequestData.Length > 0) {
            GUILayout.Label("Request Data: " + Encoding.UTF8.GetString(request._RequestData), _detailLabelStyle);
        }
        
        GUILayout.Label("Response", "Box", GUILayout.ExpandWidth(true));
        GUILayout.Label("Status Code: " + request._HttpStatusCode, _detailLabelStyle);
        if (request._ResponseData != null) {
            if (request._ResponseData.Length > 0) {
                GUILayout.Label("Response Data: " + Encoding.UTF8.GetString(request._ResponseData), _detailLabelStyle);
            }
        }

        GUILayout.EndVertical();
    }
}
