// Stand-in for the maker's framework class Lanlavik.IC.Core.Rasters.GdalSource: an image opened for its pixels and its
// place on the map. GDAL is not at hand here: the TIFF images (GeoTIFF) are read with LibTiff.NET; other formats (ECW,
// JPEG 2000) and web map services do not open. The georeferencing is the one given, else the GeoTIFF's (its model
// transformation, or its tie point and pixel scale), else pixels as map units (as GDAL does).
using System;
using System.IO;
using BitMiracle.LibTiff.Classic;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Rasters
{
    public class GdalSource : IDisposable
    {
        private const TiffTag ModelPixelScaleTag = (TiffTag)33550;
        private const TiffTag ModelTiepointTag = (TiffTag)33922;
        private const TiffTag ModelTransformationTag = (TiffTag)34264;

        /// <summary>The pixels, ABGR packed as LibTiff gives them, bottom row first.</summary>
        private int[] _raster;

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>The georeferencing of the image opened.</summary>
        public GdalGeoTransform Transform { get; private set; }

        /// <summary>The rectangle the image covers on the map (in its system).</summary>
        public Rectangle2d Extent { get; private set; }

        /// <summary>Opens the image (a file); false when it cannot be read.</summary>
        public bool Open(string path, GdalGeoTransform transform)
        {
            _raster = null;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return false;
            using (Tiff tiff = Tiff.Open(path, "r"))
            {
                if (tiff == null)
                    return false;
                Width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                Height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                var raster = new int[Width * Height];
                if (!tiff.ReadRGBAImage(Width, Height, raster))
                    return false;
                _raster = raster;
                Transform = transform ?? ReadGeoTiff(tiff) ?? new GdalGeoTransform(0, 1, 0, 0, 0, 1);
            }
            Point2d[] corners = { Transform.ToMap(0, 0), Transform.ToMap(Width, 0), Transform.ToMap(Width, Height), Transform.ToMap(0, Height) };
            Extent = Rectangle2d.GetBounding(corners);
            return true;
        }

        /// <summary>Whether an image is opened.</summary>
        public bool IsOpen => _raster != null;

        /// <summary>The colour of the pixel (column, row from the top left): red, green, blue, alpha.</summary>
        public (byte R, byte G, byte B, byte A) GetPixel(int column, int row)
        {
            int value = _raster[(Height - 1 - row) * Width + column];
            return ((byte)Tiff.GetR(value), (byte)Tiff.GetG(value), (byte)Tiff.GetB(value), (byte)Tiff.GetA(value));
        }

        public void Dispose()
        {
            _raster = null;
        }

        private static GdalGeoTransform ReadGeoTiff(Tiff tiff)
        {
            double[] matrix = ReadDoubles(tiff, ModelTransformationTag);
            if (matrix != null && matrix.Length >= 8)
                return new GdalGeoTransform(matrix[3], matrix[0], matrix[1], matrix[7], matrix[4], matrix[5]);
            double[] scale = ReadDoubles(tiff, ModelPixelScaleTag);
            double[] tiePoint = ReadDoubles(tiff, ModelTiepointTag);
            if (scale == null || scale.Length < 2 || tiePoint == null || tiePoint.Length < 6)
                return null;
            // The tie point joins the image place (I, J) to the map point (X, Y).
            return new GdalGeoTransform(tiePoint[3] - tiePoint[0] * scale[0], scale[0], 0, tiePoint[4] + tiePoint[1] * scale[1], 0, -scale[1]);
        }

        private static double[] ReadDoubles(Tiff tiff, TiffTag tag)
        {
            FieldValue[] values = tiff.GetField(tag);
            if (values == null || values.Length == 0)
                return null;
            return values[values.Length - 1].ToDoubleArray();
        }
    }
}
