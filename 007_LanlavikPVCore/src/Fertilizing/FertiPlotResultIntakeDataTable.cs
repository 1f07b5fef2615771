/*
 * Builds and fills a DataTable of intake doses for each fertilizing plot, plot and fertilizing
 * element, with the domain id passed by the caller. Create defines eight columns, four of them
 * decimal doses, under the invariant culture. Insert adds one row with every column set,
 * addressing each column by the name Create gives it, so the table must come from Create.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using System;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Fertilizing
{
    //***********************************************************************************************//
    //PTSWDD-124417 : Plan de fumure : Performance : Gestion des épandages
    // Methode de création de la table FertiPlotResultIntakeData pour stocker les FertiPlotId, le domainId, le FertiElementId et les doses 
    public static class FertiPlotResultIntakeDataTable
    {
        public static DataTable Create()
        {
            DataTable result = new DataTable();
            try
            {
                result.Locale = CultureInfo.InvariantCulture;
                result.Columns.Add("FertiPlotId", typeof(Guid));

                result.Columns.Add("PlotId", typeof(Guid));
                result.Columns.Add("FertiElementId", typeof(int));
                result.Columns.Add("DomainId", typeof(int));
                result.Columns.Add("OrganicIntakeDose", typeof(decimal));
                result.Columns.Add("MineralIntakeDose", typeof(decimal));
                result.Columns.Add("OrganicTotalIntakeDose", typeof(decimal));
                result.Columns.Add("MineralTotalIntakeDose", typeof(decimal));
            }
            catch
            {
                // If adding a column throws, the partly built table is disposed and the exception
                // is rethrown, so no caller holds an undisposed table.
                result.Dispose();
                throw;
            }
            return result;
        }

        public static void Insert(DataTable tbl, int domainId, Guid fertiPlotId, Guid plotId, FertiElements fertiElement, decimal organicDose, decimal mineralDose, decimal organicTotalDose, decimal mineralTotalDose)
        {
            DataRow row = tbl.NewRow();
            row["FertiPlotId"] = fertiPlotId;
            row["PlotId"] = plotId;
            row["DomainId"] = domainId;
            // The element's data value is parsed as an integer under the invariant culture; a
            // non-integer value throws FormatException before the row is added.
            row["FertiElementId"] = int.Parse(EnumHelper.GetDataValue(fertiElement), CultureInfo.InvariantCulture);
			// The first two doses fill the intake columns and the last two fill the total columns.
			// The four arguments share one decimal type, so swapping them at the call site would
			// not be caught.
			row["OrganicIntakeDose"] = organicDose;
			row["MineralIntakeDose"] = mineralDose;
			row["OrganicTotalIntakeDose"] = organicTotalDose;
			row["MineralTotalIntakeDose"] = mineralTotalDose;
			tbl.Rows.Add(row);
        }
    }
}
