// Stands in for BestHTTP's JSON namespace.
namespace BestHTTP.JSON
{
    // WorkbooksManager.cs has `using BestHTTP.JSON;` and uses nothing from it; a namespace exists only while it holds a type.
    internal static class NamespaceMarker { }
}
