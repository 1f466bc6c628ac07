// Stand-in for OpenCVForUnity's Range: a half-open span [start, end) of rows or columns.
namespace OpenCVForUnity
{
    public class Range
    {
        public int start, end;
    }
}
