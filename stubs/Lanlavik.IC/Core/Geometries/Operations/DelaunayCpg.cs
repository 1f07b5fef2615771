// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.DelaunayCpg: the planar graph of the
// surfaces of a list of geometries, built over their triangulation; its faces and their covering sets are those of
// SweepLineCpg (built the same way here), and Extract also takes a predicate.
using System;
using Lanlavik.IC.Common.Collections;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class DelaunayCpg : SweepLineCpg
    {
        /// <summary>The union of the faces whose covering set passes the test (an empty geometry when none does).</summary>
        public GeometryBase Extract(Predicate<TreeSet<int>> predicate) => Extract(new Func<TreeSet<int>, bool>(predicate));
    }
}
