/*
 * A List of PlotGraphCostItem entries with no members of its own.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot.Graph
{
    public class PlotGraphCostItemCollection : List<PlotGraphCostItem>
    {
    }
}
