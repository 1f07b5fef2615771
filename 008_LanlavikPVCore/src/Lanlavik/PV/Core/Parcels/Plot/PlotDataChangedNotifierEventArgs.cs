using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Carries the plots added, updated and deleted by one save, as the plot notifier
    /// (ParcelsDataChangedNotifierDescriptions.PlotDataNotifierChangedDescription) sends them.
    /// </summary>
    public class PlotDataChangedNotifierEventArgs : EventArgs
    {
        public PlotDataChangedNotifierEventArgs(List<Common.Parcels.Plot.Plot> added, List<Common.Parcels.Plot.Plot> updated, List<Common.Parcels.Plot.Plot> deleted)
        {
            Added = added;
            Updated = updated;
            Deleted = deleted;
        }

        public List<Common.Parcels.Plot.Plot> Added { get; private set; }

        public List<Common.Parcels.Plot.Plot> Updated { get; private set; }

        public List<Common.Parcels.Plot.Plot> Deleted { get; private set; }
    }
}
