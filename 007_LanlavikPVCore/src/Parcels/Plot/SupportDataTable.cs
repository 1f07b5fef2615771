/*
 * Builds a three-column DataTable of support kinds per domain. The table is created with Create
 * and filled with one row per Insert call.
 */
using System;
using System.Data;

using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Action.Support;

namespace Lanlavik.PV.Core.Parcels.Plot
{
	public static class SupportDataTable
	{
		public static DataTable Create()
		{
			DataTable tbl = new DataTable();
			try
			{
				tbl.Locale = System.Globalization.CultureInfo.InvariantCulture;
				tbl.Columns.Add("Id", typeof(Guid));

				tbl.Columns.Add("SupportKindId", typeof(int));

				tbl.Columns.Add("DomainId", typeof(int));

			}
			catch
			{
				tbl.Dispose();
				throw;
			}
			return tbl;
		}

		public static void Insert(DataTable tbl, Int32 domainId, Guid id, SupportKinds kind)
		{
			DataRow r = tbl.NewRow();

			r["Id"] = id;
			r["DomainId"] = domainId;
			// The SupportKinds value is stored as its underlying int to match the int column.
			r["SupportKindId"] = (int)kind;

			tbl.Rows.Add(r);
		}
	}
}
