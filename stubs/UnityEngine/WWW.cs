// Stand-in for the Unity engine (UnityEngine): WWW doing real HTTP (GET, POST with headers) on a shared HttpClient.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW
    {
        static readonly HttpClient _http = new HttpClient();

        readonly string _url;
        volatile bool _done;
        string _text = string.Empty, _error;
        byte[] _bytes = new byte[0];

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            _url = url;
            int generation = EngineLoop.RequestStarted();
            Task.Run(() => Run(postData, headers, generation));
        }

        public bool isDone { get { return _done; } }
        public string text { get { return _done ? _text : string.Empty; } }
        public byte[] bytes { get { return _done ? _bytes : new byte[0]; } }
        public string error { get { return _done ? _error : null; } }

        async Task Run(byte[] postData, Dictionary<string, string> headers, int generation)
        {
            try
            {
                using (var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, _url))
                {
                    if (postData != null) request.Content = new ByteArrayContent(postData);
                    foreach (var h in headers ?? new Dictionary<string, string>())
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (request.Content != null) request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                        }
                        else if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                            request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    using (HttpResponseMessage response = await _http.SendAsync(request).ConfigureAwait(false))
                    {
                        _bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                        _text = new UTF8Encoding(false).GetString(_bytes);
                        if (!response.IsSuccessStatusCode) _error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                _error = e.InnerException != null && e is HttpRequestException ? e.Message + " (" + e.InnerException.Message + ")" : e.Message;
            }
            finally
            {
                _done = true;
                EngineLoop.RequestFinished(generation);
            }
        }
    }
}
