/*
 * Reads a matrix of four-int elements back as Rect values. total() gives the count and a single
 * get call fills a flat int buffer. Each group of four ints then becomes one Rect, so 2 elements
 * give an 8-int buffer with Rect i taken from indices 4i to 4i+3.
 */
namespace OpenCVForUnity
{
public class MatOfRect : Mat
{
    private const int _depth = CvType.CV_32S;
    private const int _channels = 4;

    public MatOfRect() : base()
    {
    }

    public Rect[] toArray()
    {
        int num = (int)total();
        Rect[] array = new Rect[num];
        if (num == 0)
            return array;
        int[] buff = new int[num * _channels];
        get(0, 0, buff);
        for (int i = 0; i < num; i++)
            array[i] = new Rect(buff[i * _channels], buff[i * _channels + 1],
                buff[i * _channels + 2], buff[i * _channels + 3]);
        return array;
    }
}
}
