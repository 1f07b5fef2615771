using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.CadastralPlot
{
    /// <summary>Filter of the cadastral plots.</summary>
    public class LookupCadastralPlotFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
    }
}
