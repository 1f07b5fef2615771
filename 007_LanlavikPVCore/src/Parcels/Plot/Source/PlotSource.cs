/*
 * Pairs a plot id with a source id, one row for the plot source table.
 */
using System;

namespace Lanlavik.PV.Core.Parcels.Plot.Source
{
    public sealed class PlotSource
    {
        #region Properties

        public Guid PlotId { get; set; }
        public short SourceId { get; set; }

        #endregion
    }
}
