// Stand-in for the game engine (UnityEngine): which fields the engine keeps (serializes), written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class EngineSerial
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_Engine = typeof(Object).Assembly;

        // The stand-in's own types (also when a harness compiles it together with the game).
        static bool IsEngineType(Type t) { return t.Assembly == s_Engine && (t.Namespace == "UnityEngine" || (t.Namespace ?? "").StartsWith("UnityEngine.")); }

        // The engine's own base classes keep their state themselves (name, hierarchy, lifecycle).
        static bool IsBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);
        }

        // Serialized fields, inherited ones included: public or [SerializeField], not static/readonly/[NonSerialized],
        // of a type the engine serializes. The stand-in's own types keep every field not marked [NonSerialized].
        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] r)) return r;
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && !IsBase(t); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(Declared))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral) continue;
                        if (IsEngineType(t)) { list.Add(f); continue; }
                        if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) continue;
                        if (IsSerializable(f.FieldType, true)) list.Add(f);
                    }
                return s_Fields[type] = list.ToArray();
            }
        }

        internal static bool IsSerializable(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && IsSerializable(t.GetGenericArguments()[0], false);
            return IsSerializableClass(t);
        }

        // A [Serializable] class or struct of the game (or the engine's value types), not a framework collection.
        internal static bool IsSerializableClass(Type t)
        {
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.ContainsGenericParameters) return false;
            if (t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || (IsEngineType(t) && t.IsValueType);
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        // What a serialized field holds after the engine loads it when nothing was stored: never null for
        // strings, arrays, lists and serializable classes.
        internal static object DefaultFor(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (!t.IsValueType && depth < 7 && IsSerializableClass(t)) { object o = NewInstance(t); FillDefaults(o, depth + 1); return o; }
            return null;
        }

        internal static void FillDefaults(object target, int depth = 0)
        {
            if (IsEngineType(target.GetType())) return;
            foreach (FieldInfo f in Fields(target.GetType()))
                if (f.GetValue(target) == null) f.SetValue(target, DefaultFor(f.FieldType, depth));
        }

        // Copy of a serialized value (Instantiate): references to objects in the map point to their copies,
        // other engine objects are shared; arrays, lists and serializable classes are copied deeply.
        internal static object Copy(object v, Type declared, IDictionary<Object, Object> map, int depth)
        {
            if (v == null) return declared != null ? DefaultFor(declared, depth) : null;
            if (v is Object o) return map != null && map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (t.IsArray && t.GetArrayRank() > 1) return ((Array)v).Clone();
            if (t.IsArray)
            {
                Array a = (Array)v, r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), null, map, depth), i);
                return r;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList r = (IList)Activator.CreateInstance(t);
                foreach (object e in list) r.Add(Copy(e, null, map, depth));
                return r;
            }
            if (v is IDictionary dict && t.IsGenericType)
            {
                IDictionary r = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) r[e.Key] = Copy(e.Value, null, map, depth);
                return r;
            }
            if (depth >= 7 || !(IsSerializableClass(t) || IsEngineType(t))) return v;
            object c = t.IsValueType ? v : NewInstance(t);      // a boxed struct is already a copy
            foreach (FieldInfo f in Fields(t)) f.SetValue(c, Copy(f.GetValue(v), f.FieldType, map, depth + 1));
            return c;
        }
    }
}
