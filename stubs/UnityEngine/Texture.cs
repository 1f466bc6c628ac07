// Stand-in for the game engine (UnityEngine): Texture, Texture2D and RenderTexture, written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    // Pixels are kept in memory, bottom row first, as the engine stores them.
    public class Texture : Object
    {
        [SerializeField] internal int m_Width, m_Height;
        [SerializeField] TextureWrapMode m_WrapMode;
        [SerializeField] internal Color[] m_Pixels = new Color[0];

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
        public TextureWrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }

        internal void Allocate(int w, int h)
        {
            m_Width = Math.Max(0, w); m_Height = Math.Max(0, h);
            m_Pixels = new Color[m_Width * m_Height];
        }
    }

    public sealed class Texture2D : Texture
    {
        [SerializeField] TextureFormat m_Format = TextureFormat.RGBA32;

        Texture2D() { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            // The mipmap argument is ignored and only one level of pixels is kept, while Unity
            // builds a mip chain when it is true.
            m_Format = format;
            Allocate(width, height);
        }

        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
        // Filtered colour at (u, v) in 0..1, clamped at the edges.
        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            float x = Mathf.Clamp(u * m_Width - 0.5f, 0f, m_Width - 1), y = Mathf.Clamp(v * m_Height - 0.5f, 0f, m_Height - 1);
            int x0 = (int)x, y0 = (int)y, x1 = Math.Min(x0 + 1, m_Width - 1), y1 = Math.Min(y0 + 1, m_Height - 1);
            Color a = Color.Lerp(m_Pixels[y0 * m_Width + x0], m_Pixels[y0 * m_Width + x1], x - x0);
            Color b = Color.Lerp(m_Pixels[y1 * m_Width + x0], m_Pixels[y1 * m_Width + x1], x - x0);
            return Color.Lerp(a, b, y - y0);
        }
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of the texture");
            Array.Copy(colors, m_Pixels, colors.Length);
        }
        // Uploads to the graphics device: there is none, the pixels in memory are the texture.
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { Allocate(width, height); return true; }

        // Copies from RenderTexture.active (or the screen, which shows nothing: black) into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            int sw = rt != null ? rt.width : Screen.width, sh = rt != null ? rt.height : Screen.height;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height || sx < 0 || sy < 0 || sx >= sw || sy >= sh) continue;
                    m_Pixels[dy * m_Width + dx] = rt != null ? rt.m_Pixels[sy * sw + sx] : Color.black;
                }
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = m_Format != TextureFormat.RGB24;
            return EnginePng.Encode(m_Width, m_Height, alpha, (x, y) => m_Pixels[y * m_Width + x]);
        }

        // PNG data (8-bit grey/RGB/RGBA/palette); other data leaves the texture as it is and gives false.
        public bool LoadImage(byte[] data)
        {
            // JPG data, which Unity's LoadImage also decodes, returns false here and leaves the
            // texture unchanged.
            if (!EnginePng.Decode(data, out int w, out int h, out Color[] px)) return false;
            m_Width = w; m_Height = h; m_Pixels = px;
            return true;
        }
    }

    public sealed class RenderTexture : Texture
    {
        static readonly List<RenderTexture> s_Pool = new List<RenderTexture>();

        public static RenderTexture active { get; set; }

        RenderTexture() { }
        public RenderTexture(int width, int height, int depth) { Allocate(width, height); }

        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            // Pooled buffers are matched on width and height only, so the depthBuffer argument
            // does not affect reuse, unlike Unity, which also matches the other parameters of the
            // request.
            RenderTexture rt = s_Pool.Find(r => r.m_Width == width && r.m_Height == height && !r.m_Destroyed);
            if (rt != null) { EngineWorld.RemoveRef(s_Pool, rt); return rt; }
            return new RenderTexture(width, height, depthBuffer) { m_Name = "TempBuffer" };
        }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null && EngineWorld.IndexOfRef(s_Pool, temp) < 0) s_Pool.Add(temp); }
        internal static void Reset() { s_Pool.Clear(); active = null; }
    }
}
