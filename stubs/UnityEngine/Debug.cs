// Stand-in for the game engine (UnityEngine): Debug, written from the game's callers.
using System;

namespace UnityEngine
{
    // Prints to StandIn.EngineHost.Log.
    public static class Debug
    {
        static void Write(string kind, object message)
        {
            var log = StandIn.EngineHost.Log;
            lock (log) log.WriteLine(kind + (message != null ? message.ToString() : "Null"));
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
    }
}
