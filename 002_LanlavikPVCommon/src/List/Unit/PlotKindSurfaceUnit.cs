using System;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>The surface unit and the number of decimals shown for one plot kind.</summary>
    public class PlotKindSurfaceUnit
    {
        public int PlotKindId { get; set; }

        public Guid UnitId { get; set; }

        public int DecimalNumber { get; set; }
    }
}
