// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.Snapper: snaps the vertices of the
// geometries of a list to those of the others lying within the tolerance; the geometries are changed in place.
using System.Collections.Generic;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class Snapper
    {
        public IList<GeometryBase> Geometries { get; set; }

        /// <summary>The snapping distance, in the units of the geometries.</summary>
        public double Tolerance { get; set; }

        public void Execute()
        {
            SnapAndNode.Run(Geometries, Tolerance);
        }
    }
}
