using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The plots of a plot's history.</summary>
    public class PlotHistoryItemCollection : List<PlotHistoryItem>
    {
    }
}
