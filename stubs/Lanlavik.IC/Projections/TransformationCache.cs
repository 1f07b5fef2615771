// Stand-in for the maker's framework class Lanlavik.IC.Projections.TransformationCache: the transformations between
// spatial reference systems, built once per pair. Known here: a system to itself, and Lambert-93 (EPSG:2154) to WGS 84
// longitude/latitude (EPSG:4326), both to spherical (web) Mercator (EPSG:3857), and Mercator back to WGS 84.
using System;
using System.Collections.Concurrent;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Projections
{
    public class TransformationCache : IDisposable
    {
        private readonly ConcurrentDictionary<(string From, string To), Transformation> _transformations = new();

        public Transformation Get(string fromSrsId, string toSrsId)
            => _transformations.GetOrAdd((Normalize(fromSrsId), Normalize(toSrsId)), pair => new Transformation(Create(pair)));

        /// <summary>The transformation between two systems given by their codes (isFromSrsCode, isToSrsCode: the texts are
        /// SRS codes such as "EPSG:4326").</summary>
        public Transformation Get(string fromSrsId, bool isFromSrsCode, string toSrsId, bool isToSrsCode) => Get(fromSrsId, toSrsId);

        /// <summary>The spatial reference system of the code (isSrsCode: the text is an SRS code such as "EPSG:4326").</summary>
        public Crs Get(string srsId, bool isSrsCode) => new Crs(Normalize(srsId));

        private static string Normalize(string srsId) => (srsId ?? string.Empty).Trim().ToUpperInvariant();

        private static ICoordinateTransformation Create((string From, string To) pair)
        {
            if (pair.From == pair.To)
            {
                return new Identity();
            }

            if (pair.From == "EPSG:2154" && pair.To == "EPSG:4326")
            {
                return new Lambert93ToWgs84();
            }

            if (pair.From == "EPSG:4326" && pair.To == "EPSG:3857")
            {
                return new Wgs84ToWebMercator();
            }

            if (pair.From == "EPSG:3857" && pair.To == "EPSG:4326")
            {
                return new WebMercatorToWgs84();
            }

            if (pair.From == "EPSG:2154" && pair.To == "EPSG:3857")
            {
                return new Chain(new Lambert93ToWgs84(), new Wgs84ToWebMercator());
            }

            throw new NotSupportedException($"No transformation from {pair.From} to {pair.To}.");
        }

        /// <summary>Forgets the transformations built so far.</summary>
        public void Dispose()
        {
            _transformations.Clear();
        }

        private sealed class Chain : ICoordinateTransformation
        {
            private readonly ICoordinateTransformation _first;
            private readonly ICoordinateTransformation _second;

            public Chain(ICoordinateTransformation first, ICoordinateTransformation second)
            {
                _first = first;
                _second = second;
            }

            public Point2d Forward(Point2d point) => _second.Forward(_first.Forward(point));
        }

        /// <summary>Longitude/latitude in degrees to spherical Mercator metres (radius 6378137 m).</summary>
        private sealed class Wgs84ToWebMercator : ICoordinateTransformation
        {
            private const double Radius = 6378137.0;

            public Point2d Forward(Point2d point)
            {
                double x = Radius * point.X * Math.PI / 180.0;
                double y = Radius * Math.Log(Math.Tan(Math.PI / 4.0 + point.Y * Math.PI / 360.0));
                return new Point2d(x, y);
            }
        }

        /// <summary>Spherical Mercator metres (radius 6378137 m) to longitude/latitude in degrees.</summary>
        private sealed class WebMercatorToWgs84 : ICoordinateTransformation
        {
            private const double Radius = 6378137.0;

            public Point2d Forward(Point2d point)
            {
                double longitude = point.X / Radius * 180.0 / Math.PI;
                double latitude = (2.0 * Math.Atan(Math.Exp(point.Y / Radius)) - Math.PI / 2.0) * 180.0 / Math.PI;
                return new Point2d(longitude, latitude);
            }
        }

        private sealed class Identity : ICoordinateTransformation
        {
            public Point2d Forward(Point2d point) => point;
        }

        /// <summary>
        /// Inverse Lambert conformal conic projection of Lambert-93 (GRS 80 ellipsoid), giving degrees.
        /// </summary>
        private sealed class Lambert93ToWgs84 : ICoordinateTransformation
        {
            private const double N = 0.7256077650532670;
            private const double C = 11754255.4260960;
            private const double Xs = 700000.0;
            private const double Ys = 12655612.0498760;
            private const double E = 0.0818191910428158;
            private const double Lambda0 = 3.0 * Math.PI / 180.0;

            public Point2d Forward(Point2d point)
            {
                double dx = point.X - Xs;
                double dy = point.Y - Ys;
                double r = Math.Sqrt(dx * dx + dy * dy);
                double gamma = Math.Atan(dx / -dy);
                double longitude = Lambda0 + gamma / N;
                double isometricLatitude = -1.0 / N * Math.Log(Math.Abs(r / C));

                double latitude = 2.0 * Math.Atan(Math.Exp(isometricLatitude)) - Math.PI / 2.0;
                for (int i = 0; i < 20; i++)
                {
                    double eSin = E * Math.Sin(latitude);
                    double next = 2.0 * Math.Atan(Math.Pow((1 + eSin) / (1 - eSin), E / 2.0) * Math.Exp(isometricLatitude)) - Math.PI / 2.0;
                    if (Math.Abs(next - latitude) < 1e-12)
                    {
                        latitude = next;
                        break;
                    }

                    latitude = next;
                }

                return new Point2d(longitude * 180.0 / Math.PI, latitude * 180.0 / Math.PI);
            }
        }
    }
}
