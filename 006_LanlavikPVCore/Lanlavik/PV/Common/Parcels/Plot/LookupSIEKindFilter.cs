using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the SIE kinds: their sheet, object kind, kind, the islet and the plots left out, and whether hidden or visible kinds are shown.</summary>
    public class LookupSIEKindFilter : LookupFilterBase<int>
    {
        public SIEKindSheet SIEKindSheet { get; set; }

        public ObjectKind ObjectKind { get; set; }

        public int SIEKindId { get; set; }

        public Guid? IsletId { get; set; }

        public List<Guid> ExcludedPlotIds { get; set; }

        public bool ShowHidden { get; set; }

        public bool ShowVisible { get; set; }

        /// <summary>The year of the harvest year the kinds are listed for (the kinds valid from 2023 on differ).</summary>
        public int YearId { get; set; }
    }
}
