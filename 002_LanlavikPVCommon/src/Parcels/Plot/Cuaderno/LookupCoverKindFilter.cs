using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Cuaderno
{
    /// <summary>Filter of the cover kind lookup.</summary>
    public class LookupCoverKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
    }
}
