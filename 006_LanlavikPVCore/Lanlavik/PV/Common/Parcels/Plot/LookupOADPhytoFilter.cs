using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the crop-protection advice tool lookup.</summary>
    public class LookupOADPhytoFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
