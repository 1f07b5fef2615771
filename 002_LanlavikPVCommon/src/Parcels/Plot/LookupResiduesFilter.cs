using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the residues lookup.</summary>
    public class LookupResiduesFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
