/*
 * A named List of LookupCadastralPlot with only the implicit parameterless constructor.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.CadastralPlot
{
    public class LookupCadastralPlotCollection : List<LookupCadastralPlot>
    {
    }
}
