using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>The surfaces of a spreading target (a spreading unit) to write: by effluent kind, and its own surface.</summary>
    public class SpreadingTargetSPESurface
    {
        public Guid SpreadingTargetId { get; set; }

        public List<SPESpreadingSurface> Surfaces { get; set; } = new List<SPESpreadingSurface>();

        public decimal? Surface { get; set; }
    }
}
