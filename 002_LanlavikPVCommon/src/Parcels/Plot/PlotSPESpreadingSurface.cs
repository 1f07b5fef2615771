using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Spreading surface of a plot for one SPE kind.</summary>
    public class PlotSPESpreadingSurface
    {
        public Guid SPEKindId { get; set; }

        public string SPEKindName { get; set; }

        public int Order { get; set; }

        public decimal SpreadingSurface { get; set; }

        /// <summary>Where the surface comes from: computed or entered by the user (the plot's IsSPE...SurfaceCalcul columns).</summary>
        public SpeCalculationOrigin IsSurfaceCalculated { get; set; }

        /// <summary>Whether the plot settings manage this kind of spreading surface (the settings' IsSPE...Managed value).</summary>
        public short? IsManaged { get; set; }
    }
}
