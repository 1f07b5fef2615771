using Lanlavik.Data;
using Lanlavik.PV.Common.Fertilizing;
using System;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Fertilizing
{
    //***********************************************************************************************//
    //PTSWDD-124417 : Plan de fumure : Performance : Gestion des épandages
    // Methode de création de la table FertiPlotFertiMethodData pour stocker les FertiPlotId envoyés en param,
    // les fertiMethodId et le domainId
    public static class FertiPlotFertiMethodDataTable
    {
        public static DataTable Create()
        {
            DataTable result = new DataTable();
            try
            {
                // Invariant locale keeps value formatting independent of the server culture.
                result.Locale = CultureInfo.InvariantCulture;
                result.Columns.Add("FertiPlotId", typeof(Guid));

                result.Columns.Add("FertiMethodId", typeof(Guid));
                result.Columns.Add("DomainId", typeof(int));
            }
            catch
            {
                result.Dispose();
                throw;
            }
            return result;
        }

        /// <summary>
        /// Rows with an empty method id are skipped silently, so a plot may have no row in this
        /// table.
        /// </summary>
        public static void Insert(DataTable tbl, int domainId, Guid fertiPlotId, Guid fertiMethodId)
        {
            if (!fertiMethodId.IsNullOrEmpty())
			{
				DataRow row = tbl.NewRow();
				row["FertiPlotId"] = fertiPlotId;
				row["FertiMethodId"] = fertiMethodId;
				row["DomainId"] = domainId;
				tbl.Rows.Add(row);
			}
        }
    }
}
