/*
 * Builds the DataTable sent as PV.PlotSourceTableType: Create defines the three columns, and
 * Populate adds one row per PlotSource, all stamped with the same domain id.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Lanlavik.PV.Core.Parcels.Plot.Source
{
    public static class PlotSourceTable
    {
        #region Methods

        /// <summary>
        /// Columns must keep this order and these types to match the table type; the table is
        /// disposed if setup fails, and the caller disposes it otherwise.
        /// </summary>
        public static DataTable Create()
        {
            var tbl = new DataTable();
            try
            {
                tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
                tbl.Columns.Add("PlotId", typeof(Guid));
                tbl.Columns.Add("SourceId", typeof(short));
                tbl.Columns.Add("DomainId", typeof(int));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary>
        /// No filtering or deduplication: two entries for the same plot give two rows.
        /// </summary>
        public static void Populate(DataTable tbl, IEnumerable<PlotSource> plotSources, int domainId)
        {
            foreach (var plotSource in plotSources)
            {
                var row = tbl.NewRow();
                row["DomainId"] = domainId;
                row["PlotId"] = plotSource.PlotId;
                row["SourceId"] = plotSource.SourceId;
                tbl.Rows.Add(row);
            }
        }

        #endregion
    }
}
