// Stands in for the unity-webview plug-in's WebViewObject: renders nothing; it prints and records the URLs it is sent to,
// loads each (following the page's redirects) and hands the loaded callback the address the view ends at.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public delegate void Callback(string msg);

    static readonly HttpClient client = new HttpClient();
    Callback ld;
    public readonly List<string> Urls = new List<string>();

    public void Init(Callback cb = null, bool transparent = false, string ua = "", Callback err = null, Callback httpErr = null,
        Callback ld = null, bool enableWKWebView = false, int wkContentMode = 0, Callback started = null, Callback hooked = null)
    {
        this.ld = ld;
    }

    public void SetMargins(int left, int top, int right, int bottom, bool relative = false) { }

    public void SetVisibility(bool v) { }

    public void LoadURL(string url)
    {
        Console.WriteLine("WebView: " + url);
        Urls.Add(url);
        EngineRuntime.Track(Task.Run(async () =>
        {
            string at;
            try { using (var reply = await client.GetAsync(url)) at = reply.RequestMessage.RequestUri.AbsoluteUri; }
            catch (HttpRequestException) { return; } // no page: nothing loaded
            EngineRuntime.Post(() => { if (this != null) ld?.Invoke(at); });
        }));
    }

    public bool CanGoBack() => Urls.Count > 1;

    // The view is never sent back, so there is no page to go forward to.
    public bool CanGoForward() => false;

    public void GoForward() { }
}
