using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// PlotResultDataTable.
    /// </summary>
    public static class PlotResultDataTable
    {
        /// <summary>
        /// Creates this instance.
        /// </summary>
        /// <returns></returns>
        public static DataTable Create()
        {
            // Row layout for plot fertilizer doses; column names and order must match whatever
            // table or table type later receives it.
            DataTable tbl = new DataTable();
            try
            {
                // Invariant culture keeps the decimal dose values from depending on the server's
                // regional settings.
                tbl.Locale = CultureInfo.InvariantCulture;

                tbl.Columns.Add("PlotId", typeof(System.Guid));
                tbl.Columns.Add("FertiElementId", typeof(int));
                tbl.Columns.Add("ActionStatusId", typeof(int));
                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("OrganicIntakeDose", typeof(decimal));
                tbl.Columns.Add("MineralIntakeDose", typeof(decimal));
                tbl.Columns.Add("OrganicTotalIntakeDose", typeof(decimal));
                tbl.Columns.Add("MineralTotalIntakeDose", typeof(decimal));

            }
            catch
            {
                tbl.Dispose();
                throw;
            }

            return tbl;
        }
        /// <summary>
        /// Inserts the line to import.
        /// </summary>
        /// <param name="tbl">The TBL.</param>
        /// <param name="plotId">The plot id.</param>
        /// <param name="fertiElementId">The Fertiliser element id.</param>
        /// <param name="actionStatusId">The action status id.</param>
        /// <param name="domainId">The domain id.</param>
        /// <param name="organicDose">The organic dose.</param>
        /// <param name="mineralDose">The mineral dose.</param>
        /// <param name="organicTotalDose">The organic total dose.</param>
        /// <param name="mineralTotalDose">The mineral total dose.</param>
        public static void Insert(DataTable tbl, System.Guid plotId, int fertiElementId, int actionStatusId, int domainId, decimal organicDose, decimal mineralDose, decimal organicTotalDose, decimal mineralTotalDose)
        {
            // NewRow takes the table's schema, so the table must come from Create or the column
            // names below will not exist.
            DataRow row = tbl.NewRow();

            row["PlotId"] = plotId;
            row["FertiElementId"] = fertiElementId;
            row["ActionStatusId"] = actionStatusId;
            row["DomainId"] = domainId;
            row["OrganicIntakeDose"] = organicDose;
            row["MineralIntakeDose"] = mineralDose;
            row["OrganicTotalIntakeDose"] = organicTotalDose;
            row["MineralTotalIntakeDose"] = mineralTotalDose;

            tbl.Rows.Add(row);
        }
    }
}
