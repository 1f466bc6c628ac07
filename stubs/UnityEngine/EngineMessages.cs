// Stand-in for the game engine (UnityEngine): messages called by name on scripts, written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class EngineMessages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        // The method of that name with that many parameters, any access, inherited ones included.
        static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out MethodInfo mi)) return mi;
                for (Type t = type; t != null && mi == null; t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(Flags | BindingFlags.DeclaredOnly))
                        if (m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethodDefinition) { mi = m; break; }
                s_Cache[key] = mi;
                return mi;
            }
        }

        // Calls a message if the script has it; exceptions are logged and recorded, as the engine does.
        // A message written as an IEnumerator (e.g. Start) runs as a coroutine.
        internal static bool Call(Object target, string name, object arg = null, bool hasArg = false)
        {
            MethodInfo mi = hasArg ? Find(target.GetType(), name, 1) : null;
            object[] args = null;
            if (mi != null)
            {
                Type pt = mi.GetParameters()[0].ParameterType;
                if (arg == null ? pt.IsValueType : !pt.IsInstanceOfType(arg)) mi = null;
                else args = new[] { arg };
            }
            if (mi == null) mi = Find(target.GetType(), name, 0);
            if (mi == null) return false;
            object result = Invoke(target, mi, args);
            if (result is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            return true;
        }

        internal static object Invoke(Object target, MethodInfo mi, object[] args)
        {
            try { return mi.Invoke(target, args); }
            catch (TargetInvocationException ex) { Report(ex.InnerException ?? ex); }
            catch (Exception ex) { Report(ex); }
            return null;
        }

        /// <summary>
        /// Unity also logs an exception thrown by a message and goes on; this stub keeps each one
        /// in StandIn.EngineHost.Exceptions as well.
        /// </summary>
        internal static void Report(Exception ex)
        {
            StandIn.EngineHost.Exceptions.Add(ex);
            Debug.LogException(ex);
        }

        internal static IEnumerator CallForEnumerator(MonoBehaviour target, string name, object arg)
        {
            MethodInfo mi = arg != null ? Find(target.GetType(), name, 1) : null;
            if (mi == null) mi = Find(target.GetType(), name, 0);
            if (mi == null) { Debug.LogError("Coroutine '" + name + "' couldn't be started!"); return null; }
            return Invoke(target, mi, mi.GetParameters().Length == 1 ? new[] { arg } : null) as IEnumerator;
        }

        internal static void Send(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
        {
            Require(SendTo(go, name, arg, hasArg), name, options);
        }

        internal static void Upwards(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
        {
            bool received = false;
            for (Transform t = go.transform; t != null; t = t.m_Parent) received |= SendTo(t.gameObject, name, arg, hasArg);
            Require(received, name, options);
        }

        internal static void Broadcast(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options)
        {
            Require(BroadcastTo(go, name, arg, hasArg), name, options);
        }

        // An animation clip's event: its function on each script of the animated object, given the event's parameter
        // of the type the function takes (string, float, int or the event itself), or none.
        internal static void AnimationEvent(GameObject go, AnimationEvent e, string clip)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_Destroyed) continue;
                Type pt = Find(c.GetType(), e.m_FunctionName, 1)?.GetParameters()[0].ParameterType;
                object arg = pt == typeof(string) ? e.m_StringParameter : pt == typeof(float) ? e.m_FloatParameter
                    : pt == typeof(int) ? e.m_IntParameter : pt == typeof(AnimationEvent) ? e : (object)null;
                received |= Call(c, e.m_FunctionName, arg, arg != null);
            }
            if (!received) Debug.LogError("AnimationEvent '" + e.m_FunctionName + "' on animation '" + clip + "' has no receiver! Are you missing a component?");
        }

        static bool SendTo(GameObject go, string name, object arg, bool hasArg)
        {
            bool received = false;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour && !c.m_Destroyed) received |= Call(c, name, arg, hasArg);
            return received;
        }

        static bool BroadcastTo(GameObject go, string name, object arg, bool hasArg)
        {
            if (!go.activeInHierarchy) return false;
            bool received = SendTo(go, name, arg, hasArg);
            foreach (Transform ch in go.transform.m_Children.ToArray()) received |= BroadcastTo(ch.gameObject, name, arg, hasArg);
            return received;
        }

        static void Require(bool received, string name, SendMessageOptions options)
        {
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + name + " has no receiver!");
        }
    }
}
