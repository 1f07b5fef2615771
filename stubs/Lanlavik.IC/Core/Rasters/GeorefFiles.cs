// Stand-in for the maker's framework classes of Lanlavik.IC.Core.Rasters reading the georeferencing files laid beside an
// image: the world file (ESRI .wld, .tfw: six lines, the pixel's width, the two rotations, its height, then the map
// coordinates of the centre of the top left pixel), the IGN one of the Scan 25 (a world file, .tfw) and the MapInfo
// table (.tab: control points "(x,y) (column,row)", three at least, fitted by least squares) and the GeoConcept one (.grf:
// control points "x y column row", one a line, fitted the same way).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Lanlavik.IC.Core.Rasters
{
    public static class EsriWorldFile
    {
        /// <summary>Reads the world file; false (transform unchanged) when it does not hold six numbers.</summary>
        public static bool Read(Stream stream, ref GdalGeoTransform transform)
        {
            return WorldFileReader.Read(stream, true, ref transform);
        }
    }

    public static class IgnTlFile
    {
        /// <summary>Reads the IGN georeferencing file (a world file); <paramref name="pixelCenter"/>: its coordinates are
        /// those of the centre of the top left pixel (else of its top left corner).</summary>
        public static bool Read(Stream stream, bool pixelCenter, ref GdalGeoTransform transform)
        {
            return WorldFileReader.Read(stream, pixelCenter, ref transform);
        }
    }

    public static class MapInfoTabFile
    {
        private static readonly Regex ControlPoint = new Regex(@"\(\s*([-+0-9.eE]+)\s*,\s*([-+0-9.eE]+)\s*\)\s*\(\s*([-+0-9.eE]+)\s*,\s*([-+0-9.eE]+)\s*\)");

        /// <summary>Reads the control points of the table; false (transform unchanged) with fewer than three or points
        /// in a line.</summary>
        public static bool Read(Stream stream, ref GdalGeoTransform transform)
        {
            var points = new List<(double X, double Y, double Column, double Row)>();
            using (var reader = new StreamReader(stream, leaveOpen: true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Match match = ControlPoint.Match(line);
                    if (!match.Success)
                        continue;
                    points.Add((Parse(match.Groups[1].Value), Parse(match.Groups[2].Value), Parse(match.Groups[3].Value), Parse(match.Groups[4].Value)));
                }
            }
            return Fit(points, ref transform);
        }

        /// <summary>Fits the transform to the control points by least squares; false (transform unchanged) with fewer than
        /// three or points in a line.</summary>
        internal static bool Fit(List<(double X, double Y, double Column, double Row)> points, ref GdalGeoTransform transform)
        {
            if (points.Count < 3)
                return false;

            // Least squares of X = a0 + a1 * column + a2 * row (and the same for Y): normal equations, 3 x 3.
            var normal = new double[3, 3];
            var rightX = new double[3];
            var rightY = new double[3];
            foreach (var point in points)
            {
                double[] row = { 1, point.Column, point.Row };
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                        normal[i, j] += row[i] * row[j];
                    rightX[i] += row[i] * point.X;
                    rightY[i] += row[i] * point.Y;
                }
            }
            double[] a = Solve(normal, rightX);
            double[] b = Solve(normal, rightY);
            if (a == null || b == null)
                return false;
            transform = new GdalGeoTransform(a[0], a[1], a[2], b[0], b[1], b[2]);
            return true;
        }

        private static double Parse(string value) => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);

        /// <summary>Cramer's rule; null when the points are in a line.</summary>
        private static double[] Solve(double[,] m, double[] r)
        {
            double det = Det(m[0, 0], m[0, 1], m[0, 2], m[1, 0], m[1, 1], m[1, 2], m[2, 0], m[2, 1], m[2, 2]);
            if (Math.Abs(det) < 1e-12)
                return null;
            return new[]
            {
                Det(r[0], m[0, 1], m[0, 2], r[1], m[1, 1], m[1, 2], r[2], m[2, 1], m[2, 2]) / det,
                Det(m[0, 0], r[0], m[0, 2], m[1, 0], r[1], m[1, 2], m[2, 0], r[2], m[2, 2]) / det,
                Det(m[0, 0], m[0, 1], r[0], m[1, 0], m[1, 1], r[1], m[2, 0], m[2, 1], r[2]) / det
            };
        }

        private static double Det(double a, double b, double c, double d, double e, double f, double g, double h, double i)
            => a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
    }

    public static class GeoConceptGrfFile
    {
        private static readonly Regex Numbers = new Regex(@"[-+]?[0-9]*\.?[0-9]+(?:[eE][-+]?[0-9]+)?");

        /// <summary>Reads the GeoConcept georeferencing file (.grf): its control points, one a line, the map coordinates
        /// then the column and row of the pixel (four numbers), fitted by least squares; <paramref name="pixelCenter"/>: the
        /// points name the centre of their pixels (else their top left corner). False (transform unchanged) with fewer than
        /// three or points in a line.</summary>
        public static bool Read(Stream stream, bool pixelCenter, ref GdalGeoTransform transform)
        {
            var points = new List<(double X, double Y, double Column, double Row)>();
            double shift = pixelCenter ? 0.5 : 0;
            using (var reader = new StreamReader(stream, leaveOpen: true))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    MatchCollection matches = Numbers.Matches(line);
                    if (matches.Count != 4)
                        continue;
                    points.Add((Parse(matches[0].Value), Parse(matches[1].Value), Parse(matches[2].Value) + shift, Parse(matches[3].Value) + shift));
                }
            }
            return MapInfoTabFile.Fit(points, ref transform);
        }

        private static double Parse(string value) => double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    internal static class WorldFileReader
    {
        public static bool Read(Stream stream, bool pixelCenter, ref GdalGeoTransform transform)
        {
            var values = new List<double>();
            using (var reader = new StreamReader(stream, leaveOpen: true))
            {
                string line;
                while (values.Count < 6 && (line = reader.ReadLine()) != null)
                {
                    if (string.IsNullOrWhiteSpace(line))
                        continue;
                    if (!double.TryParse(line.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                        return false;
                    values.Add(value);
                }
            }
            if (values.Count < 6)
                return false;
            double a = values[0], d = values[1], b = values[2], e = values[3], c = values[4], f = values[5];
            // The coordinates of the centre of the top left pixel move to its top left corner.
            double shift = pixelCenter ? 0.5 : 0;
            transform = new GdalGeoTransform(c - shift * (a + b), a, b, f - shift * (d + e), d, e);
            return true;
        }
    }
}
