// Stand-in for LZ4ps's LZ4Codec (raw LZ4 blocks), handing on to the K4os.Compression.LZ4 package.
using System.IO;
using K4os.Compression.LZ4;

namespace LZ4ps
{
    public static class LZ4Codec
    {
        public static int MaximumOutputLength(int inputLength)
        {
            return K4os.Compression.LZ4.LZ4Codec.MaximumOutputSize(inputLength);
        }

        // The 32/64 forms are one codec here. Returns the encoded length, or 0 when it does not fit
        // in outputLength bytes.
        public static int Encode32(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength)
        {
            return Encode(input, inputOffset, inputLength, output, outputOffset, outputLength, LZ4Level.L00_FAST);
        }

        public static int Encode64(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength)
        {
            return Encode(input, inputOffset, inputLength, output, outputOffset, outputLength, LZ4Level.L00_FAST);
        }

        public static int Encode32HC(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength)
        {
            return Encode(input, inputOffset, inputLength, output, outputOffset, outputLength, LZ4Level.L09_HC);
        }

        public static int Encode64HC(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength)
        {
            return Encode(input, inputOffset, inputLength, output, outputOffset, outputLength, LZ4Level.L09_HC);
        }

        // outputLength is the exact decoded length.
        public static byte[] Decode32(byte[] input, int inputOffset, int inputLength, int outputLength)
        {
            return Decode(input, inputOffset, inputLength, outputLength);
        }

        public static byte[] Decode64(byte[] input, int inputOffset, int inputLength, int outputLength)
        {
            return Decode(input, inputOffset, inputLength, outputLength);
        }

        private static int Encode(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength, LZ4Level level)
        {
            if (outputLength <= 0)
                return 0;
            int n = K4os.Compression.LZ4.LZ4Codec.Encode(input, inputOffset, inputLength, output, outputOffset, outputLength, level);
            return n < 0 ? 0 : n;
        }

        private static byte[] Decode(byte[] input, int inputOffset, int inputLength, int outputLength)
        {
            byte[] output = new byte[outputLength];
            int n = K4os.Compression.LZ4.LZ4Codec.Decode(input, inputOffset, inputLength, output, 0, outputLength);
            if (n != outputLength)
                throw new InvalidDataException("LZ4 block does not decode to " + outputLength + " bytes");
            return output;
        }
    }
}
