// Replacement for BestHTTP: a request sent asynchronously through System.Net.Http.HttpClient, finishing in a BestHTTP state.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public class HTTPRequest
    {
        public Uri Uri { get; }
        public Uri CurrentUri { get; private set; }
        public HTTPMethods MethodType { get; }
        public OnRequestFinishedDelegate Callback { get; set; }
        public HTTPRequestStates State { get; internal set; }
        public Exception Exception { get; private set; }
        public HTTPResponse Response { get; private set; }
        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60), ConnectTimeout = TimeSpan.FromSeconds(20);

        readonly List<KeyValuePair<string, string>> _headers = new List<KeyValuePair<string, string>>();
        readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, HTTPMethods methodType = HTTPMethods.Get, OnRequestFinishedDelegate callback = null)
        {
            Uri = CurrentUri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        public void AddHeader(string name, string value) => _headers.Add(new KeyValuePair<string, string>(name, value));

        // Fields go out as an url-encoded form body, whatever the method.
        public void AddField(string name, string value) => _fields.Add(new KeyValuePair<string, string>(name, value));

        public HTTPRequest Send()
        {
            HTTPManager.Enqueue(this);
            Task.Run(Run);
            return this;
        }

        async Task Run()
        {
            if (!HTTPManager.Dequeue(this)) return;
            HTTPRequestStates state;
            // The client below neither stores nor sends cookies unless one is added as a header,
            // unlike BestHTTP, which by default keeps a cookie jar and sends matching cookies.
            using (var timeout = new CancellationTokenSource(Timeout))
            using (var client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false, ConnectTimeout = ConnectTimeout }))
            {
                client.Timeout = System.Threading.Timeout.InfiniteTimeSpan;
                try
                {
                    var uri = Uri;
                    var method = MethodType;
                    for (var redirects = 0; ; redirects++)
                    {
                        CurrentUri = uri;
                        using (var message = Build(uri, method))
                        using (var res = await client.SendAsync(message, timeout.Token))
                        {
                            var code = (int)res.StatusCode;
                            if (code >= 300 && code < 400 && res.Headers.Location != null && redirects < 10)
                            {
                                uri = new Uri(uri, res.Headers.Location);
                                if (code == 303 || (code < 303 && method == HTTPMethods.Post)) method = HTTPMethods.Get;
                                continue;
                            }
                            var data = await res.Content.ReadAsByteArrayAsync(timeout.Token);
                            Response = new HTTPResponse(code, res.ReasonPhrase ?? "", data);
                            state = HTTPRequestStates.Finished;
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (timeout.IsCancellationRequested) state = HTTPRequestStates.TimedOut;
                    else if (IsTimeout(e)) state = HTTPRequestStates.ConnectionTimedOut;
                    else { state = HTTPRequestStates.Error; Exception = e; }
                }
            }
            State = state;
            HTTPManager.Complete(this);
        }

        HttpRequestMessage Build(Uri uri, HTTPMethods method)
        {
            var mapped = HTTPManager.MapHost(uri);
            var message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), mapped ?? uri);
            if (mapped != null) message.Headers.Host = uri.Authority;
            if (_fields.Count > 0 && method == MethodType) message.Content = new FormUrlEncodedContent(_fields);
            foreach (var h in _headers)
            {
                if (h.Key.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                {
                    message.Content?.Headers.Remove(h.Key);
                    message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                else message.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            return message;
        }

        static bool IsTimeout(Exception e)
        {
            for (; e != null; e = e.InnerException)
                if (e is TimeoutException || e is OperationCanceledException) return true;
            return false;
        }
    }
}
