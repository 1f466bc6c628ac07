// Stand-in for the NGUI UI framework's EventDelegate, written from the game's callers.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A call kept in a list (a button's onClick, a toggle's onChange, a tween's onFinished): either a
/// delegate given in code or a target behaviour and a method name set in a prefab.
/// </summary>
[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    public bool oneShot;

    [NonSerialized] Callback mCachedCallback;

    public EventDelegate() { }
    public EventDelegate(Callback call)
    {
        mCachedCallback = call;
        mTarget = call != null ? call.Target as MonoBehaviour : null;
        mMethodName = call != null ? call.Method.Name : null;
    }

    /// <summary>Calls the delegate; false when there is nothing (left) to call.</summary>
    public bool Execute()
    {
        if (mCachedCallback == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
        {
            for (Type t = mTarget.GetType(); t != null && mCachedCallback == null; t = t.BaseType)
            {
                MethodInfo mi = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (mi != null && mi.ReturnType == typeof(void))
                    mCachedCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, mi);
            }
            if (mCachedCallback == null)
                Debug.LogWarning("EventDelegate: no method " + mTarget.GetType().Name + "." + mMethodName + "()");
        }
        if (mCachedCallback == null) return false;
        // A delegate bound to a destroyed object is not called, as the engine's null test reports it gone.
        object owner = mCachedCallback.Target;
        if (owner is UnityEngine.Object && (UnityEngine.Object)owner == null) return false;
        mCachedCallback();
        return true;
    }

    bool Matches(Callback call)
    {
        if (call == null) return false;
        if (mCachedCallback != null) return mCachedCallback == call;
        return ReferenceEquals(mTarget, call.Target) && mMethodName == call.Method.Name;
    }

    /// <summary>Runs every delegate of the list; one-shot delegates are removed after their call.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        for (int i = 0; i < list.Count; )
        {
            EventDelegate del = list[i];
            if (del == null) { list.RemoveAt(i); continue; }
            del.Execute();
            // The call may have changed the list.
            if (i >= list.Count || list[i] != del) continue;
            if (del.oneShot) { list.RemoveAt(i); continue; }
            ++i;
        }
    }

    /// <summary>Replaces the whole list with this one callback.</summary>
    public static EventDelegate Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return null;
        list.Clear();
        EventDelegate del = new EventDelegate(callback);
        list.Add(del);
        return del;
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        return Add(list, callback, false);
    }

    /// <summary>Adds the callback unless the list already holds it.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null) return null;
        foreach (EventDelegate existing in list)
            if (existing != null && existing.Matches(callback)) return existing;
        EventDelegate del = new EventDelegate(callback);
        del.oneShot = oneShot;
        list.Add(del);
        return del;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i] != null && list[i].Matches(callback))
            {
                list.RemoveAt(i);
                return true;
            }
        }
        return false;
    }
}
