// Stand-in for the image-scaling library's colour: four float channels from 0 to 1.
namespace Scaling
{
    public struct SColor
    {
        public float r, g, b, a;

        public SColor(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }
}
