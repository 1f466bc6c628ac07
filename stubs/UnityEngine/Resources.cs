// Stand-in for the game engine (UnityEngine): Resources, TextAsset, AsyncOperation and ResourceRequest, written from the game's callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];

        public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
        public override string ToString() { return text; }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        public bool isDone { get { return m_Done; } }
        /// <summary>
        /// Stored but never read: every request here is finished when created, whereas Unity uses
        /// priority to order pending asynchronous operations.
        /// </summary>
        public int priority { get; set; }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset { get { return m_Asset; } }
    }

    // Reads the folder given to StandIn.EngineHost.Reset (src/Resources): see FORMATS.md section 2.
    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".txt", ".bytes", ".xml", ".csv" };
        static string s_Dir = "";
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static Dictionary<string, string> s_Index;       // lower-case path -> file, for the engine's case-insensitive lookup

        internal static void Reset(string dir)
        {
            foreach (Object o in s_Cache.Values) MarkDestroyed(o);
            s_Cache.Clear();
            s_Index = null;
            s_Dir = dir ?? "";
        }
        static void MarkDestroyed(Object o)
        {
            o.m_Destroyed = true;
            if (o is GameObject go)
            {
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
                foreach (Transform ch in go.transform.m_Children) MarkDestroyed(ch.gameObject);
            }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            Object asset;
            if (type == typeof(TextAsset)) asset = LoadText(path, true);
            else
            {
                asset = LoadAsset(path);
                if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) asset = go.GetComponent(type);
            }
            // When no file matches and the asked type is a concrete art type, a blank cached
            // object of that type named after the path is handed back, so the game never sees a
            // missing texture or clip; Unity's Resources.Load returns null for a path with no
            // asset.
            if (asset == null && IsArt(type)) asset = Placeholder(path, type);
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        static ResourceRequest LoadAsync(string path, Type type)
        {
            // loaded at once: the request is done when it is handed back
            return new ResourceRequest { m_Asset = Load(path, type), m_Done = true };
        }

        // Every asset stays loaded in the stand-in, so there is nothing to unload.
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true }; }

        // A prefab, a ScriptableObject or a TextAsset, loaded once.
        internal static Object LoadAsset(string path)
        {
            if (s_Cache.TryGetValue(path, out Object cached)) return cached;
            string json = FindFile(path, ".json");
            if (json != null) return EnginePrefabLoader.Load(path, File.ReadAllText(json), o => { o.m_Persistent = true; s_Cache[path] = o; });
            return LoadText(path, false);
        }

        static TextAsset LoadText(string path, bool jsonToo)
        {
            string key = path + "#text";
            if (s_Cache.TryGetValue(key, out Object cached)) return (TextAsset)cached;
            string file = null;
            foreach (string ext in s_TextExtensions) if ((file = FindFile(path, ext)) != null) break;
            if (file == null && jsonToo) file = FindFile(path, ".json");
            if (file == null) return null;
            TextAsset ta = new TextAsset { m_Name = Path.GetFileName(path), m_Bytes = File.ReadAllBytes(file), m_Persistent = true };
            s_Cache[key] = ta;
            if (!file.EndsWith(".json")) s_Cache[path] = ta;
            return ta;
        }

        static string FindFile(string path, string ext)
        {
            string f = Path.Combine(s_Dir, path + ext);
            if (File.Exists(f)) return f;
            if (s_Index == null)
            {
                s_Index = new Dictionary<string, string>();
                if (Directory.Exists(s_Dir))
                    foreach (string file in Directory.EnumerateFiles(s_Dir, "*", SearchOption.AllDirectories))
                        s_Index[Path.GetRelativePath(s_Dir, file).Replace('\\', '/').ToLowerInvariant()] = file;
            }
            return s_Index.TryGetValue((path + ext).ToLowerInvariant(), out f) ? f : null;
        }

        // Art the stand-in has no file for (textures, materials, clips, fonts...): a blank object of the asked type.
        static bool IsArt(Type t)
        {
            return typeof(Object).IsAssignableFrom(t) && t != typeof(Object) && !t.IsAbstract && t != typeof(GameObject) && t != typeof(TextAsset)
                && !typeof(Component).IsAssignableFrom(t) && !typeof(ScriptableObject).IsAssignableFrom(t);
        }

        static Object Placeholder(string path, Type type)
        {
            string key = path + "#" + type.FullName;
            if (!s_Cache.TryGetValue(key, out Object o))
            {
                o = (Object)EngineSerial.NewInstance(type);
                o.m_Name = Path.GetFileName(path);
                o.m_Persistent = true;
                s_Cache[key] = o;
            }
            return o;
        }
    }
}
