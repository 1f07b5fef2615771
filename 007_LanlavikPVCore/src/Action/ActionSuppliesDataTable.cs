/*
 * Builds and fills a DataTable of action-supply rows, one per ActionSuppliesData. Create declares
 * fifteen columns, and Insert maps each property into the column of the same name, turning each
 * absent optional value into DBNull.Value. Because Insert addresses columns by name, the table it
 * receives must come from Create.
 */
using System;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Action
{
    public static class ActionSuppliesTable
    {
        public static DataTable Create()
        {
            var tbl = new DataTable();
            // The invariant locale makes the table's culture-sensitive string comparisons
            // independent of the current thread culture; on any failure the partial table is
            // disposed before the exception is rethrown.
            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("ActionId", typeof(Guid));
                tbl.Columns.Add("SupplyId", typeof(Guid));
                tbl.Columns.Add("TreatmentKindId", typeof(Guid));
                tbl.Columns.Add("TargetId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("Pmg", typeof(decimal));
                tbl.Columns.Add("Comment", typeof(string));
                tbl.Columns.Add("FertilizerApplicationMethodId", typeof(short));
                tbl.Columns.Add("R10Waste", typeof(string));
                tbl.Columns.Add("SludgeApplication", typeof(bool));
                tbl.Columns.Add("ProducerId", typeof(Guid));
                tbl.Columns.Add("TreatmentOriginId", typeof(short));
                tbl.Columns.Add("TreatmentDate", typeof(DateTime));
                tbl.Columns.Add("EffluentTreatmentId", typeof(short));
                tbl.Columns.Add("DelayAfterApplication", typeof(int));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }
        public static void Insert(DataTable tbl, ActionSuppliesData data)
        {
            var row = tbl.NewRow();
            row["DomainId"] = data.DomainId;
            row["ActionId"] = data.ActionId;
            row["SupplyId"] = data.SupplyId;
            // A nullable member with no value is stored as DBNull.Value, the DataTable form of a
            // missing value; with a value, the underlying value is stored. For example, a null
            // TargetId gives DBNull in TargetId, while SupplyId, which is not nullable, is always
            // written.
            if (data.TargetId.HasValue)
                row["TargetId"] = data.TargetId;
            else
                row["TargetId"] = DBNull.Value;

            if (data.TreatmentKindId.HasValue)
                row["TreatmentKindId"] = data.TreatmentKindId;
            else
                row["TreatmentKindId"] = DBNull.Value;

            if (data.Pmg.HasValue)
                row["Pmg"] = data.Pmg;
            else
                row["Pmg"] = DBNull.Value;

            row["Comment"] = data.Comment;

            if (data.FertilizerApplicationMethodId.HasValue)
                row["FertilizerApplicationMethodId"] = data.FertilizerApplicationMethodId;
            else
                row["FertilizerApplicationMethodId"] = DBNull.Value;
            // R10Waste is a string, so the test is for null rather than HasValue; an empty string
            // is kept as an empty string, not DBNull.
            if (data.R10Waste != null)
                row["R10Waste"] = data.R10Waste;
            else
                row["R10Waste"] = DBNull.Value;

            if (data.SludgeApplication.HasValue)
                row["SludgeApplication"] = data.SludgeApplication;
            else
                row["SludgeApplication"] = DBNull.Value;

            if (data.ProducerId.HasValue)
                row["ProducerId"] = data.ProducerId;
            else
                row["ProducerId"] = DBNull.Value;

            if (data.TreatmentOriginId.HasValue)
                row["TreatmentOriginId"] = data.TreatmentOriginId;
            else
                row["TreatmentOriginId"] = DBNull.Value;

            if (data.TreatmentDate.HasValue)
                row["TreatmentDate"] = data.TreatmentDate;
            else
                row["TreatmentDate"] = DBNull.Value;

            if (data.EffluentTreatmentId.HasValue)
                row["EffluentTreatmentId"] = data.EffluentTreatmentId;
            else
                row["EffluentTreatmentId"] = DBNull.Value;

            if (data.DelayAfterApplication.HasValue)
                row["DelayAfterApplication"] = data.DelayAfterApplication;
            else
                row["DelayAfterApplication"] = DBNull.Value;

            // The row only joins the table here; until this call NewRow returns a detached row
            // that follows the table's schema.
            tbl.Rows.Add(row);
        }
    }
    /// <summary>
    /// Carrier for one supply line of an action; its nullable members map to the optional columns
    /// that ActionSuppliesTable.Insert fills with DBNull when empty.
    /// </summary>
    public class ActionSuppliesData
    {
        public int DomainId { get; set; }
        public Guid ActionId { get; set; }
        public Guid SupplyId { get; internal set; }
        public Guid? TargetId { get; internal set; }
        public Guid? TreatmentKindId { get; internal set; }
        public decimal? Pmg { get; internal set; }
        public string Comment { get; internal set; }
        public short? FertilizerApplicationMethodId { get; internal set; }
        public string R10Waste { get; internal set; }
        public bool? SludgeApplication { get; internal set; }
        public Guid? ProducerId { get; internal set; }
        public short? TreatmentOriginId { get; set; }
        public DateTime? TreatmentDate { get; set; }
        public short? EffluentTreatmentId { get; set; }
        public int? DelayAfterApplication { get; internal set; }
    }

}
