/*
 * Builds an in-memory DataTable whose columns describe a plot: plot id, domain id, two
 * coordinates, a farming practice code and an organic agriculture conduct code. Create must run
 * first to get the column layout, and Insert then adds one row per call. Insert writes longitude
 * into XCoordinate and latitude into YCoordinate, and passes each optional value through
 * SqlQueryService.GetDataTableParameter. Two private helpers turn the nullable enum fields into
 * nullable int and short values, so a missing value stays null instead of becoming zero.
 */
namespace Lanlavik.PV.Core.Parcels.Plot
{
	using System;
	using System.Data;
	using Lanlavik.Collections;
	using Lanlavik.PV.Common.Action.Cuaderno;
	using Lanlavik.PV.Common.DalTools;
	using Lanlavik.PV.Common.Loader;
	using Lanlavik.PV.Common.Parcels;
	using Lanlavik.PV.Common.Parcels.Plot;

	public static class PlotDescriptionDataTable
	{
		/// <summary>
		/// Creates the plot description data table.
		/// </summary>
		/// <returns></returns>
		public static global::System.Data.DataTable Create()
		{
            global::System.Data.DataTable tbl = new global::System.Data.DataTable();
			
			// If adding a column throws, the half-built table is disposed before the exception is
			// rethrown, so the caller never receives a table with only some of its columns.
			try
			{
				// Invariant culture keeps the table's formatting and comparisons the same whatever
				// the culture of the machine running it.
				tbl.Locale = global::System.Globalization.CultureInfo.InvariantCulture;
				tbl.Columns.Add("PlotId", typeof(global::System.Guid));
				tbl.Columns.Add("DomainId", typeof(int));
				tbl.Columns.Add("XCoordinate", typeof(decimal));
				tbl.Columns.Add("YCoordinate", typeof(decimal));
				tbl.Columns.Add("FarmingPracticeId", typeof(int));
				tbl.Columns.Add("OrganicAgricultureConductId", typeof(short));
			}
			catch
			{
				tbl.Dispose();
				throw;
			}

			return tbl;
		}

		/// <summary>
		/// Insert Plot Geometric Descriptions.
		/// </summary>
		/// <param name="tbl">Plot data table.</param>
		/// <param name="plotId">Plot id.</param>
		/// <param name="domainId">Domain id.</param>
		/// <param name="plotDescription">A PlotDescription instance.</param>
		public static void Insert(global::System.Data.DataTable tbl, Guid plotId, int domainId, PlotDescription plotDescription)
		{
			global::System.Data.DataRow row = tbl.NewRow();
			row["PlotId"] = plotId;
			row["DomainId"] = domainId;
			// Longitude is the X axis and latitude the Y axis, so swapping these two lines would
			// transpose every stored point.
			row["XCoordinate"] = SqlQueryService.GetDataTableParameter(plotDescription.Longitude);
			row["YCoordinate"] = SqlQueryService.GetDataTableParameter(plotDescription.Latitude);
			row["FarmingPracticeId"] = SqlQueryService.GetDataTableParameter(PlotDescriptionDataTable.GetFarmingPractice(plotDescription.FarmingPracticeId));
			row["OrganicAgricultureConductId"] = SqlQueryService.GetDataTableParameter(PlotDescriptionDataTable.GetOrganicAgricultureConduct(plotDescription.OrganicAgricultureConductId));
			tbl.Rows.Add(row);
		}

		/// <summary>
		/// A null practice gives a null int, and a set practice gives its underlying enum value as
		/// an int.
		/// </summary>
		private static global::System.Nullable<int> GetFarmingPractice(global::System.Nullable<FarmingPractice> farmingPractice)
		{
			if (farmingPractice.HasValue)
			{
				return (int)farmingPractice;
			}
			else
			{
				return default(int?);
			}
		}

		private static global::System.Nullable<short> GetOrganicAgricultureConduct(global::System.Nullable<OrganicAgricultureConduct> organicAgricultureConductId)
		{
			if (organicAgricultureConductId.HasValue)
			{
				// The enum goes through int and is then cast to short, because the
				// OrganicAgricultureConductId column is typed short.
				return (short)(int)organicAgricultureConductId;
			}
			else
			{
				return default(short?);
			}
		}
	}
}
