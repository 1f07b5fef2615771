namespace Lanlavik.PV.Core.Parcels.Plot
{
	using System;
	using System.Data;
	using Lanlavik;
	using Lanlavik.Collections;
	using Lanlavik.PV.Common.Parcels.Plot;

	/// <summary>
	/// Plot ferti method data table.
	/// </summary>
	public static class PlotFertiMethodTableType
	{
		/// <summary>
		/// Create a PlotFertiMethodTableType.
		/// </summary>
		/// <returns></returns>
		public static global::System.Data.DataTable Create()
		{
			// Column order and types must match the bulk write that consumes this table.
			global::System.Data.DataTable tbl = new global::System.Data.DataTable();

			try
			{
				tbl.Locale = global::System.Globalization.CultureInfo.InvariantCulture;
				tbl.Columns.Add("PlotId", typeof(global::System.Guid));
				tbl.Columns.Add("FertiMethodId", typeof(global::System.Guid));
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
		/// Insert Fert Method for Plot.
		/// </summary>
		/// <param name="tbl">Fert Method data table.</param>
		/// <param name="domainId">Domain id.</param>
		/// <param name="plotId">Plot id.</param>
		/// <param name="fertiMethodId">The ferti method id.</param>
		public static void Insert(global::System.Data.DataTable tbl, int domainId, Guid plotId, Guid fertiMethodId)
		{
			// Null or empty method ids add no row, so a plot without a fertilization method writes
			// nothing.
			if (!fertiMethodId.IsNullOrEmpty())
			{
				global::System.Data.DataRow row = tbl.NewRow();
				row["PlotId"] = plotId;
				row["FertiMethodId"] = fertiMethodId;
				row["DomainId"] = domainId;
				tbl.Rows.Add(row);
			}
		}
	}
}
