// Stand-in for the game engine (UnityEngine): coroutines and yield instructions, written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Runs as a nested enumerator: MoveNext keeps the coroutine waiting while keepWaiting is true.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal object m_Wait;          // what it waits on
        internal float m_WaitUntil;      // WaitForSeconds: scaled time
        internal int m_WaitFrame;        // frame it yielded in
        internal bool m_Done;
        internal Coroutine() { }
    }

    internal static class EngineCoroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();
        static bool s_EndOfFramePhase;

        internal static void Clear() { s_All.Clear(); }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_All.Add(c);
            Advance(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in s_All.ToArray())
                if (ReferenceEquals(c.m_Owner, owner) && !c.m_Done && which(c)) Finish(c);
        }

        internal static void StopOwnedBy(Component owner)
        {
            foreach (Coroutine c in s_All.ToArray()) if (ReferenceEquals(c.m_Owner, owner)) Finish(c);
        }
        internal static void StopOwnedBy(GameObject go)
        {
            foreach (Coroutine c in s_All.ToArray()) if (ReferenceEquals(c.m_Owner.m_GameObject, go)) Finish(c);
        }

        static void Finish(Coroutine c) { c.m_Done = true; EngineWorld.RemoveRef(s_All, c); }

        // Runs the coroutine until it yields something to wait on.
        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception ex) { EngineMessages.Report(ex); Finish(c); return; }
                if (c.m_Done) return;           // stopped from inside
                if (!moved)
                {
                    c.m_Stack.Pop();
                    if (c.m_Stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
                // anything else, a finished Coroutine too, is waited on at least until the next frame
                c.m_Wait = y;
                c.m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds ws) c.m_WaitUntil = Time.time + ws.m_Seconds;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            object w = c.m_Wait;
            if (w is WaitForEndOfFrame) return s_EndOfFramePhase;
            if (s_EndOfFramePhase || c.m_WaitFrame >= Time.frameCount) return false;
            if (w is WaitForSeconds) return Time.time >= c.m_WaitUntil;
            if (w is Coroutine other) return other.m_Done;
            if (w is AsyncOperation op) return op.isDone;
            return true;
        }

        // endOfFrame: the WaitForEndOfFrame pass; otherwise the pass after Update.
        internal static void Resume(bool endOfFrame)
        {
            s_EndOfFramePhase = endOfFrame;
            foreach (Coroutine c in s_All.ToArray())
                if (!c.m_Done && (c.m_Wait is WaitForEndOfFrame) == endOfFrame && Ready(c)) Advance(c);
            s_EndOfFramePhase = false;
        }
    }

    internal static class EngineInvokes
    {
        sealed class Entry { public MonoBehaviour Owner; public string Method; public float Due, Repeat; }
        static readonly List<Entry> s_All = new List<Entry>();

        internal static void Clear() { s_All.Clear(); }

        internal static void Add(MonoBehaviour owner, string method, float delay, float repeat)
        {
            s_All.Add(new Entry { Owner = owner, Method = method, Due = Time.time + delay, Repeat = repeat });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            if (owner is null) return;
            s_All.RemoveAll(e => ReferenceEquals(e.Owner, owner) && (method == null || e.Method == method));
        }

        internal static void Run()
        {
            foreach (Entry e in s_All.ToArray())
            {
                if (e.Due > Time.time || EngineWorld.IndexOfRef(s_All, e) < 0) continue;
                if (e.Owner.m_Destroyed) { EngineWorld.RemoveRef(s_All, e); continue; }
                if (e.Repeat > 0f) e.Due += e.Repeat; else EngineWorld.RemoveRef(s_All, e);
                if (!EngineMessages.Call(e.Owner, e.Method))
                    Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called.");
            }
        }
    }
}
