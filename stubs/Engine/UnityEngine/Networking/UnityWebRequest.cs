// Stands in for UnityEngine.Networking.UnityWebRequest & co: real HTTP over HttpClient, completion polled by coroutines.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation op;

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);

        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError => responseCode >= 400;
        public bool isDone => op != null && op.isDone;

        public void SetRequestHeader(string name, string value) => headers.Add(new KeyValuePair<string, string>(name, value));

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            op = new UnityWebRequestAsyncOperation(this, Task.Run(Run));
            EngineRuntime.Track(op.task);
            return op;
        }
        public AsyncOperation Send() => SendWebRequest();

        async Task Run()
        {
            try
            {
                using (var msg = new HttpRequestMessage(new HttpMethod(method), url))
                {
                    if (uploadHandler != null && uploadHandler.data != null)
                    {
                        msg.Content = new ByteArrayContent(uploadHandler.data);
                        // When no content type is set, the body goes out with no Content-Type
                        // header, while Unity's UploadHandlerRaw sends application/octet-stream in
                        // that case.
                        if (uploadHandler.contentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                    }
                    foreach (var h in headers)
                        if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null)
                        {
                            msg.Content.Headers.Remove(h.Key);
                            msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    using (var resp = await client.SendAsync(msg, cancel.Token).ConfigureAwait(false))
                    {
                        var body = await resp.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                        responseCode = (long)resp.StatusCode;
                        downloadHandler?.Receive(body);
                        if (responseCode >= 400) error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                isNetworkError = true;
                // Every failure other than cancellation gets this one message, whatever its cause.
                // Unity reports more specific errors, such as a host that cannot be resolved.
                error = e is OperationCanceledException ? "Request aborted" : "Cannot connect to destination host";
            }
        }

        public void Abort() => cancel.Cancel();
        /// <summary>
        /// Only a pending request is cancelled, and the upload and download handlers are left
        /// undisposed, while Unity disposes them by default.
        /// </summary>
        public void Dispose() { if (op != null && !op.isDone) cancel.Cancel(); }

        // Unity's escaping: UTF-8, lowercase %xx, space as '+'.
        public static string EscapeURL(string s) => System.Web.HttpUtility.UrlEncode(s, Encoding.UTF8);
        public static string UnEscapeURL(string s) => System.Web.HttpUtility.UrlDecode(s, Encoding.UTF8);
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal readonly Task task;
        internal UnityWebRequestAsyncOperation(UnityWebRequest request, Task task) { webRequest = request; this.task = task; }
        public UnityWebRequest webRequest { get; }
        public override bool isDone => task.IsCompleted;
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        byte[] bytes;
        internal virtual void Receive(byte[] body) => bytes = body;
        public byte[] data => bytes;
        /// <summary>
        /// Text is always decoded as UTF-8 here, while Unity first looks for a charset in the
        /// response's Content-Type header.
        /// </summary>
        public string text => bytes == null ? null : Encoding.UTF8.GetString(bytes);
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;
        public Texture2D texture => tex ??= Decode();
        Texture2D Decode() { var t = new Texture2D(2, 2); if (data != null) t.LoadImage(data); return t; }
        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string uri;
        AudioClip clip;
        /// <summary>
        /// The audio type is ignored, as is streamAudio. The clip is built only from the downloaded
        /// bytes, named after the URI's file name.
        /// </summary>
        public DownloadHandlerAudioClip(string url, AudioType audioType) { uri = url; }
        public bool streamAudio { get; set; }
        public AudioClip audioClip => clip ??= AudioClip.FromData(data, System.IO.Path.GetFileNameWithoutExtension(uri ?? ""));
        public static AudioClip GetContent(UnityWebRequest www) => ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null);
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, "GET", new DownloadHandlerAudioClip(uri, audioType), null);
    }
}
