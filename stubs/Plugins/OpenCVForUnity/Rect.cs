// Stand-in for OpenCVForUnity's Rect: an integer rectangle.
namespace OpenCVForUnity
{
    public class Rect
    {
        public int x, y, width, height;

        public Rect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }
}
