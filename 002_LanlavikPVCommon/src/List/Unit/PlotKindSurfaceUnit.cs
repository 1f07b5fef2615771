using System;

namespace Lanlavik.PV.Common.List.Unit
{
    /// <summary>The surface unit and the number of decimals shown for one plot kind.</summary>
    public class PlotKindSurfaceUnit
    {
        /// <summary>Domain of the settings row the unit was read from (the current one or the publisher's).</summary>
        public int DomainId { get; set; }

        public int PlotKindId { get; set; }

        public Guid UnitId { get; set; }

        public int DecimalNumber { get; set; }

        public UnitDecimalNumberKinds DecimalNumberKinds { get; set; }
    }
}
