/*
 * Builds the DataTable that the TFI adder and filterer send as the
 * PV.ActionSupportSupplyTfiTableType table-valued parameter. CreateDataTable defines the twelve
 * columns. AddRowsToDataTable fills one row per distinct action, support and supply key, using the
 * caller's domain id and DBNull for missing optional values. CreateDataTableWithRows combines the
 * two steps and hands the filled table to the caller, who must dispose it.
 */
using Lanlavik.Progiciel.Data.SqlClient;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Tfi;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Engine.Tfi
{
    public static class ActionSupportSupplyTfiTableHelper
    {
        /// <summary>
        /// The name of the SQL table type that the parameter is declared with;
        /// CreateDataTableParameter receives it alongside the table.
        /// </summary>
        public static readonly string TableTypeName = "PV.ActionSupportSupplyTfiTableType";

        public static readonly string ActionIdColumnName = "ActionId";
        public static readonly string SupportIdColumnName = "SupportId";
        public static readonly string SupplyIdColumnName = "SupplyId";
        public static readonly string DomainIdColumnName = "DomainId";
        public static readonly string TfiComputedStateIdColumnName = "TfiComputedStateId";
        public static readonly string ComputedValueColumnName = "ComputedValue";
        public static readonly string DigitalSignatureColumnName = "DigitalSignature";
        public static readonly string SegmentCodeColumnName = "SegmentCode";
        public static readonly string ReferentialDoseColumnName = "ReferentialDose";
        public static readonly string WarningCodeColumnName = "WarningCode";
        public static readonly string UnitCodeColumnName = "UnitCode";
        public static readonly string TfiIdColumnName = "TfiId";

        public static DataTable CreateDataTable()
        {
            var dataTable = new DataTable();
            try
            {
                // The invariant locale keeps the table's culture-dependent handling, such as
                // comparing string values, independent of the current thread's culture.
                dataTable.Locale = CultureInfo.InvariantCulture;

                // Table-valued parameter columns are matched by position, so these Add calls must
                // stay in the table type's column order.
                dataTable.Columns.Add(ActionIdColumnName, typeof(Guid));
                dataTable.Columns.Add(SupportIdColumnName, typeof(Guid));
                dataTable.Columns.Add(SupplyIdColumnName, typeof(Guid));

                dataTable.Columns.Add(DomainIdColumnName, typeof(Int32));

                dataTable.Columns.Add(TfiComputedStateIdColumnName, typeof(Int32));
                dataTable.Columns.Add(ComputedValueColumnName, typeof(decimal));
                dataTable.Columns.Add(DigitalSignatureColumnName, typeof(string));

                dataTable.Columns.Add(SegmentCodeColumnName, typeof(string));
                dataTable.Columns.Add(ReferentialDoseColumnName, typeof(decimal));
                dataTable.Columns.Add(WarningCodeColumnName, typeof(string));
                dataTable.Columns.Add(UnitCodeColumnName, typeof(string));

                dataTable.Columns.Add(TfiIdColumnName, typeof(string));
            }
            catch
            {
                // The table is disposed before the exception is rethrown, so a failed build does
                // not leave an undisposed table behind.
                dataTable.Dispose();
                throw;
            }

            return dataTable;
        }

        public static void AddRowsToDataTable(IEnumerable<ActionSupportSupplyTfi> actionSupportSupplyTfis, int domainId, DataTable dataTable)
        {
            //Pour éviter les doublons Supply
            actionSupportSupplyTfis = actionSupportSupplyTfis.GroupBy(item => new { item.ActionId, item.SupplyId, item.SupportId }).Select(item => item.First());

            foreach (var item in actionSupportSupplyTfis)
            {
                var row = dataTable.NewRow();

                row[ActionIdColumnName] = item.ActionId;
                row[SupportIdColumnName] = item.SupportId;
                row[SupplyIdColumnName] = item.SupplyId;

                // Every row takes the domainId argument instead of a value from the item; callers
                // pass the current domain id, which the SQL joins and WHERE clauses compare
                // against.
                row[DomainIdColumnName] = domainId;

                row[TfiComputedStateIdColumnName] = item.TfiComputedStateId;
                // Missing nullable and reference values are stored as DBNull so they reach SQL as
                // NULL.
                if (item.ComputedValue.HasValue)
                {
                    row[ComputedValueColumnName] = item.ComputedValue.Value;
                }
                else
                {
                    row[ComputedValueColumnName] = DBNull.Value;
                }
                if (item.DigitalSignature != null)
                {
                    row[DigitalSignatureColumnName] = item.DigitalSignature;
                }
                else
                {
                    row[DigitalSignatureColumnName] = DBNull.Value;
                }

                if (item.SegmentCode != null)
                {
                    row[SegmentCodeColumnName] = item.SegmentCode;
                }
                else
                {
                    row[SegmentCodeColumnName] = DBNull.Value;
                }
                if (item.ReferentialDose.HasValue)
                {
                    row[ReferentialDoseColumnName] = item.ReferentialDose.Value;
                }
                else
                {
                    row[ReferentialDoseColumnName] = DBNull.Value;
                }
                if (item.WarningCode != null)
                {
                    row[WarningCodeColumnName] = item.WarningCode;
                }
                else
                {
                    row[WarningCodeColumnName] = DBNull.Value;
                }
                if (item.UnitCode != null)
                {
                    row[UnitCodeColumnName] = item.UnitCode;
                }
                else
                {
                    row[UnitCodeColumnName] = DBNull.Value;
                }

                row[TfiIdColumnName] = item.TfiId;

                dataTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// dataTable is set to null only after both steps succeed. On failure, finally disposes the
        /// partly built table; on success, the completed table is returned undisposed. The caller
        /// owns the result and disposes it, as the adder and filterer do with using.
        /// </summary>
        public static DataTable CreateDataTableWithRows(IEnumerable<ActionSupportSupplyTfi> actionSupportSupplyTfis, int domainId)
        {
            DataTable dataTable = null;
            DataTable createdDataTable = null;
            try
            {
                dataTable = CreateDataTable();
                AddRowsToDataTable(actionSupportSupplyTfis, domainId, dataTable);
                createdDataTable = dataTable;
                dataTable = null;
            }
            finally
            {
                if (dataTable != null)
                {
                    dataTable.Dispose();
                }
            }
            return createdDataTable;
        }
    }
}
