using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.ZDH
{
    /// <summary>A density of a ZDH zone, with its map aspect.</summary>
    public class LookupZDHDensity
    {
        public int Id { get; set; }

        public Guid AspectId { get; set; }

        public string Name { get; set; }
    }
}
