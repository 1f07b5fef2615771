/*
 * Builds an in-memory DataTable with a fixed six-column layout of cadastral plot, plot and domain
 * keys plus crop details, then appends one row per call to Insert. Insert finds columns by name,
 * so the table it receives should come from Create or have the same column names.
 */
using Lanlavik.PV.Common.DalTools;
using System;
using System.Data;
using System.Globalization;


namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Populate a datatable PlotCadastralPlotId
    /// </summary>
    public static class PlotCadastralPlotDataTable
    {
        /// <summary>
        /// Create a data table with the right structure
        /// </summary>
        public static DataTable Create()
        {
            DataTable tbl = new DataTable();
            try
            {
                // Fixing the locale to the invariant culture keeps the table's string comparisons
                // and sorting independent of the current thread's culture.
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("CadastralPlotId", typeof(System.Guid));
                tbl.Columns.Add("PlotId", typeof(System.Guid));
                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("WorkedArea", typeof(decimal));
                tbl.Columns.Add("DGCCropBeginDate", typeof(DateTime));
                tbl.Columns.Add("IdentificadorCultivo", typeof(string));
            }
            catch
            {
                // The partly built table is disposed before rethrowing so no half-formed table
                // escapes, and the bare throw keeps the original stack trace.
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary>
        /// Insert a new row in the specified table
        /// </summary>
        /// <param name="tbl">destination</param>
        public static void Insert(DataTable tbl, int domainId, Guid plotId, Guid cadastralPlotIt, decimal? workedArea, DateTime? dGCCropBeginDate, string identificadorCultivo)
        {
            // NewRow gives a detached row with the table's schema, which only joins the table at
            // Rows.Add below.
            DataRow r = tbl.NewRow();
            r["CadastralPlotId"] = cadastralPlotIt;
            r["PlotId"] = plotId;
            r["DomainId"] = domainId;
            r["WorkedArea"] = SqlQueryService.GetDataTableParameter(workedArea);
            r["DGCCropBeginDate"] = SqlQueryService.GetDataTableParameter(dGCCropBeginDate);
            r["IdentificadorCultivo"] = SqlQueryService.GetDataTableParameter(identificadorCultivo);
            tbl.Rows.Add(r);
        }
    }
}
