// Stand-in for the game engine (UnityEngine): the PNG coding behind Texture2D.EncodeToPNG/LoadImage.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class EnginePng
    {
        static readonly byte[] s_Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] s_Crc;

        static uint Crc(byte[] data, int start, int count)
        {
            if (s_Crc == null)
            {
                s_Crc = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; s_Crc[n] = c; }
            }
            uint r = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++) r = s_Crc[(r ^ data[i]) & 0xFF] ^ (r >> 8);
            return r ^ 0xFFFFFFFF;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] buf = new byte[data.Length + 4];
            Encoding.ASCII.GetBytes(type, 0, 4, buf, 0);
            Array.Copy(data, 0, buf, 4, data.Length);
            WriteBE(s, (uint)data.Length);
            s.Write(buf, 0, buf.Length);
            WriteBE(s, Crc(buf, 0, buf.Length));
        }
        static void WriteBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static uint ReadBE(byte[] b, int i) { return (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]); }
        static byte B(float f) { return (byte)Mathf.Round(Mathf.Clamp01(f) * 255f); }

        // Rows top first in the file; pixel(x, y) counts y from the bottom.
        internal static byte[] Encode(int w, int h, bool alpha, Func<int, int, Color> pixel)
        {
            int bpp = alpha ? 4 : 3;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                for (int row = 0; row < h; row++)
                {
                    z.WriteByte(0);
                    byte[] line = new byte[w * bpp];
                    for (int x = 0; x < w; x++)
                    {
                        Color c = pixel(x, h - 1 - row);
                        line[x * bpp] = B(c.r); line[x * bpp + 1] = B(c.g); line[x * bpp + 2] = B(c.b);
                        if (alpha) line[x * bpp + 3] = B(c.a);
                    }
                    z.Write(line, 0, line.Length);
                }
            MemoryStream png = new MemoryStream();
            png.Write(s_Signature, 0, 8);
            byte[] ihdr = new byte[13];
            ihdr[0] = (byte)(w >> 24); ihdr[1] = (byte)(w >> 16); ihdr[2] = (byte)(w >> 8); ihdr[3] = (byte)w;
            ihdr[4] = (byte)(h >> 24); ihdr[5] = (byte)(h >> 16); ihdr[6] = (byte)(h >> 8); ihdr[7] = (byte)h;
            ihdr[8] = 8; ihdr[9] = (byte)(alpha ? 6 : 2);
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        internal static bool Decode(byte[] data, out int w, out int h, out Color[] pixels)
        {
            w = h = 0; pixels = null;
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != s_Signature[i]) return false;
            int depth = 0, type = 0, interlace = 0;
            byte[] palette = null, trns = null;
            MemoryStream idat = new MemoryStream();
            for (int p = 8; p + 8 <= data.Length;)
            {
                int len = (int)ReadBE(data, p);
                string t = Encoding.ASCII.GetString(data, p + 4, 4);
                int d = p + 8;
                if (d + len > data.Length) return false;
                if (t == "IHDR") { w = (int)ReadBE(data, d); h = (int)ReadBE(data, d + 4); depth = data[d + 8]; type = data[d + 9]; interlace = data[d + 12]; }
                else if (t == "PLTE") { palette = new byte[len]; Array.Copy(data, d, palette, 0, len); }
                else if (t == "tRNS") { trns = new byte[len]; Array.Copy(data, d, trns, 0, len); }
                else if (t == "IDAT") idat.Write(data, d, len);
                else if (t == "IEND") break;
                p = d + len + 4;
            }
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : type == 6 ? 4 : 0;
            // Decode accepts only 8-bit, non-interlaced PNG data, and anything without the PNG
            // signature is rejected earlier, so JPG bytes fail here, while Unity's
            // Texture2D.LoadImage accepts both PNG and JPG.
            if (depth != 8 || interlace != 0 || channels == 0 || w <= 0 || h <= 0 || (type == 3 && palette == null)) return false;
            int stride = w * channels;
            byte[] img = new byte[stride * h];
            try
            {
                idat.Position = 0;
                using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    byte[] prev = new byte[stride], cur = new byte[stride];
                    for (int row = 0; row < h; row++)
                    {
                        int filter = z.ReadByte();
                        z.ReadExactly(cur, 0, stride);
                        for (int i = 0; i < stride; i++)
                        {
                            int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                            int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                            cur[i] = (byte)(cur[i] + add);
                        }
                        Array.Copy(cur, 0, img, row * stride, stride);
                        byte[] tmp = prev; prev = cur; cur = tmp;
                    }
                }
            }
            catch (Exception) { return false; }
            pixels = new Color[w * h];
            for (int row = 0; row < h; row++)
                for (int x = 0; x < w; x++)
                {
                    int i = row * stride + x * channels;
                    byte r, g, bl, al = 255;
                    if (type == 3) { int k = img[i]; r = palette[k * 3]; g = palette[k * 3 + 1]; bl = palette[k * 3 + 2]; if (trns != null && k < trns.Length) al = trns[k]; }
                    else if (channels <= 2) { r = g = bl = img[i]; if (channels == 2) al = img[i + 1]; }
                    else { r = img[i]; g = img[i + 1]; bl = img[i + 2]; if (channels == 4) al = img[i + 3]; }
                    pixels[(h - 1 - row) * w + x] = new Color(r / 255f, g / 255f, bl / 255f, al / 255f);
                }
            return true;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }
}
