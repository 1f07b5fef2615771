// Stand-in for the maker's framework classes of Lanlavik.IC.Common.Imaging.Filters: filters the map applies to images
// (the icons of points under a tool); a colour matrix filter, and a composite filter applying its children in turn.
using System.Collections.Generic;
using System.Drawing;

namespace Lanlavik.IC.Common.Imaging.Filters
{
    public abstract class ImageFilter
    {
        /// <summary>The image filtered (a new bitmap).</summary>
        public abstract Bitmap Apply(Bitmap image);
    }

    public class ColorMatrixFilter : ImageFilter
    {
        public ColorMatrixFilter(ColorMatrix matrix)
        {
            Matrix = matrix;
        }

        public ColorMatrix Matrix { get; }

        public override Bitmap Apply(Bitmap image)
        {
            var result = new Bitmap(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    Color color = image.GetPixel(x, y);
                    float[] vector = { color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f, 1f };
                    var channels = new int[4];
                    for (int column = 0; column < 4; column++)
                    {
                        float sum = 0f;
                        for (int k = 0; k < 5; k++)
                            sum += vector[k] * Matrix[k, column];
                        channels[column] = (int)System.Math.Round(System.Math.Clamp(sum, 0f, 1f) * 255f);
                    }
                    result.SetPixel(x, y, Color.FromArgb(channels[3], channels[0], channels[1], channels[2]));
                }
            }
            return result;
        }
    }

    public class CompositeFilter : ImageFilter
    {
        /// <summary>The filters applied, in order.</summary>
        public List<ImageFilter> Childs { get; } = new List<ImageFilter>();

        public override Bitmap Apply(Bitmap image)
        {
            Bitmap result = new Bitmap(image);
            foreach (ImageFilter child in Childs)
            {
                Bitmap next = child.Apply(result);
                result.Dispose();
                result = next;
            }
            return result;
        }
    }
}
