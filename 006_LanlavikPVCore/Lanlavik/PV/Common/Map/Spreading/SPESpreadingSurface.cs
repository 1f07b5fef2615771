using System;

namespace Lanlavik.PV.Common.Map.Spreading
{
    /// <summary>Surface of a spreading unit in an area where spreading is prohibited.</summary>
    public class SPESpreadingSurface
    {
        public Guid SpreadingUnitId { get; set; }

        public decimal Surface { get; set; }

        public Guid SPEKindId { get; set; }

        public string SPEKindName { get; set; }

        /// <summary>Place of the kind (1, 2, 3 in the order the kinds are loaded).</summary>
        public int Order { get; set; }

        /// <summary>Surface where the kind of spreading is allowed.</summary>
        public decimal SpreadingSurface { get; set; }

        /// <summary>Whether the surface was calculated or entered.</summary>
        public Lanlavik.PV.Common.Parcels.Plot.SpeCalculationOrigin IsSurfaceCalculated { get; set; }

        public short IsManaged { get; set; }

        /// <summary>A copy of the surface (the copy of a spreading unit takes its own).</summary>
        public SPESpreadingSurface Clone() => (SPESpreadingSurface)MemberwiseClone();
    }
}
