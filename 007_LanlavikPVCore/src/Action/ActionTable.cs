/*
 * Defines the structured-parameter table for actions and fills it with one row per action. Create
 * builds a thirty-column schema. Insert copies each ActionTableData property into the column of
 * the same name, routing nullable value types through GetRowNullValue so that a missing value
 * becomes DBNull.Value. Rows must go into a table returned by Create, because Insert addresses its
 * columns by name.
 */
using System;
using System.Data;
using System.Globalization;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Encapsule la table Action
    /// Elle peut être affectée en tant que paramètre SQL
    /// avec un type SqlDbType.Structured.
    /// </summary>
    public static class ActionTable
    {
        ///<summary>
        /// Crée une Action
        ///</summary>
        ///<returns>Une DataTable valide.</returns>
        public static DataTable Create()
        {
            // Disposed and rethrown on failure, so no half-built table reaches the caller.
            var table = new DataTable();
            try
            {
                table.Locale = System.Globalization.CultureInfo.InvariantCulture;
                // A structured parameter is read by position, so this order must follow the SQL
                // table type. When a column is added or moved, keep that order and add the
                // matching assignment in Insert, which currently sets all thirty columns.
                table.Columns.Add("Id", typeof(Guid));
                table.Columns.Add("EfficiencyId", typeof(int));
                table.Columns.Add("FarmGroupId", typeof(Guid));
                table.Columns.Add("ActionStatusId", typeof(int));
                table.Columns.Add("MotivationId", typeof(Guid));
                table.Columns.Add("DomainId", typeof(int));
                table.Columns.Add("HarvestYearId", typeof(Guid));
                table.Columns.Add("OperationId", typeof(Guid));
                table.Columns.Add("StartingDate", typeof(DateTime));
                table.Columns.Add("EndingDate", typeof(DateTime));
                table.Columns.Add("Duration", typeof(int));
                table.Columns.Add("Comment", typeof(string));
                table.Columns.Add("MotivationComment", typeof(string));
                table.Columns.Add("DrenchVolume", typeof(decimal));
                table.Columns.Add("BurryingModeId", typeof(Guid));
                table.Columns.Add("BurryingDelayId", typeof(Guid));
                // IsVisible, IsBellatroPreco and IsDiagPhytoExcluded are short columns, matching
                // the short properties of ActionTableData rather than bool.
                table.Columns.Add("IsVisible", typeof(short));
                table.Columns.Add("AdviceId", typeof(Guid));
                table.Columns.Add("StartTime", typeof(int));
                table.Columns.Add("FinishTime", typeof(int));
                table.Columns.Add("IsBellatroPreco", typeof(short));
                table.Columns.Add("LastModificationUTCDate", typeof(DateTime));
                table.Columns.Add("AgronomistThirdId", typeof(Guid));
                table.Columns.Add("AgronomicJustification", typeof(string));
                table.Columns.Add("ActionOriginId", typeof(int));
                table.Columns.Add("LastUserModificationUTCDate", typeof(DateTime));
                table.Columns.Add("LastUserModificationUserId", typeof(Guid));
                table.Columns.Add("IsDiagPhytoExcluded", typeof(short));
                table.Columns.Add("DiagPhytoExcludedDate", typeof(DateTime));
                table.Columns.Add("DiagPhytoExcludedUserId", typeof(Guid));
            }
            catch
            {
                table.Dispose();
                throw;
            }
            return table;
        }

        /// <summary>
        /// Appends one row built from data to tbl, which must come from Create. The row stays
        /// detached until Rows.Add, so a failure on any column leaves tbl untouched.
        /// </summary>
        public static void Insert(DataTable tbl, ActionTableData data)
        {
            var actionRow = tbl.NewRow();
            actionRow["Id"] = data.Id;
            actionRow["DomainId"] = data.DomainId;
            actionRow["ActionStatusId"] = data.ActionStatusId;
            actionRow["HarvestYearId"] = data.HarvestYearId;
            actionRow["OperationId"] = data.OperationId;
            actionRow["StartingDate"] = GetRowNullValue(data.StartingDate);
            actionRow["Duration"] = GetRowNullValue(data.Duration);
            actionRow["FarmGroupId"] = data.FarmGroupId;
            // String columns are assigned directly because GetRowNullValue only accepts value
            // types and cannot take them.
            actionRow["MotivationComment"] = data.MotivationComment;
            actionRow["Comment"] = data.Comment;
            actionRow["IsVisible"] = GetRowNullValue(data.IsVisible);
            actionRow["EndingDate"] = GetRowNullValue(data.EndingDate);
            actionRow["MotivationId"] = GetRowNullValue(data.MotivationId);
            actionRow["AdviceId"] = GetRowNullValue(data.AdviceId);
            actionRow["StartTime"] = GetRowNullValue(data.StartTime);
            actionRow["FinishTime"] = GetRowNullValue(data.FinishTime);
            actionRow["EfficiencyId"] = GetRowNullValue(data.EfficiencyId);
            // DrenchVolume is a non-nullable decimal in ActionTableData, so it is stored without
            // going through GetRowNullValue.
            actionRow["DrenchVolume"] = data.DrenchVolume;
            actionRow["BurryingModeId"] = GetRowNullValue(data.BurryingModeId);
            actionRow["BurryingDelayId"] = GetRowNullValue(data.BurryingDelayId);
            actionRow["IsBellatroPreco"] = data.IsBellatroPreco;
            actionRow["LastModificationUTCDate"] = data.LastModificationUTCDate;
            actionRow["AgronomistThirdId"] = GetRowNullValue(data.AgronomistThirdId);
            actionRow["AgronomicJustification"] = data.AgronomicJustification;
            actionRow["ActionOriginId"] = GetRowNullValue(data.ActionOriginId);
            actionRow["LastUserModificationUserId"] = GetRowNullValue(data.LastUserModificationUserId);
            actionRow["LastUserModificationUTCDate"] = GetRowNullValue(data.LastUserModificationUTCDate);
            actionRow["IsDiagPhytoExcluded"] = data.IsDiagPhytoExcluded;
            actionRow["DiagPhytoExcludedDate"] = GetRowNullValue(data.DiagPhytoExcludedDate);
            actionRow["DiagPhytoExcludedUserId"] = GetRowNullValue(data.DiagPhytoExcludedUserId);

            tbl.Rows.Add(actionRow);
        }

        /// <summary>
        /// Maps a nullable value to what a DataRow column accepts: the boxed value when present,
        /// DBNull.Value when absent. Example: a Duration of 45 is stored as 45, and a null Duration
        /// as DBNull.Value. The cast to object gives both branches of the conditional a common
        /// type.
        /// </summary>
        private static object GetRowNullValue<T>(T? id) where T : struct
        {
            return id.HasValue ? (object)id.Value : DBNull.Value;
        }
    }
}
