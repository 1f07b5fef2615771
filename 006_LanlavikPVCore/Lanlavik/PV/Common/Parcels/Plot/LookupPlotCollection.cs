using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    public class LookupPlotCollection : List<LookupPlot>
    {
    }
}
