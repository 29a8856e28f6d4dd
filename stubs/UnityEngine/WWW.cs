// Stand-in for the Unity engine's WWW and WWWForm (engine not available here): local files from disk, http through HttpClient.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {

    public sealed class WWW : IDisposable {
        static readonly HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        volatile bool _isDone;
        byte[] _bytes = new byte[0];
        string _error;
        Dictionary<string, string> _responseHeaders = new Dictionary<string, string>();
        Texture2D _texture;

        public string url { get; private set; }
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;

        public WWW(string url) : this(url, (byte[])null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
            this.url = url;
            string path = LocalPath(url);
            if (path != null) { ReadFile(path); return; }
            Task.Run(() => Fetch(url, postData, headers));
        }

        // Local path for file://, jar:file:// and plain paths; null for http(s).
        static string LocalPath(string url) {
            if (url == null) return "";
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return null;
            string p = url;
            if (p.StartsWith("jar:", StringComparison.OrdinalIgnoreCase)) p = p.Substring(4);
            if (p.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) p = Uri.UnescapeDataString(p.Substring(7));
            int bang = p.IndexOf("!/", StringComparison.Ordinal);
            if (bang >= 0) p = p.Substring(bang + 2);
            return p;
        }

        void ReadFile(string path) {
            try {
                _bytes = File.ReadAllBytes(path);
                _responseHeaders["CONTENT-LENGTH"] = _bytes.Length.ToString();
            } catch (Exception) {
                _error = "Couldn't open file " + path;
            }
            _isDone = true;
        }

        async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers) {
            PlayerHost.NetworkBegin();
            try {
                using (HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url)) {
                    string contentType = null;
                    if (headers != null) {
                        foreach (KeyValuePair<string, string> h in headers) {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                            else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                    if (postData != null) {
                        req.Content = new ByteArrayContent(postData);
                        req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? "application/x-www-form-urlencoded");
                    }
                    using (HttpResponseMessage resp = await _http.SendAsync(req).ConfigureAwait(false)) {
                        byte[] body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        Dictionary<string, string> hs = new Dictionary<string, string>();
                        hs["STATUS"] = "HTTP/" + resp.Version + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers.Concat(resp.Content.Headers)) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                        _responseHeaders = hs;
                        _bytes = body;
                        if (!resp.IsSuccessStatusCode) _error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                    }
                }
            } catch (Exception e) {
                Exception inner = e.InnerException ?? e;
                _error = inner.Message;
            }
            _isDone = true;
            PlayerHost.NetworkEnd();
        }

        public bool isDone { get { return _isDone; } }
        /// <summary>
        /// Jumps from 0 to 1 on completion, unlike Unity, which reports fractional progress during
        /// the transfer.
        /// </summary>
        public float progress { get { return _isDone ? 1f : 0f; } }
        public float uploadProgress { get { return _isDone ? 1f : 0f; } }
        public int bytesDownloaded { get { return _isDone ? _bytes.Length : 0; } }
        public string error { get { return _isDone ? _error : null; } }
        public byte[] bytes { get { return _isDone ? _bytes : new byte[0]; } }
        public string text { get { return _isDone ? TextAsset.DecodeText(_bytes) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return _responseHeaders; } }
        /// <summary>
        /// Always null here, unlike Unity, which builds the bundle from the downloaded bytes.
        /// </summary>
        public AssetBundle assetBundle { get { return null; } }
        /// <summary>
        /// A fresh clip carrying only a name taken from the URL, made on each read, unlike Unity,
        /// which decodes the downloaded audio.
        /// </summary>
        public AudioClip audioClip { get { return new AudioClip { name = Path.GetFileNameWithoutExtension(url ?? "") }; } }

        // No image codec here: a blank texture stands in for the downloaded picture.
        public Texture2D texture { get { if (_texture == null) _texture = new Texture2D(4, 4) { name = Path.GetFileName(url ?? "") }; return _texture; } }
        public Texture2D textureNonReadable { get { return texture; } }
        /// <summary>
        /// Empty body: the texture is left as it is, unlike Unity, which loads the downloaded image
        /// into it.
        /// </summary>
        public void LoadImageIntoTexture(Texture2D tex) { }

        /// <summary>
        /// Does nothing, unlike Unity, where Dispose aborts a request still in progress.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        /// <summary>
        /// The encoding argument is ignored; every call escapes as UTF-8.
        /// </summary>
        public static string EscapeURL(string s, Encoding e) { return s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+"); }
        public static string UnEscapeURL(string s) { return s == null ? null : Uri.UnescapeDataString(s.Replace("+", " ")); }
        public static string UnEscapeURL(string s, Encoding e) { return UnEscapeURL(s); }

        /// <summary>
        /// Version and CRC are ignored and nothing is cached, unlike Unity, which reuses a cached
        /// copy of the same version.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url); }
    }

    public sealed class WWWForm {
        List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        List<Tuple<string, byte[], string, string>> _files = new List<Tuple<string, byte[], string, string>>();
        string _boundary = "----form" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, "file.dat", "application/octet-stream"); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, "application/octet-stream"); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType) { _files.Add(Tuple.Create(fieldName, contents, fileName, mimeType)); }

        public Dictionary<string, string> headers {
            get {
                return new Dictionary<string, string> {
                    { "Content-Type", _files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + _boundary + "\"" }
                };
            }
        }

        public byte[] data {
            get {
                if (_files.Count == 0) {
                    return Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value))));
                }
                MemoryStream ms = new MemoryStream();
                Action<string> w = s => { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
                foreach (KeyValuePair<string, string> f in _fields) {
                    w("--" + _boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value + "\r\n");
                }
                foreach (Tuple<string, byte[], string, string> f in _files) {
                    w("--" + _boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\nContent-Type: " + f.Item4 + "\r\n\r\n");
                    ms.Write(f.Item2, 0, f.Item2.Length);
                    w("\r\n");
                }
                w("--" + _boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
