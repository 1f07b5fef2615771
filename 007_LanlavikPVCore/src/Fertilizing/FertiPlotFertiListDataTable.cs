/*
 * Builds and fills an in-memory DataTable of fertilizing-plot rows. Each row ties a FertiPlotId to
 * a list item id, that item's kind stored as an integer, and a domain id. Create defines the four
 * columns under the invariant culture, and Insert appends one row by addressing the column names
 * Create sets.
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
    // Methode de création de la table FertiPlotFertiListData pour stocker les FertiPlotId envoyés en param, FertilizerId/MineralId/IndicatorId/IrrigationId, la kind associé et le domainId 
    public static class FertiPlotFertiListDataTable
    {
        public static DataTable Create()
        {
            DataTable result = new DataTable();
            try
            {
                result.Locale = CultureInfo.InvariantCulture;
                result.Columns.Add("FertiPlotId", typeof(Guid));

                result.Columns.Add("FertiListDataKindId", typeof(int));
				result.Columns.Add("FertiListDataId", typeof(Guid));
				result.Columns.Add("DomainId", typeof(int));
            }
            catch
            {
                // If adding a column throws, the half-built table is disposed before the exception
                // is rethrown, so the caller never receives it.
                result.Dispose();
                throw;
            }
            return result;
        }

		public static void Insert(DataTable tbl, int domainId, Guid fertiPlotId, FertiListDataKind fertiListDataKind, Guid fertiListDataId)
		{
	        DataRow row = tbl.NewRow();
	        row["FertiPlotId"] = fertiPlotId;
	        // The kind's data value from EnumHelper.GetDataValue is parsed as an integer under the
	        // invariant culture. A value that is not an integer string makes int.Parse throw
	        // FormatException, and no row is added.
	        row["FertiListDataKindId"] = int.Parse(EnumHelper.GetDataValue(fertiListDataKind), CultureInfo.InvariantCulture);
	        row["FertiListDataId"] = fertiListDataId;
	        row["DomainId"] = domainId;
            tbl.Rows.Add(row);
        }
    }
}
