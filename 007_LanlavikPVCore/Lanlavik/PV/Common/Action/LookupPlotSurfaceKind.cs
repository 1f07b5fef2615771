using System;
using Lanlavik.Data;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>A surface of a plot an action can be done on: the whole plot, a spreading (SPE) surface or a ZNT kind's
    /// surface; keyed by the kind and the plot.</summary>
    public class LookupPlotSurfaceKind
    {
        [Key]
        public Guid Id { get; set; }

        [Key]
        public Guid PlotId { get; set; }

        public string Name { get; set; }

        public string SurfaceKindCode { get; set; }

        public SurfaceKinds SurfaceKind { get; set; }

        public decimal Surface { get; set; }
    }
}
