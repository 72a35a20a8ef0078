// Stands in for BestHTTP's HTTPRequest: sends over HttpClient and calls back on the engine's main thread.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Post }

    public enum HTTPRequestStates { Initial, Processing, Finished, Error, Aborted, ConnectionTimedOut }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    public class HTTPRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        readonly HTTPMethods method;
        readonly OnRequestFinishedDelegate callback;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        readonly CancellationTokenSource abort = new CancellationTokenSource();

        public Uri Uri { get; }
        public byte[] RawData { get; set; }
        public bool IsKeepAlive { get; set; } = true;
        public HTTPRequestStates State { get; private set; }

        public HTTPRequest(Uri uri, HTTPMethods method, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            this.method = method;
            this.callback = callback;
        }

        public void AddHeader(string name, string value) { headers.Add(new KeyValuePair<string, string>(name, value)); }

        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            var done = new TaskCompletionSource<bool>();
            EngineRuntime.Track(done.Task);
            Task.Run(async () =>
            {
                HTTPResponse response = null;
                HTTPRequestStates state;
                try
                {
                    var msg = new HttpRequestMessage(method == HTTPMethods.Post ? HttpMethod.Post : HttpMethod.Get, Uri);
                    if (RawData != null) msg.Content = new ByteArrayContent(RawData);
                    foreach (var h in headers)
                    {
                        if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (msg.Content != null) msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    msg.Headers.ConnectionClose = !IsKeepAlive;
                    using (var reply = await client.SendAsync(msg, abort.Token))
                        response = new HTTPResponse((int)reply.StatusCode, await reply.Content.ReadAsByteArrayAsync());
                    state = HTTPRequestStates.Finished;
                }
                catch (OperationCanceledException)
                {
                    // HttpClient's own 60-second limit also ends in an OperationCanceledException,
                    // so an overall timeout is reported here as ConnectionTimedOut. BestHTTP has a
                    // separate TimedOut state for that case, and this stub's enum lacks it.
                    state = abort.IsCancellationRequested ? HTTPRequestStates.Aborted : HTTPRequestStates.ConnectionTimedOut;
                }
                catch (Exception)
                {
                    state = HTTPRequestStates.Error;
                }
                EngineRuntime.Post(() =>
                {
                    State = state;
                    try { callback?.Invoke(this, response); }
                    finally { done.SetResult(true); }
                });
            });
            return this;
        }

        public void Abort() { abort.Cancel(); }

        public void Dispose() { } // nothing is held past the callback
    }
}
