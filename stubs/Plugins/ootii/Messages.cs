// Stand-in for com.ootii.Messages: src/ imports the namespace and calls nothing in it, so the stand-in only makes the namespace exist.
namespace com.ootii.Messages
{
    internal static class NamespaceMarker
    {
    }
}
