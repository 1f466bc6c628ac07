// Stand-in for the game engine (UnityEngine): Material, MaterialPropertyBlock and Shader, written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Shaders are names only: nothing is drawn.
    public sealed class Shader : Object
    {
        Shader() { }
    }

    // Keeps the property values set on it; color is "_Color" and mainTexture "_MainTex", as shaders name them.
    public class Material : Object
    {
        [SerializeField] Shader m_Shader;
        [SerializeField] int m_RenderQueue = -1;
        [SerializeField] Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        [SerializeField] Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        [SerializeField] Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        [SerializeField] Vector2 m_MainTextureOffset;

        Material() { m_Colors["_Color"] = Color.white; }
        public Material(Material source)
        {
            foreach (var f in EngineSerial.Fields(typeof(Material))) f.SetValue(this, EngineSerial.Copy(f.GetValue(source), f.FieldType, null, 0));
            m_Name = source.name;
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public int renderQueue { get { return m_RenderQueue; } set { m_RenderQueue = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Vector2 mainTextureOffset { get { return m_MainTextureOffset; } set { m_MainTextureOffset = value; } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        /// <summary>
        /// Only names that were set on this material count, so a new one has just "_Color". This
        /// differs from Unity, where HasProperty reports whether the material's shader declares the
        /// name, set or not.
        /// </summary>
        public bool HasProperty(string name) { return m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name) || m_Textures.ContainsKey(name); }
        public void SetColor(string name, Color value) { m_Colors[name] = value; }
        Color GetColor(string name) { return m_Colors.TryGetValue(name, out Color c) ? c : new Color(0f, 0f, 0f, 0f); }
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        Texture GetTexture(string name) { return m_Textures.TryGetValue(name, out Texture t) ? t : null; }
    }

    // Per-renderer overrides of material properties.
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public void AddColor(string name, Color value) { m_Values[name] = value; }
        public void Clear() { m_Values.Clear(); }
    }
}
