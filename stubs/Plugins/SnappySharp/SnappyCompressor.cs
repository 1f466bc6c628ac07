// Stand-in for Snappy.Sharp's SnappyCompressor, handing on to the Snappier package (same raw Snappy format).
using System;

namespace Snappy.Sharp
{
    public class SnappyCompressor
    {
        public int MaxCompressedLength(int sourceLength)
        {
            return global::Snappier.Snappy.GetMaxCompressedLength(sourceLength);
        }

        // Writes the compressed form of uncompressed[offset..offset+length) at compressed[compressedOffset]
        // and returns the number of bytes written.
        public int Compress(byte[] uncompressed, int offset, int length, byte[] compressed, int compressedOffset)
        {
            return global::Snappier.Snappy.Compress(new ReadOnlySpan<byte>(uncompressed, offset, length),
                                                    new Span<byte>(compressed, compressedOffset, compressed.Length - compressedOffset));
        }
    }
}
