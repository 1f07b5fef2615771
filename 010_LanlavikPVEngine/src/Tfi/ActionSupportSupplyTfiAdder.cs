/*
 * Inserts a batch of ActionSupportSupplyTfi items in one statement.
 * ActionSupportSupplyTfiTableHelper turns ItemsToAdd into a DataTable with duplicate keys dropped
 * and the current domain id on every row. AddParameters passes that table as
 * @ActionSupportSupplyTfiTable along with the sync context parameter. The INSERT ... SELECT then
 * copies every row into PV.ActionSupportSupplyTfi.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Tfi;
using System.Collections.Generic;
using System.Data;

namespace Lanlavik.PV.Engine.Tfi
{
    public sealed class ActionSupportSupplyTfiAdder
    {
        /// <summary>
        /// Columns are named on both sides, so this statement does not depend on column order; the
        /// DataTable itself must still follow the table type's order.
        /// </summary>
        private const string Query = @"   INSERT INTO PV.ActionSupportSupplyTfi (ActionId, SupportId, SupplyId, DomainId, TfiComputedStateId, ComputedValue, DigitalSignature, SegmentCode, ReferentialDose, WarningCode, UnitCode, TfiId)
                        SELECT ActionId, SupportId, SupplyId, DomainId, TfiComputedStateId, ComputedValue, DigitalSignature, SegmentCode, ReferentialDose, WarningCode, UnitCode, TfiId
                        FROM @ActionSupportSupplyTfiTable ASSTT;";

        public BusinessResult BR { get; set; }
        public ConnectBase Connect { get; set; }

        public IEnumerable<ActionSupportSupplyTfi> ItemsToAdd { get; set; }

        public void Execute()
        {
            // A null ItemsToAdd makes the helper's GroupBy throw before the session is opened, and
            // an empty one inserts nothing.
            using (DataTable dataTable = ActionSupportSupplyTfiTableHelper.CreateDataTableWithRows(ItemsToAdd, SqlQueryService.GetCurrentDomainId()))
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(Connect, BR))
            {
                using (var command = dataAccessSession.CreateSqlCommand(Query))
                {
                    SyncSqlQueryService.AddContextQuery(command);

                    AddParameters(command, dataTable);

                    command.ExecuteNonQuery();
                }

                // Complete runs only when BR still reports success after the insert, so an error
                // recorded in BR leaves the session uncompleted.
                if (BR.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        private static void AddParameters(DataAccessCommand command, DataTable dataTable)
        {
            command.Parameters.Add(SqlQueryService.CreateDataTableParameter("@ActionSupportSupplyTfiTable", ActionSupportSupplyTfiTableHelper.TableTypeName, dataTable));

            SyncSqlQueryService.AddContextParameter(SyncConcept.ActionSupportSupplyTfi, command);
        }

    }
}
