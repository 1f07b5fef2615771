/*
 * Reads, inserts and replaces the finality codes attached to each action's harvest entries in
 * PV.ActionHarvestFinality, always limited to the current domain. Load fills FinalityIds on
 * ActionHarvest objects that are already in memory. The private Add packs the codes into a
 * table-valued parameter and inserts them in one statement. Update works as a replace: it deletes
 * the rows of the given actions and then re-adds them from their current harvests. Load and Add
 * each open their own DataAccessSession on the shared Connect, write errors into the shared Br,
 * and complete the session only while Br still reports success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Lanlavik.Data;
using Lanlavik.Data.SqlClient;

using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;

namespace Lanlavik.PV.Core.Action.Cuaderno
{
    public class ActionHarvestFinalityDal
    {
        public ConnectBase Connect { get; set; }

        /// <summary>
        /// Br starts as a new BusinessResult, so IsSuccess can be tested even after the shorter
        /// constructors; the three-argument constructor lets several data classes report into one
        /// result.
        /// </summary>
        public BusinessResult Br { get; private set; } = new BusinessResult();
        
        /// <summary>
        /// Connect stays null here and must be set before Load, Add, Update or Delete reaches the
        /// database.
        /// </summary>
        public ActionHarvestFinalityDal()
        {
        }

        public ActionHarvestFinalityDal(ConnectBase connect)
        {
            this.Connect = connect;
        }

        public ActionHarvestFinalityDal(ConnectBase connect, BusinessResult br)
        {
            this.Connect = connect;
            this.Br = br;
        }

        public void Load(IEnumerable<ActionHarvest> actionHarvests)
        {
            // An empty input returns before a session opens, so no FinalityIds list is touched.
            if (actionHarvests.IsNullOrEmpty())
            {
                return;
            }

            using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActionHarvest>(this.Connect, this.Br))
            {
                // Distinct keeps the table parameter free of repeats; two harvests of the same
                // action send that action's id once.
                var actionIds = actionHarvests.Select(item => item.ActionId).Distinct().ToList();
                // Each FinalityIds is replaced with a new empty list before reading, so a harvest
                // with no matching rows ends up empty instead of keeping its earlier codes.
                actionHarvests.ToList().ForEach(item => item.FinalityIds = new List<short>());

                const string query = @"
                                SELECT 
                                    AHF.ActionId, AHF.HarvestId, AHF.HarvestFinalityId
                                FROM 
                                    PV.ActionHarvestFinality AHF
                                WHERE 
                                    AHF.ActionId IN (SELECT Id FROM @ActionIds)
                                AND 
                                    AHF.DomainId = @DomainId;
";

                using (var cmd = dataAccessSession.CreateSqlCommand(query))
                {
                    cmd.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    cmd.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@ActionIds", actionIds));

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var actionId = reader.GetGuidValue("ActionId");
                            var harvestId = reader.GetGuidValue("HarvestId");
                            var finalityId = reader.GetValue<short>("HarvestFinalityId");

                            // A row goes to the first harvest whose ActionId and ProdFactId both
                            // match. Rows with no match are dropped, and if two harvests share
                            // both ids, only the first one collects codes. Each row scans the
                            // whole input, so the cost grows as rows × harvests.
                            actionHarvests.FirstOrDefault(item => item.ActionId.IsEqual(actionId) && item.ProdFactId.IsEqual(harvestId))?.FinalityIds.Add(finalityId);
                        }
                    }
                }

                // After a recorded error the session is disposed without Complete.
                if (this.Br.IsSuccess)
                {
                    dataAccessSession.Complete();
                }
            }
        }

        /// <summary>
        /// Flattens the harvests of all actions into one insert, skipping null actions and actions
        /// whose ActionHarvests is null.
        /// </summary>
        public void Add(ActionCollection actions)
        {
            if (actions.IsNullOrEmpty())
            {
                return;
            }

            Add(actions.Where(item => item?.ActionHarvests != null).SelectMany(item => item.ActionHarvests));
        }

        void Add(IEnumerable<ActionHarvest> actionHarvests)
        {
            if (actionHarvests.IsNullOrEmpty())
            {
                return;
            }

            const string query = @"
                    INSERT INTO PV.ActionHarvestFinality (ActionId, HarvestId, HarvestFinalityId, DomainId)
                    SELECT ActionId, HarvestId, HarvestFinalityId, DomainId
                    FROM @ActionHarvestFinalityTable";

            // Every harvest is offered to ActionHarvestFinalityTable.Insert with the current
            // domain id, which supplies the DomainId column of the insert.
            using (var actionHarvestFinalityTable = ActionHarvestFinalityTable.Create())
            {
                foreach (var actionHarvest in actionHarvests)
                {
                    ActionHarvestFinalityTable.Insert(actionHarvestFinalityTable, actionHarvest, SqlQueryService.GetCurrentDomainId());
                }

                // When no rows were produced, the method returns before a session opens, so no
                // empty insert is sent.
                if (actionHarvestFinalityTable.Rows.Count <= 0)
                {
                    return;
                }

                using (var dataAccessSession = new DataAccessSession<SqlDataExceptionHandlerActionHarvest>(this.Connect, this.Br))
                {
                    using (var cmd = dataAccessSession.CreateSqlCommand(query))
                    {
                        // The type name PV.ActionHarvestFinalityTableType has to match the columns
                        // built by ActionHarvestFinalityTable.Create.
                        cmd.Parameters.Add(SqlQueryService.CreateDataTableParameter("@ActionHarvestFinalityTable", "PV.ActionHarvestFinalityTableType", actionHarvestFinalityTable));

                        cmd.ExecuteNonQuery();
                    }

                    if (this.Br.IsSuccess)
                    {
                        dataAccessSession.Complete();
                    }
                }
            }
        }

        /// <summary>
        /// Only actions with a non-null ActionHarvests list are replaced. An action with a null
        /// list keeps its stored rows. An action with an empty list loses all its rows and gets
        /// none back.
        /// </summary>
        public void Update(List<Common.Action.Action> actions)
        {
            if (actions.IsNullOrEmpty())
            {
                return;
            }

            // existingActions is a deferred query, so Delete and Add each enumerate it again over
            // the same list.
            var existingActions = actions.Where(item => item?.ActionHarvests != null);
            if (existingActions.IsNullOrEmpty())
            {
                return;
            }

            // The delete has to run first; running it after Add would remove the rows that were
            // just inserted.
            Delete(existingActions.Select(item => item.Id));
            Add(existingActions.SelectMany(item => item.ActionHarvests));
        }

        public void Delete(IEnumerable<Guid> actionIds)
        {
            if (actionIds.IsNullOrEmpty())
            {
                return;
            }

            // The result of the delete is merged into Br. The cast throws InvalidCastException
            // unless Connect really is a Lanlavik.Progiciel.Data.Connect.
            Br.Merge(ActionDalService.DeleteActionSupportProdFact("PV.ActionHarvestFinality", actionIds, (Lanlavik.Progiciel.Data.Connect)Connect));
        }
    }
}
