using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;


namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
    /// <summary>
    /// 	<para>Instance de DataTable pour les analyses de terres.</para>
    /// </summary>
    public static class SoilAnalysisDataTable
    {
        #region Statics methods
        /// <summary>
        /// Builds an empty table for the element values of soil analyses; names and types must
        /// match the database table type.
        /// </summary>
        public static DataTable Create()
        {
            var tbl = new DataTable();
            // If adding a column throws, the partly built table is disposed before rethrowing.
            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("SoilAnalysisId", typeof(Guid));
                tbl.Columns.Add("AnalysisDataId", typeof(int));
                tbl.Columns.Add("AnalysisMethodId", typeof(int));
                tbl.Columns.Add("UnitId", typeof(Guid));
                tbl.Columns.Add("ElementContentClassId", typeof(int));
                tbl.Columns.Add("AnalysisValue", typeof(decimal));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }


        /// <param name="datas">Liste des analyses de terres à insérer dans la table.</param>
        internal static void Insert(DataTable tbl, List<SoilAnalysisDalService.SoilAnalyseItem> datas)
        {
            // Adds one row per item in list order; items are not grouped or checked for
            // duplicates.
            foreach (SoilAnalysisDalService.SoilAnalyseItem data in datas)
                Insert(tbl, data);
        }

        /// <summary>
        ///     Charger les données pour le type table passée en paramètre.
        /// </summary>
        /// <param name="tbl">Le type de données de la table devant contenir les analyses de terres.</param>
        /// <param name="data">Objet définissant l'analyse à insérer dans la table.</param>
        internal static void Insert(DataTable tbl, SoilAnalysisDalService.SoilAnalyseItem data)
        {
            var dr = tbl.NewRow();
            dr["SoilAnalysisId"] = data.Id;
            dr["AnalysisDataId"] = data.ElementId;
            dr["AnalysisMethodId"] = data.MethodId;
            // Unlike the irrigation-water rows, UnitId is copied as given, with no replacement of
            // a null or empty unit.
            dr["UnitId"] = data.UnitId;
            // A missing content class or value is written as DBNull, so the row is still added.
            if (!data.ElementContentClassId.HasValue)
                dr["ElementContentClassId"] = DBNull.Value;
            else
                dr["ElementContentClassId"] = data.ElementContentClassId;
            if (data.Value != null)
                dr["AnalysisValue"] = data.Value;
            else
                dr["AnalysisValue"] = DBNull.Value;

            tbl.Rows.Add(dr);
        }
        #endregion Statics methods
    }
}
