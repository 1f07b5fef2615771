/*
 * Turns soil analyses into rows of an in-memory table holding the analysis header columns. Create
 * builds the empty twelve-column schema with the invariant locale, and the Insert overloads add
 * one row per analysis, scaling the sampling depth by a factor the caller supplies. Insert writes
 * by column name, so it expects a table with the columns Create adds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using Lanlavik.PV.Common.Analysis.SoilAnalysis;


namespace Lanlavik.PV.Core.Analysis.SoilAnalysis
{
	using SoilAnalysis = Lanlavik.PV.Common.Analysis.SoilAnalysis.SoilAnalysis;

	public static class SoilAnalysisTable
	{
		public static DataTable Create()
		{
			var tbl = new DataTable();
			try
			{
				tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("Id", typeof (Guid));
                tbl.Columns.Add("ImageId", typeof (Guid));
                tbl.Columns.Add("MapObjectId", typeof(Guid));
                tbl.Columns.Add("FarmGroupId", typeof (Guid));
                tbl.Columns.Add("LaboratoryId", typeof (Guid));
				tbl.Columns.Add("AnalysisDate", typeof (DateTime));
				tbl.Columns.Add("CollectDate", typeof(DateTime));
                tbl.Columns.Add("Name", typeof (String));
                tbl.Columns.Add("Number", typeof (String));
                tbl.Columns.Add("SamplingDepth", typeof (Decimal));
                tbl.Columns.Add("Comment", typeof (String));
                tbl.Columns.Add("IsVisible", typeof(Int16));
            }
			catch
			{
				// A failure while adding columns disposes the table and rethrows, so no partly
				// built table escapes.
				tbl.Dispose();
				throw;
			}
			return tbl;
		}

		#region Statics methods
		internal static void Insert(DataTable tbl, IList<SoilAnalysis> soilAnalysis, decimal unitConversion)
		{
			// The same unitConversion factor is applied to every analysis in the list.
			foreach (SoilAnalysis analysis in soilAnalysis)
				Insert(tbl, analysis, unitConversion);
		}

		internal static void Insert(DataTable tbl, SoilAnalysis soilAnalysis, decimal unitConversion)
		{
			DataRow dr = tbl.NewRow();
			dr["Id"] = soilAnalysis.Id;
		    dr["ImageId"] = soilAnalysis.Description.ImageId;
		    // Map object and laboratory ids that IsNullOrEmpty reports as missing are stored as
		    // DBNull.
		    if (soilAnalysis.MapObjectId.IsNullOrEmpty())
		        dr["MapObjectId"] = DBNull.Value;
		    else
		        dr["MapObjectId"] = soilAnalysis.MapObjectId;
            dr["FarmGroupId"] = soilAnalysis.Description.FarmGroupId;
            if (soilAnalysis.Description.LaboratoryId.IsNullOrEmpty())
                dr["LaboratoryId"] = DBNull.Value;
            else
                dr["LaboratoryId"] = soilAnalysis.Description.LaboratoryId;
            dr["AnalysisDate"] = soilAnalysis.Description.Date;
            dr["CollectDate"] = (soilAnalysis.Description.CollectDate == null) ? (object)DBNull.Value : soilAnalysis.Description.CollectDate.Value;
            if (String.IsNullOrEmpty(soilAnalysis.Description.Name))
                dr["Name"] = DBNull.Value;
            else
                dr["Name"] = soilAnalysis.Description.Name;
            if(String.IsNullOrEmpty(soilAnalysis.Description.Number))
                dr["Number"] = DBNull.Value;
            else
                dr["Number"] = soilAnalysis.Description.Number;
            // The depth is multiplied by unitConversion before it is stored, so a depth of 30 with
            // a factor of 0.01 gives 0.30; a null depth stays DBNull and is not scaled.
            if (soilAnalysis.Description.SamplingDepth != null)
                dr["SamplingDepth"] = soilAnalysis.Description.SamplingDepth.Value * unitConversion;
            else
                dr["SamplingDepth"] = DBNull.Value;
            if(String.IsNullOrEmpty(soilAnalysis.Description.Comment))
                dr["Comment"] = DBNull.Value;
            else
                dr["Comment"] = soilAnalysis.Description.Comment;

            // The Int16 column receives 1 for true and 0 for false; because the test is != false,
            // a null flag, if the property allows one, also gives 1.
            dr["IsVisible"] = (soilAnalysis.Description.IsVisible != false) ? 1 : 0;

			tbl.Rows.Add(dr);
		}
		#endregion Statics methods
	}
}
