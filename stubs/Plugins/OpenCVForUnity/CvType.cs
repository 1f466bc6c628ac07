// Stand-in for OpenCVForUnity's CvType: OpenCV's matrix type codes (depth in the low 3 bits, channels - 1 above them).
namespace OpenCVForUnity
{
    public static class CvType
    {
        public const int CV_32S = 4;
        private const int CV_CN_SHIFT = 3;
        private const int CV_DEPTH_MAX = 1 << CV_CN_SHIFT;

        public static int depth(int type)
        {
            return type & (CV_DEPTH_MAX - 1);
        }

        public static int channels(int type)
        {
            return (type >> CV_CN_SHIFT) + 1;
        }
    }
}
