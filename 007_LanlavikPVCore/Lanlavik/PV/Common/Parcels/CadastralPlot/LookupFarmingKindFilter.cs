using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    public class LookupFarmingKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
