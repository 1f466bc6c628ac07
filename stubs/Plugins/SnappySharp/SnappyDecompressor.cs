// Stand-in for Snappy.Sharp's SnappyDecompressor, handing on to the Snappier package (same raw Snappy format).
using System;

namespace Snappy.Sharp
{
    public class SnappyDecompressor
    {
        public byte[] Decompress(byte[] compressed, int compressedOffset, int compressedSize)
        {
            return global::Snappier.Snappy.DecompressToArray(new ReadOnlySpan<byte>(compressed, compressedOffset, compressedSize));
        }
    }
}
