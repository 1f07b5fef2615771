/*
 * Builds a DataTable of action-support rows and fills it from ActionSupportsData. Create declares
 * twelve columns and Insert writes them by name, storing DBNull.Value for each optional identifier
 * that has no value, so the table given to Insert must come from Create.
 */
using System;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Action
{
    public static class ActionSupportsTable
    {
        public static DataTable Create()
        {
            var tbl = new DataTable();
            // The invariant locale keeps string comparisons in the table independent of the thread
            // culture; a partial table is disposed if column setup throws.
            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("ActionId", typeof(Guid));
                tbl.Columns.Add("SupportId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(int));

                tbl.Columns.Add("SPEKindId", typeof(Guid));
                tbl.Columns.Add("ZNTKindId", typeof(Guid));
                tbl.Columns.Add("GrowthStageId", typeof(Guid));

                tbl.Columns.Add("WorkedSurface", typeof(decimal));
                tbl.Columns.Add("SupportOrder", typeof(int));
                tbl.Columns.Add("Comment", typeof(string));
                tbl.Columns.Add("RecognitionId", typeof(Guid));
                tbl.Columns.Add("GuidanceId", typeof(Guid));
                tbl.Columns.Add("PhenologicalStageId", typeof(short));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }
        public static void Insert(DataTable tbl, ActionSupportsData data)
        {
            var row = tbl.NewRow();
            row["ActionId"] = data.ActionId;
            row["SupportId"] = data.SupportId;
            row["DomainId"] = data.DomainId;
            row["WorkedSurface"] = data.WorkedSurface;
            row["SupportOrder"] = data.SupportOrder;
            row["Comment"] = data.Comment;
            // The RecognitionId column takes the data's Id property; ActionSupportsData has no
            // member named RecognitionId.
            row["RecognitionId"] = data.Id;

            // Each nullable member becomes DBNull.Value when empty, so a null GuidanceId,
            // GrowthStageId, SPEKindId, ZNTKindId or PhenologicalStageId is a missing value in the
            // row rather than Guid.Empty or zero.
            if (data.GuidanceId.HasValue)
                row["GuidanceId"] = data.GuidanceId;
            else
                row["GuidanceId"] = DBNull.Value;

            if (data.GrowthStageId.HasValue)
                row["GrowthStageId"] = data.GrowthStageId;
            else
                row["GrowthStageId"] = DBNull.Value;

            if (data.SPEKindId.HasValue)
                row["SPEKindId"] = data.SPEKindId;
            else
                row["SPEKindId"] = DBNull.Value;

            if (data.ZNTKindId.HasValue)
                row["ZNTKindId"] = data.ZNTKindId;
            else
                row["ZNTKindId"] = DBNull.Value;

            if (data.PhenologicalStageId.HasValue)
                row["PhenologicalStageId"] = data.PhenologicalStageId;
            else
                row["PhenologicalStageId"] = DBNull.Value;

            tbl.Rows.Add(row);
        }
    }
    /// <summary>
    /// Carrier for one support of an action; Id is written to the RecognitionId column and the
    /// nullable members to the optional columns.
    /// </summary>
    public class ActionSupportsData
    {
       
        public Guid ActionId { get; set; }
        public Guid SupportId { get; set; }
        public int DomainId { get; set; }
        public decimal WorkedSurface { get; set; }
        public int SupportOrder { get; set; }
        public string Comment { get; set; }
        public Guid Id { get; set; }
        public Guid? GuidanceId { get; set; }
        public Guid? GrowthStageId { get; set; }
        public Guid? SPEKindId { get; set; }
        public Guid? ZNTKindId { get; set; }
        public short? PhenologicalStageId { get; set; }
    }

}
