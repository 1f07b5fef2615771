/*
 * Builds the four-column DataTable that links an intra-plot data source to its variables with a
 * domain id and an order, and adds rows to it; Insert writes by column name, so it expects a table
 * made by Create.
 */
using System;
using System.Data;

namespace Lanlavik.PV.Core.Map
{
    public static class IntraPlotDataSourceVariableDataTable
    {
        public static DataTable Create()
        {
            DataTable dt = new DataTable();
            try
            {
                dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
                dt.Columns.Add("IntraPlotDataSourceId", typeof(Guid));
                dt.Columns.Add("VariableId", typeof(Guid));
                dt.Columns.Add("DomainId", typeof(int));
                dt.Columns.Add("VariableOrder", typeof(int));
            }
            catch
            {
                // Disposes the partly built table before rethrowing, so a failed schema setup
                // leaves no undisposed table behind.
                dt.Dispose();
                throw;
            }

            return dt;
        }

        public static void Insert(DataTable dataTable, Guid intraPlotDataSourceId, Guid variableId, int domainId, int variableOrder)
        {
            DataRow newRow = dataTable.NewRow();

            newRow["IntraPlotDataSourceId"] = intraPlotDataSourceId;
            newRow["VariableId"] = variableId;
            newRow["DomainId"] = domainId;
            newRow["VariableOrder"] = variableOrder;

            dataTable.Rows.Add(newRow);
        }
    }
}
