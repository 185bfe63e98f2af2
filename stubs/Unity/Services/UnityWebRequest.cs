// Stand-in for the Unity engine: UnityWebRequest, real HTTP through one shared HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// Sends each request once through one shared HttpClient on a background task, after rewriting
    /// its URL by UrlMap. Finish stores the text, error and result, then raises the finished flag
    /// that the main thread reads. Every request times out after a fixed five seconds, unlike
    /// Unity, where the timeout defaults to none and can be set per request. A timeout is reported
    /// as a ConnectionError with "Request timeout".
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        private const int TimeoutSeconds = 5;

        // No proxy: the game's server is mapped to a loopback stand-in, which a proxy from the
        // environment would not reach.
        private static readonly HttpClient _client = new HttpClient(new SocketsHttpHandler { UseProxy = false })
        {
            Timeout = TimeSpan.FromSeconds(TimeoutSeconds),
        };

        private readonly string _url;
        private readonly HttpMethod _method;
        private readonly byte[] _body;
        private readonly string _contentType;
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private UnityWebRequestAsyncOperation _operation;
        private volatile bool _disposed;
        private volatile bool _finished;
        private Task _sending;

        private UnityWebRequest(string url, HttpMethod method, byte[] body, string contentType)
        {
            _url = url;
            _method = method;
            _body = body;
            _contentType = contentType;
            downloadHandler = new DownloadHandler();
        }

        /// <summary>
        /// Stand-in only: a request whose URL starts with a key is sent to the key's value instead
        /// (e.g. https://www.scoreboard.example → http://127.0.0.1:5080). Set from UNITY_URL_MAP
        /// ("from=to;from=to") at start; tests may replace it.
        /// </summary>
        public static Dictionary<string, string> UrlMap { get; set; } = ParseUrlMap(Environment.GetEnvironmentVariable("UNITY_URL_MAP"));

        public Result result { get; private set; } = Result.InProgress;

        public long responseCode { get; private set; }

        public string error { get; private set; }

        public DownloadHandler downloadHandler { get; }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, HttpMethod.Get, null, null);
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            return new UnityWebRequest(uri, HttpMethod.Post, Encoding.UTF8.GetBytes(postData ?? ""), contentType);
        }

        /// <summary>Starts the request; the operation's isDone turns true once the answer (or failure) is in.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null)
            {
                throw new InvalidOperationException("UnityWebRequest has already been sent; a request can only be sent once.");
            }
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(UnityWebRequest));
            }
            _operation = new UnityWebRequestAsyncOperation(this);
            _sending = SendAsync();
            return _operation;
        }

        /// <summary>Aborts a request still in flight.</summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _cancel.Cancel();
        }

        /// <summary>Set (last, after result, error and text) on the thread that received the answer.</summary>
        internal bool Finished => _finished;

        /// <summary>Blocks until the answer (or failure) is in; SendAsync catches every failure, so this never throws.</summary>
        internal void WaitForAnswer()
        {
            _sending.Wait();
        }

        internal static string MapUrl(string url)
        {
            Dictionary<string, string> map = UrlMap;
            if (map == null)
            {
                return url;
            }

            string bestFrom = null;
            foreach (string from in map.Keys)
            {
                if (url.StartsWith(from, StringComparison.OrdinalIgnoreCase) && IsBoundary(url, from)
                    && (bestFrom == null || from.Length > bestFrom.Length))
                {
                    bestFrom = from;
                }
            }
            return bestFrom == null ? url : map[bestFrom] + url.Substring(bestFrom.Length);
        }

        // "https://a.example" matches "https://a.example/x" but not "https://a.example.org/x".
        private static bool IsBoundary(string url, string from)
        {
            return url.Length == from.Length || from.EndsWith("/") || "/?#".IndexOf(url[from.Length]) >= 0;
        }

        private static Dictionary<string, string> ParseUrlMap(string setting)
        {
            var map = new Dictionary<string, string>();
            if (string.IsNullOrWhiteSpace(setting))
            {
                return map;
            }
            foreach (string pair in setting.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                int equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    map[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1).Trim();
                }
            }
            return map;
        }

        private async Task SendAsync()
        {
            try
            {
                using (var message = new HttpRequestMessage(_method, MapUrl(_url)))
                {
                    if (_body != null)
                    {
                        message.Content = new ByteArrayContent(_body);
                        if (!string.IsNullOrEmpty(_contentType))
                        {
                            message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(_contentType);
                        }
                    }

                    using (HttpResponseMessage response = await _client.SendAsync(message, _cancel.Token).ConfigureAwait(false))
                    {
                        responseCode = (long)response.StatusCode;
                        string text;
                        try
                        {
                            text = await response.Content.ReadAsStringAsync(_cancel.Token).ConfigureAwait(false);
                        }
                        catch (Exception exception) when (!(exception is OperationCanceledException))
                        {
                            Finish(Result.DataProcessingError, "Data processing error: " + exception.Message, null);
                            return;
                        }

                        if (response.IsSuccessStatusCode)
                        {
                            Finish(Result.Success, null, text);
                        }
                        else
                        {
                            Finish(Result.ProtocolError, $"HTTP/1.1 {responseCode} {response.ReasonPhrase}", text);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, _disposed ? "Request aborted" : "Request timeout", null);
            }
            catch (HttpRequestException exception)
            {
                Finish(Result.ConnectionError, "Cannot connect to destination host: " + exception.Message, null);
            }
            catch (Exception exception)
            {
                Finish(Result.ConnectionError, exception.Message, null);
            }
        }

        private void Finish(Result outcome, string message, string text)
        {
            downloadHandler.text = text ?? "";
            error = message;
            result = outcome;
            _finished = true;
        }
    }
}
