// Stand-in for the game engine (UnityEngine): the namespaces the game imports without using a type from them.
namespace UnityEngine.Events { internal static class NamespaceMark { } }
namespace UnityEngine.SceneManagement { internal static class NamespaceMark { } }
