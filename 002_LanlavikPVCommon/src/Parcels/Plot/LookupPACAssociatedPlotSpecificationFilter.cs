using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the associated plot PAC specification lookup.</summary>
    public class LookupPACAssociatedPlotSpecificationFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
