using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A plot of the history of a plot: its year, name, crop, kind, surface and realized yield.</summary>
    public class PlotHistoryItem
    {
    }
}
