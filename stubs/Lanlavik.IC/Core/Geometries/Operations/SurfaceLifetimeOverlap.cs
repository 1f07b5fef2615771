// Stand-in for the maker's framework class Lanlavik.IC.Core.Geometries.Operations.SurfaceLifetimeOverlap: the pairs of
// surfaces that overlap both in space (their interiors meet) and in time (their lifetimes meet).
using System;
using System.Collections.Generic;
using Lanlavik.IC.Common;

namespace Lanlavik.IC.Core.Geometries.Operations
{
    public class SurfaceLifetimeOverlap
    {
        /// <summary>The pairs (i, j), i before j, of the items overlapping in space and time, by their indexes.</summary>
        public IEnumerable<Tuple<int, int>> Run(IList<Item> items)
        {
            for (int i = 0; i < items.Count; i++)
            {
                for (int j = i + 1; j < items.Count; j++)
                {
                    if (items[i].Lifetime.Overlaps(items[j].Lifetime)
                        && items[i].Surface.Geometry.Relate(items[j].Surface.Geometry, "2********"))
                    {
                        yield return Tuple.Create(i, j);
                    }
                }
            }
        }

        /// <summary>A surface and its lifetime.</summary>
        public class Item
        {
            public Item(GeometryBase surface, Interval<DateTime> lifetime)
            {
                Surface = surface;
                Lifetime = lifetime;
            }

            public GeometryBase Surface { get; }

            public Interval<DateTime> Lifetime { get; }
        }
    }
}
