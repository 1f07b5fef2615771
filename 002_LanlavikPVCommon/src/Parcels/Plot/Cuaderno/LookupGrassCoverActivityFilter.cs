using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Cuaderno
{
    /// <summary>Filter of the grass cover activity lookup.</summary>
    public class LookupGrassCoverActivityFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<short>
    {
    }
}
