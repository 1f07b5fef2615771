/*
 * Builds an in-memory DataTable of Mileos plot data, one row per call. Create lays out twelve
 * typed columns under the invariant culture. Insert adds a row keyed by the caller's plot and
 * domain identifiers and takes every other value from a PlotMileos, passing each through
 * SqlQueryService.GetDataTableParameter. Insert addresses columns by name, so the table must come
 * from Create, and a column renamed or retyped has to change in both methods.
 */
using System;
using System.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class PlotMileosDataTable
    {
        public static DataTable Create()
        {
            // If adding a column throws, the partly built table is disposed before the exception
            // is rethrown. On success the caller owns the returned table and is responsible for
            // disposing it.
            var tbl = new DataTable();
            try
            {
                tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
                tbl.Columns.Add("PlotId", typeof(System.Guid));
                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("Raising30PercentDate", typeof(System.DateTime));
                tbl.Columns.Add("ActiveGrowthDate", typeof(System.DateTime));
                tbl.Columns.Add("StabilizedGrowthDate", typeof(System.DateTime));
                tbl.Columns.Add("HaulmSenescenceDate", typeof(System.DateTime));
                tbl.Columns.Add("HaulmStrippingDate", typeof(System.DateTime));
                tbl.Columns.Add("WeatherStationConstructor", typeof(String));
                tbl.Columns.Add("StationConstructorCode", typeof(String));
                tbl.Columns.Add("MileosPlotId", typeof(int));
                tbl.Columns.Add("ObservationDate", typeof(System.DateTime));
                tbl.Columns.Add("MileosTechnicianId", typeof(System.Guid));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }

        /// <summary>
        /// Every column name written here must match one added in Create, because the DataRow
        /// indexer throws ArgumentException for an unknown name. The plotMileos argument is
        /// dereferenced field by field, so a null one throws before the row reaches tbl.Rows.
        /// </summary>
        public static void Insert(DataTable tbl, Guid plotId, int domainId, PlotMileos plotMileos)
        {
            DataRow row;
            row = tbl.NewRow();
            row["PlotId"] = plotId;
            row["DomainId"] = domainId;
            row["Raising30PercentDate"] = SqlQueryService.GetDataTableParameter<System.DateTime>(plotMileos.Raising30PercentDate);
            row["ActiveGrowthDate"] = SqlQueryService.GetDataTableParameter<System.DateTime>(plotMileos.ActiveGrowthDate);
            row["StabilizedGrowthDate"] = SqlQueryService.GetDataTableParameter<System.DateTime>(plotMileos.StabilizedGrowthDate);
            row["HaulmSenescenceDate"] = SqlQueryService.GetDataTableParameter<System.DateTime>(plotMileos.HaulmSenescenceDate);
            row["HaulmStrippingDate"] = SqlQueryService.GetDataTableParameter<System.DateTime>(plotMileos.HaulmStrippingDate);
            // The two string fields pass an extra null argument to GetDataTableParameter, unlike
            // the date, integer and Guid fields.
            row["WeatherStationConstructor"] = SqlQueryService.GetDataTableParameter<String>(plotMileos.WeatherStationConstructor, null);
            row["StationConstructorCode"] = SqlQueryService.GetDataTableParameter<String>(plotMileos.StationConstructorCode, null);
            row["MileosPlotId"] = SqlQueryService.GetDataTableParameter<int>(plotMileos.MileosPlotId);
            row["ObservationDate"] = SqlQueryService.GetDataTableParameter<System.DateTime>(plotMileos.ObservationDate);
            row["MileosTechnicianId"] = SqlQueryService.GetDataTableParameter(plotMileos.MileosTechnicianId);
            tbl.Rows.Add(row);
        }
    }
}
