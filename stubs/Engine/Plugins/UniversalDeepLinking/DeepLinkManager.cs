// Stands in for Universal Deep Linking (ImaginationOverflow): hands the link the app was started with to its subscribers.
using System;

namespace ImaginationOverflow.UniversalDeepLinking
{
    public delegate void LinkActivationHandler(LinkActivation s);

    public class LinkActivation
    {
        public string RawQueryString { get; }

        public LinkActivation(string url)
        {
            int q = url.IndexOf('?');
            RawQueryString = q < 0 ? "" : url.Substring(q + 1);
        }
    }

    public class DeepLinkManager
    {
        public static DeepLinkManager Instance { get; } = new DeepLinkManager();

        LinkActivationHandler handlers;
        LinkActivation pending;

        // A link that arrived before anyone listened is raised to the first subscriber, once.
        public event LinkActivationHandler LinkActivated
        {
            add
            {
                handlers += value;
                var p = pending;
                pending = null;
                if (p != null) value(p);
            }
            remove { handlers -= value; }
        }

        // Host-facing: the app was started (or is called) with this link.
        public static void StartWith(string url)
        {
            var link = new LinkActivation(url);
            UnityEngine.Application.absoluteURL = url; // in a web build the link is the page's URL
            // Handlers of objects destroyed since (an app run that ended) listen no more.
            foreach (var h in Instance.handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
                if (h.Target is UnityEngine.Object o && o == null) Instance.handlers -= (LinkActivationHandler)h;
            if (Instance.handlers != null) Instance.handlers(link);
            else Instance.pending = link;
        }
    }
}
