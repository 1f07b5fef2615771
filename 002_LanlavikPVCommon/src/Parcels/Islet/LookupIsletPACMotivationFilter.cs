using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Islet
{
    /// <summary>Filter of the islet PAC motivation lookup.</summary>
    public class LookupIsletPACMotivationFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
