using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The changes made to plots during an update, one entry per plot id.</summary>
    public class PlotChanges
    {
        private readonly Dictionary<Guid, PlotChange> _changes = new Dictionary<Guid, PlotChange>();

        /// <summary>The changes of the plot, made empty on first use.</summary>
        public PlotChange Get(Guid plotId)
        {
            if (!_changes.TryGetValue(plotId, out PlotChange change))
            {
                change = new PlotChange();
                _changes.Add(plotId, change);
            }
            return change;
        }
    }
}
