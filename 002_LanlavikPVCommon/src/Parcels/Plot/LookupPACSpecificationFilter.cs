using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the PAC specification lookup.</summary>
    public class LookupPACSpecificationFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
