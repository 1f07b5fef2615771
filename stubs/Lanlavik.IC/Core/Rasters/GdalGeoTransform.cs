// Stand-in for the maker's framework class Lanlavik.IC.Core.Rasters.GdalGeoTransform: the georeferencing of an image as
// GDAL gives it, the six coefficients placing a pixel (column, row) on the map: X = X0 + column * PixelWidth + row *
// RotationX, Y = Y0 + column * RotationY + row * PixelHeight (from the top left corner of the top left pixel).
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Rasters
{
    public class GdalGeoTransform
    {
        public GdalGeoTransform(double originX, double pixelWidth, double rotationX, double originY, double rotationY, double pixelHeight)
        {
            OriginX = originX;
            PixelWidth = pixelWidth;
            RotationX = rotationX;
            OriginY = originY;
            RotationY = rotationY;
            PixelHeight = pixelHeight;
        }

        public double OriginX { get; }

        public double PixelWidth { get; }

        public double RotationX { get; }

        public double OriginY { get; }

        public double RotationY { get; }

        /// <summary>Negative for an image whose rows go down the map.</summary>
        public double PixelHeight { get; }

        /// <summary>Whether the image is turned on the map (its rows or columns not along the axes).</summary>
        public bool IsRotated => RotationX != 0 || RotationY != 0;

        /// <summary>The map point of that place of the image (in pixels, from the top left corner).</summary>
        public Point2d ToMap(double column, double row)
        {
            return new Point2d(OriginX + column * PixelWidth + row * RotationX, OriginY + column * RotationY + row * PixelHeight);
        }
    }
}
