// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.LengthComputer: the length of the
// geometry visited (the perimeter of a surface), in the units of its SRS.
namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class LengthComputer : IGeometryVisitor
    {
        /// <summary>The length of the last geometry visited (0 for none).</summary>
        public double Result { get; private set; }

        public void Visit(GeometryBase geometry)
        {
            Result = geometry?.Length() ?? 0d;
        }
    }
}
