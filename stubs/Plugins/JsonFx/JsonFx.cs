// Stand-in for JsonFx.Json: src/ imports the namespace and calls nothing in it, so the stand-in only makes the namespace exist.
namespace JsonFx.Json
{
    internal static class NamespaceMarker
    {
    }
}
