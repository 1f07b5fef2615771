using System;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>Surface of a spreading unit in an area where spreading is prohibited.</summary>
    public class SPESpreadingSurface
    {
        public Guid SpreadingUnitId { get; set; }

        public decimal Surface { get; set; }
    }
}
