using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>Filter of the surfaces of plots an action can be done on: the plots, or the surfaces asked for by their key
    /// (kind and plot); the spreading surface kinds (SPE, ZNT) the user manages; the kinds of surface; the unit of the
    /// surfaces read.</summary>
    public class LookupPlotSurfaceKindFilter : LookupFilterBase<EntityKey>
    {
        public HashSet<Guid> PlotIds { get; set; }

        public SurfaceKinds SurfaceKinds { get; set; }

        public Lanlavik.PV.Common.List.Unit.UnitConversionMode UnitConversionMode { get; set; }

        public bool IsSPEManaged { get; set; }

        public bool IsSPEManureManaged { get; set; }

        public bool IsSPELiquidManureManaged { get; set; }

        public bool IsSPEOtherManaged { get; set; }

        public bool IsZNTManaged { get; set; }
    }
}
