using System;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Spreading surface of a plot for one ZNT kind.</summary>
    public class PlotZNTSpreadingSurface
    {
        public Guid ZNTKindId { get; set; }

        public string Name { get; set; }

        public int Order { get; set; }

        public decimal SpreadingSurface { get; set; }

        /// <summary>The surface was computed (PV.Plot_ZNTKind.IsCalculated), not entered.</summary>
        public bool IsCalculated { get; set; }
    }
}
