/*
 * Wraps a byte array in a small header with one of four encodings (Snappy, LZ4, LZ4
 * high-compression, GZip) or none, and reverses the process. Compress writes ms_nVersion at byte 0
 * and the method at byte 1. For LZ4, LZ4HC and Zip it also stores the source length as a 4-byte
 * BitConverter int at byte 2. ms_pDataOffset gives where each method's payload starts. Decompress
 * reads the method back from byte 1, and it needs the size Compress reported rather than the array
 * length, since the array can be longer.
 */
using System.IO;
using Snappy.Sharp;
using System;
using System.Text;
using Unity.IO.Compression;

/// <summary>
/// 이 클래스의 목적은 데이터의 압축과 해제.
/// </summary>
public class ZCompression
{
    public enum ECompressionMethod : int
    {
        eSnappy = 0,
        eLZ4,
        eLZ4HC,
        eZip,
        eUncompressed,

        eNumCompressionMethod
    };

    /// <summary>
    /// Bytes 0 and 1 of every header hold the version and the method; the length field or payload
    /// starts here.
    /// </summary>
    private static int ms_nHeaderOffset = 2;

    // 압축 종류별 헤더 오프셋
    private static int[] ms_pDataOffset = new int[] { ms_nHeaderOffset, // 스내피 : ms_nHeaderOffset
                                                      ms_nHeaderOffset + 4, // LZ4 : ms_nHeaderOffset + 4
                                                      ms_nHeaderOffset + 4, // LZ4HC : ms_nHeaderOffset + 4
                                                      ms_nHeaderOffset + 4, // 집 : ms_nHeaderOffset + 4
                                                      ms_nHeaderOffset }; // 비압축 : ms_nHeaderOffset

    // 압축 버젼
    public static byte ms_nVersion = 1;

    // 플랫폼의 비트 수
    private static bool ms_nNative64 = ((int)System.IntPtr.Size == 8);

    // 스내피 압축 객체
    private static SnappyCompressor ms_SnappyCmp = new SnappyCompressor();

    // 스내피 압축 해제 객체
    private static SnappyDecompressor ms_SnappyDecmp = new SnappyDecompressor();

    //---------------------------------------------------------------------
    /// <summary>
    /// 데이터 압축 
    /// </summary>
    /// <param name="pSource">원본 데이터</param>
    /// <param name="eCompressionMethod">사용할 압축 방식</param>
    /// <param name="nCompressedSize">헤더를 포함한 압축된 크기</param>
    /// <returns>압축된 버퍼</returns>
    public static byte[] Compress(byte[] pSource, ECompressionMethod eCompressionMethod, out int nCompressedSize)
    {
        byte[] pCompresseBuffer = null;
        // Indexed by the method's integer value. Only the first five members have entries, so
        // eNumCompressionMethod throws IndexOutOfRangeException here before the default branch is
        // reached.
        int nHeaderOffset = ms_pDataOffset[(int)eCompressionMethod];

        switch (eCompressionMethod)
        {
            case ECompressionMethod.eSnappy:
                {
                    // The buffer holds the worst-case Snappy output plus the 2 header bytes.
                    // Compress returns the count actually written from nHeaderOffset, so the array
                    // is usually longer than its data.
                    int nMaxCompressedLength = ms_SnappyCmp.MaxCompressedLength(pSource.Length);
                    pCompresseBuffer = new byte[nMaxCompressedLength + nHeaderOffset];
                    nCompressedSize = ms_SnappyCmp.Compress(pSource, 0,
                                                            pSource.Length,
                                                            pCompresseBuffer,
                                                            nHeaderOffset);
                }
                break;

            case ECompressionMethod.eLZ4:
            case ECompressionMethod.eLZ4HC:
                {
                    int nSourceSize = pSource.Length;
                    // Sized from the source length plus the 6-byte header. The encoder gets the
                    // capacity left after the header and writes from byte 6, leaving bytes 2 to 5
                    // for the original length.
                    int nMaxOutputLength = LZ4ps.LZ4Codec.MaximumOutputLength(nSourceSize + nHeaderOffset);

                    // 압축 버퍼 생성
                    pCompresseBuffer = new byte[nMaxOutputLength];

                    if (eCompressionMethod == ECompressionMethod.eLZ4)
                    {
                        // The 64- or 32-bit encoder is picked from the running process's pointer
                        // size, not from the data.
                        if (ms_nNative64)
                        {
                            nCompressedSize = LZ4ps.LZ4Codec.Encode64(pSource, 0, nSourceSize, pCompresseBuffer, nHeaderOffset, nMaxOutputLength - nHeaderOffset);
                        }
                        else
                        {
                            nCompressedSize = LZ4ps.LZ4Codec.Encode32(pSource, 0, nSourceSize, pCompresseBuffer, nHeaderOffset, nMaxOutputLength - nHeaderOffset);
                        }
                    }
                    else // LZ4HC
                    {
                        if (ms_nNative64)
                        {
                            nCompressedSize = LZ4ps.LZ4Codec.Encode64HC(pSource, 0, nSourceSize, pCompresseBuffer, nHeaderOffset, nMaxOutputLength - nHeaderOffset);
                        }
                        else
                        {
                            nCompressedSize = LZ4ps.LZ4Codec.Encode32HC(pSource, 0, nSourceSize, pCompresseBuffer, nHeaderOffset, nMaxOutputLength - nHeaderOffset);
                        }
                    }

                    // 원본 크기 삽입
                    byte[] pSourceSize = BitConverter.GetBytes(nSourceSize);
                    // Decompress passes this length to the LZ4 decoder as the expected output
                    // size.
                    Buffer.BlockCopy(pSourceSize, 0, pCompresseBuffer, ms_nHeaderOffset, pSourceSize.Length);
                }
                break;

            case ECompressionMethod.eZip:
                {
                    MemoryStream compressStream = new MemoryStream();
                    // leaveOpen is true so that disposing the GZip stream, which flushes its final
                    // block, leaves compressStream open for the copy below.
                    using (var zip = new GZipStream(compressStream, CompressionMode.Compress, true))
                    {
                        zip.Write(pSource, 0, pSource.Length);
                    }

                    // Rewinds so the whole stream is copied; for example, 40 gzip bytes produce a
                    // 46-byte array with the payload at bytes 6 to 45.
                    compressStream.Position = 0;
                    nCompressedSize = (int)compressStream.Length;
                    pCompresseBuffer = new byte[nCompressedSize + nHeaderOffset];
                    compressStream.Read(pCompresseBuffer, nHeaderOffset, nCompressedSize);

                    Buffer.BlockCopy(BitConverter.GetBytes(pSource.Length), 0, pCompresseBuffer, ms_nHeaderOffset, 4);
                }
                break;

            case ECompressionMethod.eUncompressed:
                {
                    nCompressedSize = pSource.Length;
                    pCompresseBuffer = new byte[nCompressedSize + nHeaderOffset];
                    // This method's offset equals ms_nHeaderOffset, so the copy starts at byte 2.
                    // For example, 10 source bytes give a 12-byte buffer and a reported size of
                    // 12.
                    Buffer.BlockCopy(pSource, 0, pCompresseBuffer, ms_nHeaderOffset, nCompressedSize);
                }
                break;

            default:
                {
                    nCompressedSize = 0;
                    return null;
                }
        }

        // The reported size includes the header, which is what Decompress expects as its second
        // argument.
        nCompressedSize = nCompressedSize + nHeaderOffset;
        pCompresseBuffer[0] = ms_nVersion;
        pCompresseBuffer[1] = (byte)eCompressionMethod;

        return pCompresseBuffer;
    }

    //---------------------------------------------------------------------
    /// <summary>
    /// 데이터 압축 해제
    /// </summary>
    /// <param name="pCompressBuffer">압축된 데이터</param>
    /// <param name="nCompressedSize">헤더를 포함한 압축된 크기</param>
    /// <returns>압축이 해제된 데이터</returns> 
    public static byte[] Decompress(byte[] pCompressBuffer, int nCompressedSize)
    {
        if (pCompressBuffer == null)
        {
            return null;
        }
        else
        {
            byte nVersion = pCompressBuffer[0];
            // The method comes only from byte 1; a value past the five table entries throws on the
            // next line.
            ECompressionMethod eCompressionMethod = (ECompressionMethod)pCompressBuffer[1];

            int nHeaderOffset = ms_pDataOffset[(int)eCompressionMethod];

            // Despite its name, this is the payload length: the reported size minus this method's
            // header.
            int nDecompressedBufferLength = nCompressedSize - nHeaderOffset;

            // 압축해제할 데이터의 사이즈가 양수가 아니면 null이 반환됨.
            if (0 >= nDecompressedBufferLength)
            {
                // For example, an empty source stored uncompressed reports 2 bytes, leaving 0
                // here, so it comes back as null rather than an empty array.
                return null;
            }

            byte[] pDecompressBuffer = null;

            switch (eCompressionMethod)
            {
                case ECompressionMethod.eSnappy:
                    pDecompressBuffer = ms_SnappyDecmp.Decompress(pCompressBuffer, nHeaderOffset, nDecompressedBufferLength);
                    break;

                case ECompressionMethod.eLZ4:
                case ECompressionMethod.eLZ4HC:
                    // Reads the length Compress stored at bytes 2 to 5. As in encoding, the
                    // decoder width follows the current process's pointer size.
                    int nExpectedSize = BitConverter.ToInt32(pCompressBuffer, ms_nHeaderOffset);

                    if (ms_nNative64)
                    {
                        pDecompressBuffer = LZ4ps.LZ4Codec.Decode64(pCompressBuffer, nHeaderOffset, nDecompressedBufferLength, nExpectedSize);
                    }
                    else
                    {
                        pDecompressBuffer = LZ4ps.LZ4Codec.Decode32(pCompressBuffer, nHeaderOffset, nDecompressedBufferLength, nExpectedSize);
                    }
                    break;

                case ECompressionMethod.eZip:
                    MemoryStream ms = new MemoryStream();

                    try
                    {
                        int expectedLength = BitConverter.ToInt32(pCompressBuffer, ms_nHeaderOffset);

                        ms.Write(pCompressBuffer, nHeaderOffset, nDecompressedBufferLength);

                        pDecompressBuffer = new byte[expectedLength];
                        ms.Position = 0;

                        using (var zip = new GZipStream(ms, CompressionMode.Decompress))
                        {
                            int nTotalRead = 0;
                            // Read may return fewer bytes than requested, so this loops until
                            // expectedLength bytes arrive or the stream ends. If it ends early,
                            // the rest of the buffer stays zero.
                            while (nTotalRead < expectedLength)
                            {
                                int nRead = zip.Read(pDecompressBuffer, nTotalRead, expectedLength - nTotalRead);
                                if (nRead <= 0)
                                {
                                    break;
                                }
                                nTotalRead += nRead;
                            }
                        }
                    }
                    finally
                    {
                        if (ms != null) ((IDisposable)ms).Dispose();
                    }
                    break;

                case ECompressionMethod.eUncompressed:
                    // Returns a fresh copy of the payload starting at byte 2.
                    pDecompressBuffer = new byte[nDecompressedBufferLength];
                    Buffer.BlockCopy(pCompressBuffer, ms_nHeaderOffset, pDecompressBuffer, 0, nDecompressedBufferLength);
                    break;
            }

            return pDecompressBuffer;
        }
    }
}
