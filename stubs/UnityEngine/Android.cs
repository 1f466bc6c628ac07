// Stand-in for the game engine (UnityEngine): AndroidJavaObject, AndroidJavaClass and AndroidJNI, written from the game's callers.
using System;
using System.Linq;
using System.Reflection;

namespace StandIn
{
    // A stand-in class (e.g. a billing service) answering for a Java class: new AndroidJavaObject(className, args)
    // makes it (a public ctor taking object[]) and hands its Call/Call<T> on to it. The class's static calls go to
    // its public static method of the same name; one that returns a stand-in object hands back a Java object on it.
    public interface IJavaObject
    {
        object Call(string methodName, object[] args);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class JavaClassAttribute : Attribute
    {
        public JavaClassAttribute(string className) { ClassName = className; }
        public string ClassName { get; }
    }
}

namespace UnityEngine
{
    // There is no Java VM here: calls do nothing and answer default values (an empty Java object for an object,
    // "" for a string, zero otherwise); nothing throws. A class with a StandIn.JavaClass stand-in answers through it.
    public class AndroidJavaObject : IDisposable
    {
        static readonly System.Collections.Generic.Dictionary<string, Type> s_StandIns = new System.Collections.Generic.Dictionary<string, Type>();
        static bool s_PluginsLoaded;
        readonly string m_ClassName;
        readonly Type m_StandInClass;
        readonly StandIn.IJavaObject m_StandIn;

        public AndroidJavaObject(string className, params object[] args)
        {
            m_ClassName = className;
            Type t = FindStandIn(className);
            if (t != null) m_StandIn = (StandIn.IJavaObject)Activator.CreateInstance(t, new object[] { args });
        }

        // The class itself (AndroidJavaClass), or a Java object that a stand-in handed back.
        internal AndroidJavaObject(string className, StandIn.IJavaObject standIn)
        {
            m_ClassName = className;
            m_StandInClass = standIn == null ? FindStandIn(className) : null;
            m_StandIn = standIn;
        }

        static Type FindStandIn(string className)
        {
            lock (s_StandIns)
            {
                if (!s_StandIns.TryGetValue(className ?? "", out Type t)) s_StandIns[className ?? ""] = t = Search(className);
                return t;
            }
        }

        static Type Search(string className)
        {
            if (!s_PluginsLoaded)
            {
                s_PluginsLoaded = true;
                try { EnginePrefabLoader.World.LoadFromAssemblyName(new AssemblyName("Plugins")); } catch (Exception) { }
            }
            foreach (Assembly a in EnginePrefabLoader.World.Assemblies.ToArray())
            {
                if (a.IsDynamic) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
                foreach (Type t in types)
                    if (t.GetCustomAttribute<StandIn.JavaClassAttribute>()?.ClassName == className) return t;
            }
            return null;
        }

        static T Answer<T>(object r)
        {
            if (r is T t) return t;
            if (r is StandIn.IJavaObject o && typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(o.GetType().GetCustomAttribute<StandIn.JavaClassAttribute>()?.ClassName, o);
            if (typeof(T) == typeof(AndroidJavaClass)) return (T)(object)new AndroidJavaClass("java.lang.Object");
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("java.lang.Object");
            if (typeof(T) == typeof(string)) return (T)(object)"";
            return default(T);
        }

        public void Call(string methodName, params object[] args) { m_StandIn?.Call(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Answer<T>(m_StandIn?.Call(methodName, args)); }
        public void CallStatic(string methodName, params object[] args) { CallStandInStatic(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>(CallStandInStatic(methodName, args)); }
        public T Get<T>(string fieldName) { return Answer<T>(null); }
        public T GetStatic<T>(string fieldName) { return Answer<T>(null); }
        // The class handle: found only for a class that has a stand-in.
        public IntPtr GetRawClass() { return m_StandInClass != null ? m_StandInClass.TypeHandle.Value : IntPtr.Zero; }

        object CallStandInStatic(string methodName, object[] args)
        {
            MethodInfo m = m_StandInClass?.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static);
            try { return m?.Invoke(null, args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
        public void Dispose() { }
        public override string ToString() { return m_ClassName; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, (StandIn.IJavaObject)null) { }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread() { return 0; }
    }
}
