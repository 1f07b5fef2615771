using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the SIE crop lookup.</summary>
    public class LookupSIECropFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
