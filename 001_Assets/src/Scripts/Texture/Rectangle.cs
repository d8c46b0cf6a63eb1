/*
 * Mutable float rectangle stored as its minimum corner plus its size; xMax and yMax are worked out
 * on each read, so changing xMin or width moves them.
 */
namespace Timber_and_Stone.Utility
{
    public class Rectangle
    {
        public float xMin;
        public float yMin;
        public float width;
        public float height;

        public Rectangle(float xMin, float yMin, float width, float height)
        {
            this.xMin = xMin;
            this.yMin = yMin;
            this.width = width;
            this.height = height;
        }

        public float xMax
        {
            get { return this.xMin + this.width; }
        }

        public float yMax
        {
            get { return this.yMin + this.height; }
        }
    }
}
