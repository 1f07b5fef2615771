/*
 * Builds a four-column DataTable linking a plot to a ZNT kind with an optional spreading surface.
 * The table is created once with Create and filled with one row per Insert call, and the column
 * names in Insert must match those in Create.
 */
using System;
using System.Data;

using Lanlavik.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	public static class PlotZntKindDataTable
	{
		public static DataTable Create()
		{
			DataTable tbl = new DataTable();
			try
			{
				tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
				tbl.Columns.Add("ZNTKindId", typeof(Guid));

				tbl.Columns.Add("PlotId", typeof(Guid));

				tbl.Columns.Add("DomainId", typeof(int));

				tbl.Columns.Add("SpreadingSurface", typeof(decimal));

			}
			catch
			{
				tbl.Dispose();
				throw;
			}
			return tbl;
		}

		public static void Insert(DataTable tbl, Int32 domainId, Guid plotId, Guid zntKindId, decimal? spreadingSurface)
		{
			DataRow r = tbl.NewRow();

			r["ZNTKindId"] = zntKindId;
			r["PlotId"] = plotId;
			r["DomainId"] = domainId;
			// Only the nullable surface goes through GetDataTableParameter; the ids and the domain
			// are written as given.
			r["SpreadingSurface"] = SqlQueryService.GetDataTableParameter(spreadingSurface);

			tbl.Rows.Add(r);
		}
	}
}
