// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.SnapAndNode: snaps the vertices of
// geometries to those of the others lying within a tolerance, so that shared edges match exactly.
using System.Collections.Generic;
using NetTopologySuite.Operation.Overlay.Snap;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public static class SnapAndNode
    {
        /// <summary>Each geometry is snapped, in turn, to every other; the geometries are replaced in place.</summary>
        public static void Run(IList<GeometryBase> geometries, double tolerance)
        {
            for (int i = 0; i < geometries.Count; i++)
            {
                for (int j = 0; j < geometries.Count; j++)
                {
                    if (i != j)
                    {
                        geometries[i].Geometry = GeometrySnapper.Snap(geometries[i].Geometry, geometries[j].Geometry, tolerance)[0];
                    }
                }
            }
        }
    }
}
