// Stand-in for the image-scaling library's resampler: an image of SColor pixels, row by row, resized
// by nearest point, bilinear or Lanczos-3 filtering (separable: rows first, then columns).
using System;

namespace Scaling
{
    public class ScaleImage
    {
        private readonly SColor[] colors;
        private readonly int width, height;

        public ScaleImage(SColor[] colors, int width)
        {
            this.colors = colors;
            this.width = width;
            height = width > 0 ? colors.Length / width : 0;
        }

        public SColor[] ScalePoint(int targetWidth, int targetHeight)
        {
            SColor[] result = new SColor[targetWidth * targetHeight];
            for (int y = 0; y < targetHeight; y++)
            {
                int sy = Math.Min(height - 1, (int)((y + 0.5) * height / targetHeight));
                for (int x = 0; x < targetWidth; x++)
                {
                    int sx = Math.Min(width - 1, (int)((x + 0.5) * width / targetWidth));
                    result[y * targetWidth + x] = colors[sy * width + sx];
                }
            }
            return result;
        }

        public SColor[] ScaleLinear(int targetWidth, int targetHeight)
        {
            return resample(targetWidth, targetHeight, t => Math.Max(0.0, 1.0 - Math.Abs(t)), 1.0, false);
        }

        public SColor[] ScaleLanczos(int targetWidth, int targetHeight)
        {
            return resample(targetWidth, targetHeight, lanczos3, 3.0, true);
        }

        private static double lanczos3(double t)
        {
            if (t == 0.0)
            {
                return 1.0;
            }
            if (Math.Abs(t) >= 3.0)
            {
                return 0.0;
            }
            double p = Math.PI * t;
            return 3.0 * Math.Sin(p) * Math.Sin(p / 3.0) / (p * p);
        }

        private SColor[] resample(int targetWidth, int targetHeight, Func<double, double> kernel, double support, bool widenWhenShrinking)
        {
            SColor[] rows = new SColor[targetWidth * height];
            for (int y = 0; y < height; y++)
            {
                pass(colors, y * width, 1, width, rows, y * targetWidth, 1, targetWidth, kernel, support, widenWhenShrinking);
            }
            SColor[] result = new SColor[targetWidth * targetHeight];
            for (int x = 0; x < targetWidth; x++)
            {
                pass(rows, x, targetWidth, height, result, x, targetWidth, targetHeight, kernel, support, widenWhenShrinking);
            }
            return result;
        }

        // Resamples one line of n source pixels (start, stride) into m target pixels.
        private static void pass(SColor[] src, int srcStart, int srcStride, int n, SColor[] dst, int dstStart, int dstStride, int m, Func<double, double> kernel, double support, bool widen)
        {
            double ratio = (double)n / m;
            double scale = widen ? Math.Max(1.0, ratio) : 1.0;
            double reach = support * scale;
            for (int i = 0; i < m; i++)
            {
                double center = (i + 0.5) * ratio - 0.5;
                int first = (int)Math.Floor(center - reach) + 1;
                int last = (int)Math.Ceiling(center + reach) - 1;
                double r = 0, g = 0, b = 0, a = 0, sum = 0;
                for (int j = first; j <= last; j++)
                {
                    double w = kernel((j - center) / scale);
                    if (w == 0.0)
                    {
                        continue;
                    }
                    SColor c = src[srcStart + Math.Clamp(j, 0, n - 1) * srcStride];
                    r += c.r * w;
                    g += c.g * w;
                    b += c.b * w;
                    a += c.a * w;
                    sum += w;
                }
                if (sum == 0.0)
                {
                    dst[dstStart + i * dstStride] = src[srcStart + Math.Clamp((int)Math.Round(center), 0, n - 1) * srcStride];
                    continue;
                }
                dst[dstStart + i * dstStride] = new SColor(clamp01(r / sum), clamp01(g / sum), clamp01(b / sum), clamp01(a / sum));
            }
        }

        private static float clamp01(double v)
        {
            return (float)Math.Clamp(v, 0.0, 1.0);
        }
    }
}
