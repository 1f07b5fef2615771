/*
 * Builds an in-memory DataTable of action-equipment rows and fills it one row per
 * ActionEquipmentsData. Create defines the columns and Insert writes into them by name, so the
 * table passed to Insert must come from Create.
 */
using System;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Action
{
    public static class ActionEquipmentsTable
    {
        public static DataTable Create()
        {
            var tbl = new DataTable();
            // If any column setup step throws, the partly built table is disposed and the
            // exception is rethrown, so callers never receive a half-defined table.
            try
            {
                tbl.Locale = CultureInfo.InvariantCulture;
                tbl.Columns.Add("ActionId", typeof(Guid));
                tbl.Columns.Add("SupportId", typeof(Guid));
                tbl.Columns.Add("EquipmentId", typeof(Guid));
                tbl.Columns.Add("DomainId", typeof(int));
                tbl.Columns.Add("Duration", typeof(decimal));
                tbl.Columns.Add("SupportOrder", typeof(int));
            }
            catch
            {
                tbl.Dispose();
                throw;
            }
            return tbl;
        }
        public static void Insert(DataTable tbl, ActionEquipmentsData data)
        {
            // Every field is copied straight from data with no null handling, and the Id property
            // of ActionEquipmentsData is not written into the row.
            var row = tbl.NewRow();
            row["DomainId"] = data.DomainId;
            row["ActionId"] = data.ActionId;
            row["SupportId"] = data.SupportId;
            row["EquipmentId"] = data.EquipmentId;
            row["Duration"] = data.Duration;
            row["SupportOrder"] = data.SupportOrder;
            tbl.Rows.Add(row);
        }
    }

    public class ActionEquipmentsData
    {
        public Guid Id { get; set; }
        public int DomainId { get; set; }
        public Guid ActionId { get; set; }
        public Guid SupportId { get; internal set; }
        public Guid EquipmentId { get; internal set; }
        public decimal Duration { get; internal set; }
        public int SupportOrder { get; internal set; }
    }
}
