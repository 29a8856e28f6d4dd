// Stand-in for the game's HTTP layer "SchizoWeb" (library not available here): sends through HttpClient.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SchizoWeb {
    /// <summary>
    /// What came back: status, headers and body, or the transport error in Exception (then Status
    /// is 0 and Body empty).
    /// </summary>
    public class Response {
        public HttpStatusCode Status { get; internal set; }
        public string Body { get; internal set; } = string.Empty;
        // object values so it can be handed to code that also takes parsed JSON dictionaries.
        public Dictionary<string, object> Headers { get; internal set; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public Exception Exception { get; internal set; }

        public bool HasError() {
            return Exception != null;
        }
    }

    public static class WebClientFactory {
        /// <summary>
        /// method is the caller's own HTTP method enum (GET, POST, PUT, DELETE); its name is used.
        /// </summary>
        public static WebRequestClient CreateWebClient(object method, string uri, Dictionary<string, string> headers, byte[] body) {
            return new WebRequestClient(method.ToString(), uri, headers, body);
        }
    }

    /// <summary>
    /// One request. Send is a coroutine that yields null each frame until the answer or the
    /// timeout; Response() then holds the result.
    /// </summary>
    public class WebRequestClient {
        private static readonly HttpClient _client = new HttpClient(new SocketsHttpHandler { UseCookies = false, AllowAutoRedirect = false }) { Timeout = Timeout.InfiniteTimeSpan };

        private readonly string _method;
        private readonly string _uri;
        private readonly Dictionary<string, string> _headers;
        private readonly byte[] _body;
        private Response _response;

        public WebRequestClient(string method, string uri, Dictionary<string, string> headers, byte[] body) {
            _method = method.ToUpperInvariant();
            _uri = uri;
            _headers = headers ?? new Dictionary<string, string>();
            _body = body ?? new byte[0];
        }

        public Response Response() {
            return _response;
        }

        public IEnumerator Send(float timeoutSeconds) {
            var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));
            Task<Response> task = SendAsync(cancel.Token);
            while (!task.IsCompleted) {
                yield return null;
            }
            _response = task.Result;
            cancel.Dispose();
        }

        private async Task<Response> SendAsync(CancellationToken cancel) {
            var response = new Response();
            UnityEngine.PlayerHost.NetworkBegin();
            try {
                var request = new HttpRequestMessage(new System.Net.Http.HttpMethod(_method), _uri);
                if (_method != "GET" || _body.Length > 0) {
                    request.Content = new ByteArrayContent(_body);
                }
                foreach (var header in _headers) {
                    if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) {
                        if (request.Content == null) request.Content = new ByteArrayContent(_body);
                        request.Content.Headers.Remove(header.Key);
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    } else {
                        request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using (HttpResponseMessage answer = await _client.SendAsync(request, cancel)) {
                    response.Status = answer.StatusCode;
                    foreach (var header in answer.Headers) {
                        response.Headers[header.Key] = string.Join(", ", header.Value);
                    }
                    foreach (var header in answer.Content.Headers) {
                        response.Headers[header.Key] = string.Join(", ", header.Value);
                    }
                    byte[] bytes = await answer.Content.ReadAsByteArrayAsync(cancel);
                    response.Body = Encoding.UTF8.GetString(bytes);
                }
            } catch (OperationCanceledException) {
                response.Exception = new TimeoutException("Request timed out: " + _method + " " + _uri);
            } catch (Exception e) {
                response.Exception = e;
            } finally {
                UnityEngine.PlayerHost.NetworkEnd();
            }
            return response;
        }
    }
}
