// Stand-in for Unity.IO.Compression's GZipStream and CompressionMode, handing on to System.IO.Compression.
using System.IO;

namespace Unity.IO.Compression
{
    public enum CompressionMode
    {
        Decompress = 0,
        Compress = 1
    }

    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode)
            : this(stream, mode, false)
        {
        }

        public GZipStream(Stream stream, CompressionMode mode, bool leaveOpen)
            : base(stream, mode == CompressionMode.Compress ? System.IO.Compression.CompressionMode.Compress : System.IO.Compression.CompressionMode.Decompress, leaveOpen)
        {
        }

        // Fills the request as far as the data goes: callers read a known length in one call, and
        // System.IO.Compression may hand back less per call.
        public override int Read(byte[] buffer, int offset, int count)
        {
            int nTotal = 0, n;
            while (nTotal < count && (n = base.Read(buffer, offset + nTotal, count - nTotal)) > 0)
                nTotal += n;
            return nTotal;
        }
    }
}
