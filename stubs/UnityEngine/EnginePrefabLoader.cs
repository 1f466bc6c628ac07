// Stand-in for the game engine (UnityEngine): reads prefabs and ScriptableObjects from Resources .json files (FORMATS.md section 2).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;

namespace UnityEngine
{
    internal static class EnginePrefabLoader
    {
        internal sealed class Context { public string Path; public GameObject Root; }

        static readonly JsonDocumentOptions s_Options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        // register puts the object in the Resources cache before its fields are set, so files may refer to each other.
        internal static Object Load(string path, string json, Action<Object> register)
        {
            using (JsonDocument doc = JsonDocument.Parse(json, s_Options))
            {
                JsonElement root = doc.RootElement;
                Context ctx = new Context { Path = path };
                if (root.TryGetProperty("type", out JsonElement te) && !root.TryGetProperty("components", out _))
                {
                    Type t = TypeByName(te.GetString());
                    if (t == null || !typeof(Object).IsAssignableFrom(t) || typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject))
                    {
                        Debug.LogError("Resources/" + path + ": unknown asset type '" + te.GetString() + "'");
                        return null;
                    }
                    Object o = (Object)EngineSerial.NewInstance(t);
                    o.m_Name = System.IO.Path.GetFileName(path);
                    register(o);
                    EngineSerial.FillDefaults(o);
                    if (root.TryGetProperty("fields", out JsonElement fields)) SetFields(o, fields, ctx);
                    if (o is ScriptableObject so) so.Created();
                    return o;
                }
                var pending = new List<KeyValuePair<Object, JsonElement>>();
                GameObject go = Build(root, pending, ctx);
                // A "name" in the file overrides the file name for the root here, whereas Unity
                // names a loaded prefab asset after its file.
                if (!root.TryGetProperty("name", out _)) go.m_Name = System.IO.Path.GetFileName(path);
                ctx.Root = go;
                register(go);
                foreach (var p in pending) SetFields(p.Key, p.Value, ctx);
                return go;
            }
        }

        static GameObject Build(JsonElement e, List<KeyValuePair<Object, JsonElement>> pending, Context ctx)
        {
            GameObject go = null;
            if (e.TryGetProperty("prefab", out JsonElement pe))
            {
                GameObject src = Resources.LoadAsset(pe.GetString()) as GameObject;
                if (src == null) Debug.LogError("Resources/" + ctx.Path + ": no prefab '" + pe.GetString() + "'");
                else go = EngineCloner.CloneTree(src, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
            }
            if (go == null) go = new GameObject("GameObject", true);
            if (e.TryGetProperty("name", out JsonElement ne)) go.m_Name = ne.GetString();
            if (e.TryGetProperty("active", out JsonElement ae)) go.m_ActiveSelf = ae.GetBoolean();
            if (e.TryGetProperty("tag", out JsonElement tge)) go.tag = tge.GetString();
            if (e.TryGetProperty("layer", out JsonElement le)) go.layer = le.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(le.GetString()) : le.GetInt32();
            Transform t = go.transform;
            if (e.TryGetProperty("position", out JsonElement pos)) t.m_LocalPosition = (Vector3)Convert(pos, typeof(Vector3), ctx);
            if (e.TryGetProperty("rotation", out JsonElement rot)) t.m_LocalRotation = (Quaternion)Convert(rot, typeof(Quaternion), ctx);
            if (e.TryGetProperty("scale", out JsonElement sc)) t.m_LocalScale = (Vector3)Convert(sc, typeof(Vector3), ctx);

            var claimed = new HashSet<Component>(ReferenceEqualityComparer.Instance);
            if (e.TryGetProperty("components", out JsonElement comps))
                foreach (JsonElement ce in comps.EnumerateArray())
                {
                    string tn = ce.GetProperty("type").GetString();
                    Type ct = TypeByName(tn);
                    if (ct == null || !typeof(Component).IsAssignableFrom(ct))
                    {
                        Debug.LogError("Resources/" + ctx.Path + ": unknown component type '" + tn + "'");
                        continue;
                    }
                    // one the prefab already has (the Transform, or one added for a [RequireComponent]) is used first
                    Component c = go.m_Components.FirstOrDefault(x => x.GetType() == ct && !claimed.Contains(x)) ?? EngineWorld.AddComponent(go, ct);
                    claimed.Add(c);
                    EngineSerial.FillDefaults(c);
                    if (ce.TryGetProperty("enabled", out JsonElement en)) SetEnabled(c, en.GetBoolean());
                    if (ce.TryGetProperty("fields", out JsonElement fe)) pending.Add(new KeyValuePair<Object, JsonElement>(c, fe));
                }
            if (e.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement che in children.EnumerateArray())
                {
                    Transform ct = Build(che, pending, ctx).transform;
                    ct.m_Parent = t;
                    t.m_Children.Add(ct);
                }
            return go;
        }

        static void SetEnabled(Component c, bool on)
        {
            if (c is Behaviour b) b.m_Enabled = on;
            else c.GetType().GetProperty("enabled")?.SetValue(c, on);
        }

        // Sets fields by name (serialized fields, inherited ones included); a public settable property of that name
        // is used when no such field exists.
        internal static void SetFields(object target, JsonElement fields, Context ctx)
        {
            Type type = target.GetType();
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                try
                {
                    FieldInfo f = EngineSerial.Fields(type).FirstOrDefault(x => x.Name == p.Name);
                    if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType, ctx)); continue; }
                    PropertyInfo pi = type.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (pi != null && pi.CanWrite && pi.GetIndexParameters().Length == 0) { pi.SetValue(target, Convert(p.Value, pi.PropertyType, ctx)); continue; }
                    Debug.LogWarning("Resources/" + ctx.Path + ": " + type.Name + " has no serialized field '" + p.Name + "'");
                }
                catch (Exception ex)
                {
                    Debug.LogError("Resources/" + ctx.Path + ": cannot set " + type.Name + "." + p.Name + ": " + (ex.InnerException ?? ex).Message);
                }
            }
        }

        static object Convert(JsonElement v, Type t, Context ctx)
        {
            if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (typeof(Object).IsAssignableFrom(t)) return Reference(v, t, ctx);
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.Number ? v.GetDouble() != 0 : v.GetBoolean();
            if (t.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(t, v.GetString(), true) : Enum.ToObject(t, v.GetInt64());
            if (t.IsPrimitive)
            {
                if (t == typeof(char)) return v.GetString()[0];
                if (t == typeof(float) || t == typeof(double)) return System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
                return System.Convert.ChangeType(v.GetDecimal(), t, CultureInfo.InvariantCulture);
            }
            if (v.ValueKind == JsonValueKind.Array)
            {
                if (t == typeof(Vector2) || t == typeof(Vector3) || t == typeof(Vector4) || t == typeof(Quaternion) || t == typeof(Color) || t == typeof(Rect))
                {
                    float[] a = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                    float A(int i) { return i < a.Length ? a[i] : 0f; }
                    if (t == typeof(Vector2)) return new Vector2(A(0), A(1));
                    if (t == typeof(Vector3)) return new Vector3(A(0), A(1), A(2));
                    if (t == typeof(Vector4)) return new Vector4(A(0), A(1), A(2), A(3));
                    if (t == typeof(Quaternion)) return a.Length == 4 ? new Quaternion(a[0], a[1], a[2], a[3]) : Quaternion.Euler(A(0), A(1), A(2));
                    if (t == typeof(Color)) return new Color(A(0), A(1), A(2), a.Length > 3 ? a[3] : 1f);
                    return new Rect(A(0), A(1), A(2), A(3));
                }
                if (t.IsArray)
                {
                    Type et = t.GetElementType();
                    JsonElement[] items = v.EnumerateArray().ToArray();
                    Array arr = Array.CreateInstance(et, items.Length);
                    for (int i = 0; i < items.Length; i++) arr.SetValue(Convert(items[i], et, ctx), i);
                    return arr;
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    Type et = t.GetGenericArguments()[0];
                    IList list = (IList)Activator.CreateInstance(t);
                    foreach (JsonElement x in v.EnumerateArray()) list.Add(Convert(x, et, ctx));
                    return list;
                }
            }
            if (v.ValueKind == JsonValueKind.Object)
            {
                object o = EngineSerial.NewInstance(t);
                EngineSerial.FillDefaults(o, 1);
                SetFields(o, v, ctx);
                return o;
            }
            throw new FormatException("a " + v.ValueKind + " cannot be read as " + t.Name);
        }

        // {"ref": "path in this prefab", "component": "Type"} or {"asset": "Resources path", "type": "Type"}
        static Object Reference(JsonElement v, Type t, Context ctx)
        {
            if (v.ValueKind != JsonValueKind.Object) throw new FormatException("a reference is written {\"ref\": ...} or {\"asset\": ...}");
            Object found = null;
            if (v.TryGetProperty("asset", out JsonElement ae))
            {
                Type at = v.TryGetProperty("type", out JsonElement te) ? TypeByName(te.GetString()) ?? t : t;
                found = Resources.Load(ae.GetString(), typeof(Component).IsAssignableFrom(t) && at == t ? t : at);
                if (found == null) Debug.LogWarning("Resources/" + ctx.Path + ": no asset '" + ae.GetString() + "'");
            }
            else if (v.TryGetProperty("ref", out JsonElement re))
            {
                if (ctx.Root == null) throw new FormatException("a ref needs a prefab around it");
                string path = re.GetString().Trim('/');
                Transform tr = path.Length == 0 ? ctx.Root.transform : ctx.Root.transform.Find(path);
                if (tr == null) { Debug.LogWarning("Resources/" + ctx.Path + ": no object '" + path + "' in the prefab"); return null; }
                if (v.TryGetProperty("component", out JsonElement ce))
                {
                    string cn = ce.GetString();
                    found = tr.gameObject.m_Components.FirstOrDefault(c => c.GetType().Name == cn || c.GetType().FullName == cn);
                }
                else if (t == typeof(GameObject) || t == typeof(Object)) found = tr.gameObject;
                else found = tr.gameObject.GetComponent(t);
                if (found == null) Debug.LogWarning("Resources/" + ctx.Path + ": '" + path + "' has no " + t.Name);
            }
            return found != null && t.IsInstanceOfType(found) ? found : null;
        }

        // A class by name (namespace-qualified when it has one), in every loaded assembly and those the program uses.
        internal static Type TypeByName(string name)
        {
            lock (s_Types)
            {
                if (s_Types.TryGetValue(name, out Type t)) return t;
                t = Search(name);
                if (t == null)
                {
                    // assemblies not loaded yet: those the loaded ones refer to, then those beside the program
                    AssemblyLoadContext world = World;
                    foreach (Assembly a in world.Assemblies.ToArray())
                        foreach (AssemblyName an in a.GetReferencedAssemblies())
                            try { world.LoadFromAssemblyName(an); } catch (Exception) { }
                    t = Search(name);
                    if (t == null)
                    {
                        var loaded = new HashSet<string>(world.Assemblies.Select(x => x.GetName().Name));
                        foreach (string dll in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                            if (!loaded.Contains(System.IO.Path.GetFileNameWithoutExtension(dll)))
                                try { world.LoadFromAssemblyName(new AssemblyName(System.IO.Path.GetFileNameWithoutExtension(dll))); } catch (Exception) { }
                        t = Search(name);
                    }
                }
                s_Types[name] = t;
                return t;
            }
        }

        /// <summary>The load context the engine runs in: the game's scripts are looked up there.</summary>
        internal static AssemblyLoadContext World { get { return AssemblyLoadContext.GetLoadContext(typeof(Object).Assembly); } }

        static Type Search(string name)
        {
            Assembly[] all = World.Assemblies.ToArray();
            foreach (Assembly a in all)
            {
                Type t = a.GetType(name, false);
                if (t != null) return t;
            }
            foreach (Assembly a in all)
            {
                if (a.IsDynamic) continue;
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
                foreach (Type t in types) if (t.Name == name && typeof(Object).IsAssignableFrom(t)) return t;
            }
            return null;
        }
    }
}
