using UnityEngine.EventSystems;

/// <summary>
/// Receiver of ToggleBookmark's messages (ExecuteEvents.Execute): shows or hides a term row's
/// bookmark icon.
/// </summary>
public interface IBookmarkToggleMessageTarget : IEventSystemHandler
{
    void On();
    void Off();
}
