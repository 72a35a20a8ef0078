// Stands in for the unity-webview plug-in's WebViewObject: renders nothing, prints and records the URLs it is sent to.
using System;
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public delegate void Callback(string msg);

    Callback cb, ld;
    public readonly List<string> Urls = new List<string>();

    public void Init(Callback cb = null, bool transparent = false, string ua = "", Callback err = null, Callback httpErr = null,
        Callback ld = null, bool enableWKWebView = false, int wkContentMode = 0, Callback started = null, Callback hooked = null)
    {
        this.cb = cb;
        this.ld = ld;
    }

    public void SetMargins(int left, int top, int right, int bottom, bool relative = false) { }

    public void SetVisibility(bool v) { }

    public void LoadURL(string url)
    {
        Console.WriteLine("WebView: " + url);
        Urls.Add(url);
    }

    public bool CanGoBack() => Urls.Count > 1;

    // The view is never sent back, so there is no page to go forward to.
    public bool CanGoForward() => false;

    public void GoForward() { }

    // Host-facing: what the sign-in page would send back (a message or the URL it finished loading).
    public void Deliver(string message)
    {
        cb?.Invoke(message);
        ld?.Invoke(message);
    }
}
