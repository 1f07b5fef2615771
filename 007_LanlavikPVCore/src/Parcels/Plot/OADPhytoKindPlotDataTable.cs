/*
 * Builds and fills the in-memory DataTable that OADPhytoDalService.Add sends as the @oadPhytoPlots
 * table-valued parameter, with one row per plot and kind pair plus the domain id.
 */
using System;
using System.Data;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class OADPhytoKindPlotDataTable
    {
        public static DataTable Create()
        {
            var tbl = new DataTable();
            try
            {
                tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;

                tbl.Columns.Add("OADPhytoKindId", typeof(int));
                tbl.Columns.Add("PlotId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(int));
            }
            catch
            {
                // If adding a column throws, the table is disposed before rethrowing, so the
                // caller never holds a half-built table.
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        public static void Insert(DataTable tbl, int domainId, Guid plotId, int oADPhytoKindId)
        {
            var row = tbl.NewRow(); ;

            row["OADPhytoKindId"] = oADPhytoKindId;
            row["PlotId"] = plotId;
            row["DomainId"] = domainId;
            tbl.Rows.Add(row);
        }
    }
}
