/*
 * Turns irrigation water analyses into rows of an in-memory table whose columns mirror the
 * analysis header. Create builds the empty twelve-column schema with the invariant locale, and the
 * Insert overloads fill it with one row per analysis. Insert writes by column name, so it expects
 * a table with the columns Create adds, and a renamed column must change in both places.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.Analysis;


namespace Lanlavik.PV.Core.Analysis.IrrigationWater
{
	public static class IrrigationWaterAnalysisTable
	{
		public static DataTable Create()
		{
			var tbl = new DataTable();
			try
			{
				tbl.Locale = CultureInfo.InvariantCulture;
				tbl.Columns.Add("Id", typeof (Guid));
				tbl.Columns.Add("FarmGroupId", typeof (Guid));
				tbl.Columns.Add("LaboratoryId", typeof (Guid));
				tbl.Columns.Add("IrrigationKindId", typeof (int));
				tbl.Columns.Add("AnalysisDate", typeof (DateTime));
				tbl.Columns.Add("CollectDate", typeof (DateTime));
				tbl.Columns.Add("Name", typeof (String));
                tbl.Columns.Add("Number", typeof(String));
                tbl.Columns.Add("Comment", typeof (String));
				tbl.Columns.Add("IsVisible", typeof (bool));
                tbl.Columns.Add("WaterOrigin", typeof(string));
                tbl.Columns.Add("PotassiumExpressionId", typeof(int));

            }
			catch
			{
				// If adding a column throws, the half-built table is disposed before the exception
				// is rethrown, so the caller owns a table only when Create returns.
				tbl.Dispose();
				throw;
			}
			return tbl;
		}

		#region Statics methods
        /// <summary>
        /// 	<para>
        /// 	    Charger les données pour le type table passée en paramètre.
        /// 	</para>
        /// </summary>
        /// <param name="tbl">Le type de données de la table devant contenir les analyses.</param>
        /// <param name="irrigationWaterAnalysis">Analyse d'eau d'irrigation à insérer.</param>
		internal static void Insert(DataTable tbl, IList<IrrigationWaterAnalysis> irrigationWaterAnalysis)
		{
			// Rows are appended in list order; a null list throws here, and an empty one adds
			// nothing.
			foreach (IrrigationWaterAnalysis analysis in irrigationWaterAnalysis)
				Insert(tbl, analysis);
		}

		/// <summary>
		/// 	<para>
		/// 	    Charger les données pour le type table passée en paramètre.
		/// 	</para>
		/// </summary>
		/// <param name="tbl">Le type de données de la table devant contenir les analyses.</param>
		/// <param name="irrigationWaterAnalysis">Analyse d'eau d'irrigation à insérer.</param>
		internal static void Insert(DataTable tbl, IrrigationWaterAnalysis irrigationWaterAnalysis)
		{
			var dr = tbl.NewRow();
			dr["Id"] = irrigationWaterAnalysis.Id;
            dr["FarmGroupId"] = irrigationWaterAnalysis.Description.FarmGroupId;
			dr["AnalysisDate"] = irrigationWaterAnalysis.Description.AnalysisDate;
			dr["CollectDate"] = irrigationWaterAnalysis.Description.CollectDate;
			dr["IsVisible"] = irrigationWaterAnalysis.Description.IsVisible;
			dr["Name"] = irrigationWaterAnalysis.Description.Name;
            // An empty laboratory id is stored as DBNull rather than Guid.Empty, so a missing
            // laboratory reads as no value in the table.
            dr["LaboratoryId"] = GuidHelper.IsEqual(Guid.Empty, irrigationWaterAnalysis.Description.LaboratoryId) ? (object)DBNull.Value
						 : irrigationWaterAnalysis.Description.LaboratoryId;
            dr["IrrigationKindId"] = irrigationWaterAnalysis.Description.IrrigationKindId == null ? (object) DBNull.Value : irrigationWaterAnalysis.Description.IrrigationKindId;
            // Number, Comment and WaterOrigin store both null and empty strings as DBNull, while
            // Name above is written as it is.
            dr["Number"] = !String.IsNullOrEmpty(irrigationWaterAnalysis.Description.Number) ? irrigationWaterAnalysis.Description.Number : (object)DBNull.Value;
            dr["Comment"] = !String.IsNullOrEmpty(irrigationWaterAnalysis.Description.Comment) ? irrigationWaterAnalysis.Description.Comment : (object)DBNull.Value;
            dr["WaterOrigin"] = !String.IsNullOrEmpty(irrigationWaterAnalysis.Elements.WaterOrigin) ? irrigationWaterAnalysis.Elements.WaterOrigin : (object)DBNull.Value;

            // An Undefined potassium expression is stored as DBNull; any other value is stored as
            // its enum integer.
            dr["PotassiumExpressionId"] = irrigationWaterAnalysis.Elements.PotassiumExpression == PotassiumExpression.Undefined ? (object)DBNull.Value : (int)irrigationWaterAnalysis.Elements.PotassiumExpression;

            // NewRow only gives a detached row with the table's schema; the row joins the table
            // here.
            tbl.Rows.Add(dr);
		}
		#endregion Statics methods
	}
}
