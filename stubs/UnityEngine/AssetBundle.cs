// Stand-in for the game engine (UnityEngine): AssetBundle, written from the game's callers (its asset bundle system).
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    // A bundle's data here is a JSON object from asset name to the asset as a Resources file holds it (FORMATS.md
    // section 2): an object is a prefab or a ScriptableObject, a string is a text asset.
    public class AssetBundle : Object
    {
        readonly Dictionary<string, JsonElement> m_Assets = new Dictionary<string, JsonElement>();
        readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();

        // Null for data that is no bundle, as the engine answers.
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                using (JsonDocument doc = JsonDocument.Parse(binary))
                {
                    if (doc.RootElement.ValueKind != JsonValueKind.Object) return null;
                    AssetBundle bundle = new AssetBundle();
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject()) bundle.m_Assets[p.Name] = p.Value.Clone();
                    return bundle;
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // Each asset is made once; null when the bundle has no asset of that name.
        public Object LoadAsset(string name)
        {
            if (m_Loaded.TryGetValue(name, out Object o)) return o;
            if (!m_Assets.TryGetValue(name, out JsonElement e)) return null;
            if (e.ValueKind == JsonValueKind.String)
                o = new TextAsset { m_Name = System.IO.Path.GetFileName(name), m_Bytes = Encoding.UTF8.GetBytes(e.GetString()), m_Persistent = true };
            else
                o = EnginePrefabLoader.Load(name, e.GetRawText(), loaded => { loaded.m_Persistent = true; m_Loaded[name] = loaded; });
            m_Loaded[name] = o;
            return o;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (Object o in m_Loaded.Values) if (o != null) o.m_Destroyed = true;
            m_Loaded.Clear();
            m_Assets.Clear();
        }
    }
}
