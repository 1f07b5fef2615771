using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Specification
{
    public class SpecificationCollection : List<Specification>
    {
        public SpecificationCollection()
        {
        }

        /// <summary>An empty collection with room for that many specifications.</summary>
        public SpecificationCollection(int capacity) : base(capacity)
        {
        }
    }
}
