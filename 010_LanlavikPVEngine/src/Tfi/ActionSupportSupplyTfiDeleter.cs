/*
 * Deletes the PV.ActionSupportSupplyTfi rows of the given actions in the current domain.
 * AddParameters pairs each id of ActionIds with the current domain id in the @ActionIds table
 * parameter, the DELETE joins on that table, and the session is completed only if BR reports
 * success.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data.SqlClient;
using Lanlavik.PV.Common.DalTools;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Engine.Tfi
{
    public sealed class ActionSupportSupplyTfiDeleter
    {
        /// <summary>
        /// Matching on DomainId as well keeps the rows of other domains that share an action id; an
        /// empty ActionIds deletes nothing.
        /// </summary>
        private const string Query = @"   DELETE ASST
                        FROM PV.ActionSupportSupplyTfi ASST
                        INNER JOIN @ActionIds AI ON ASST.ActionId = AI.[Value] AND ASST.DomainId = AI.DomainId;";

        public BusinessResult BR { get; set; }
        public ConnectBase Connect { get; set; }

        public IEnumerable<Guid> ActionIds { get; set; }

        public void Execute()
        {
            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActionSupportSupplyTfi>(Connect, BR))
            {
                using (var command = dataAccessSession.CreateSqlCommand(Query))
                {
                    AddParameters(command);

                    command.ExecuteNonQuery();
                }

                if (BR.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// A repeated id adds a duplicate line, but the joined DELETE still removes each matching
        /// row only once.
        /// </summary>
        private static void AddRowsToActionIdsDataTable(IEnumerable<Guid> actionIds, int domainId, DataAccessTableParameterDomainGuid dataTable)
        {
            foreach (var actionId in actionIds)
            {
                dataTable.AddLine(domainId, actionId);
            }
        }
        
        private void AddParameters(DataAccessCommand command)
        {
            var actionIds = new DataAccessTableParameterDomainGuid("@ActionIds");

            AddRowsToActionIdsDataTable(ActionIds, SqlQueryService.GetCurrentDomainId(), actionIds);

            command.SetParam(actionIds);
        }

    }
}
