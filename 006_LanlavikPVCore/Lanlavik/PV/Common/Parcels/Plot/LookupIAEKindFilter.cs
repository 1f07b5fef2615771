/*
 * Holds the criteria that narrow a lookup of IAE kinds, on top of the int-keyed filter base it
 * extends: a sheet, an object kind, a kind id, an optional islet, plots to leave out and two
 * visibility switches.
 */
using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the IAE kinds (agro-ecological infrastructures).</summary>
    public class LookupIAEKindFilter : LookupFilterBase<int>
    {
        public SIEKindSheet SIEKindSheet { get; set; }

        public ObjectKind ObjectKind { get; set; }

        public int SIEKindId { get; set; }

        public Guid? IsletId { get; set; }

        public List<Guid> ExcludedPlotIds { get; set; }

        public bool ShowHidden { get; set; }

        public bool ShowVisible { get; set; }
    }
}
