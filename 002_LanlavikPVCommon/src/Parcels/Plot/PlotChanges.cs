using System;
using System.Collections;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>The changes made to plots during an update, one entry per plot id.</summary>
    public class PlotChanges : IEnumerable<PlotChange>
    {
        private readonly Dictionary<Guid, PlotChange> _changes = new Dictionary<Guid, PlotChange>();

        /// <summary>The changes of the plot, made empty on first use.</summary>
        public PlotChange Get(Guid plotId)
        {
            if (!_changes.TryGetValue(plotId, out PlotChange change))
            {
                change = new PlotChange { Id = plotId };
                _changes.Add(plotId, change);
            }
            return change;
        }

        /// <summary>Takes in the changes of another update (a step run with its own change set): a plot's later
        /// changes are added to those already recorded.</summary>
        public void Merge(PlotChanges other)
        {
            foreach (PlotChange change in other)
            {
                Get(change.Id).Merge(change);
            }
        }

        public IEnumerator<PlotChange> GetEnumerator()
        {
            return _changes.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
