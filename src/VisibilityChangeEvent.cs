using System;

/// <summary>
/// The WebGL page-visibility bridge: it records which object and method the page calls (as
/// SendMessage) when it is hidden, so that AudioPlayer can pause on mobile browsers. This build
/// runs no page, so nothing hides it and the call never comes.
/// </summary>
[Serializable]
public class VisibilityChangeEvent
{
    private string gameObjectName;
    private string methodName;

    public void RegisterOnHiddenEvent(string gameObjectName, string methodName)
    {
        this.gameObjectName = gameObjectName;
        this.methodName = methodName;
    }
}
