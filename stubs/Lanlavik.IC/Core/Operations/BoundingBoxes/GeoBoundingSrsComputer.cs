// Stand-in for the maker's framework class Lanlavik.IC.Core.Operations.BoundingBoxes.GeoBoundingSrsComputer: the
// bounding box of a geometry, expressed in a target spatial reference system (each vertex moved into it).
using System;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Projections;

namespace Lanlavik.IC.Core.Operations.BoundingBoxes
{
    public class GeoBoundingSrsComputer
    {
        private readonly TransformationCache _transformations;
        private readonly string _targetSrsId;

        public GeoBoundingSrsComputer(TransformationCache transformations, string targetSrsId)
        {
            _transformations = transformations;
            _targetSrsId = targetSrsId;
        }

        /// <summary>
        /// The box holding every vertex of the geometry once moved into the target system; the given box (when any) is
        /// widened to hold them.
        /// </summary>
        public Rectangle2d Compute(GeometryBase geometry, Rectangle2d? initial = null)
        {
            ICoordinateTransformation transformation = _transformations.Get(geometry.SrsId, _targetSrsId);
            double left = double.PositiveInfinity, bottom = double.PositiveInfinity;
            double right = double.NegativeInfinity, top = double.NegativeInfinity;
            if (initial.HasValue)
            {
                left = initial.Value.Left;
                right = initial.Value.Right;
                bottom = initial.Value.Bottom;
                top = initial.Value.Top;
            }

            foreach (var coordinate in geometry.Geometry.Coordinates)
            {
                Point2d point = transformation.Forward(new Point2d(coordinate.X, coordinate.Y));
                left = Math.Min(left, point.X);
                right = Math.Max(right, point.X);
                bottom = Math.Min(bottom, point.Y);
                top = Math.Max(top, point.Y);
            }

            return new Rectangle2d { Left = left, Right = right, Bottom = bottom, Top = top };
        }
    }
}
