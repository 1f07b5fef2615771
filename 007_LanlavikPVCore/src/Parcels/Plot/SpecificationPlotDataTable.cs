/*
 * Builds a DataTable that links specifications to a plot. Create defines five columns under the
 * invariant culture, and Insert adds one row per PlotSpecification. Each row copies the
 * specification's id and contract number and shares the plot, domain and attachment date supplied
 * by the caller.
 */
using System;
using System.Data;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.DalTools;
using System.Globalization;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public static class SpecificationPlotDataTable
    {
        public static DataTable Create()
        {
            // A failure while adding a column disposes the table and rethrows. Otherwise the
            // caller owns the returned table.
            var tbl = new DataTable();
            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("SpecificationId", typeof(System.Guid));
                tbl.Columns.Add("PlotId", typeof(System.Guid));
                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("ContractNumber", typeof(System.String));
                tbl.Columns.Add("AttachementUTCDate", typeof(System.DateTime));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }


        /// <summary>
        /// An empty plotSpecifications adds no rows, and a null one throws when enumerated. For
        /// example, three specifications produce three rows with the same PlotId, DomainId and
        /// AttachementUTCDate.
        /// </summary>
        public static void Insert(DataTable tbl, int domainId, Guid plotId, IEnumerable<PlotSpecification> plotSpecifications, DateTime attachementUtcDate)
        {
            foreach (var plotSpecification in plotSpecifications)
            {
                DataRow row = tbl.NewRow();
                row["SpecificationId"] = plotSpecification.SpecificationId;
                row["PlotId"] = plotId;
                row["DomainId"] = domainId;
                row["ContractNumber"] = plotSpecification.ContractNumber;
                row["AttachementUTCDate"] = attachementUtcDate;
                tbl.Rows.Add(row);
            }
        }
    }
}
