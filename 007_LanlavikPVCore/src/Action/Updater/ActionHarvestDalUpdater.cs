/*
 * Writes each action's harvest data to the PV tables: the harvests linked to the action, the
 * supports under each harvest with their order and unit, the movements under each support, and
 * each movement's characteristic values. UpdateAction first removes stored rows that the in-memory
 * actions no longer contain, including invoice lines and finalities through other services, and
 * then upserts what they do contain. InsertAction runs only the upsert half. Each step opens its
 * own DataAccessSession on the shared connection and completes it only while the shared
 * BusinessResult reports success, so a failure stops every later step. Every statement is scoped
 * by the current domain id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.PV.Common.DalTools;
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Characteristic;
using Lanlavik.PV.Core.Economic.Harvest;
using Lanlavik.PV.Core.Action.Cuaderno;
using Lanlavik;

namespace Lanlavik.PV.Core.Action.Updater
{
    /// <summary>
    /// Holds no per-call state, so one instance can serve several UpdateAction or InsertAction
    /// calls on the same connection and result.
    /// </summary>
    public class ActionHarvestDalUpdater
    {
        private readonly Lanlavik.Progiciel.Data.Connect _connect;
        /// <summary>
        /// Shared failure flag: each private step checks IsSuccess before completing its session,
        /// and the public methods check it before starting the next step.
        /// </summary>
        private readonly BusinessResult _businessResult;

        public ActionHarvestDalUpdater(BusinessResult businessResult, Lanlavik.Progiciel.Data.Connect connect) 
        {
            _businessResult   = businessResult;
            _connect          = connect;
        }

        public void UpdateAction(List<Common.Action.Action> actions)
        {
            // Actions whose ActionHarvests is null are left out, so their stored harvest rows are
            // never touched. An empty list is kept, and the delete steps then remove every
            // harvest, support and movement stored for that action.
            List<Common.Action.Action> actionsToUpdate = actions.Where(item => item.ActionHarvests != null).ToList();
            // Movements are collected once, before any delete, so the later upserts write back
            // exactly the movements held in memory.
            List<HarvestMovement> movements = actionsToUpdate.SelectMany(item => item.ActionHarvests).Where(item => item.ActionSupportProdFacts.IsNotNullOrEmpty()).SelectMany(item => item.ActionSupportProdFacts).SelectMany(item => item.HarvestMovements).ToList();

            // Invoice lines go first, keyed by the action ids and the in-memory movement ids,
            // before the movements themselves are removed.
            HarvestInvoiceLineDalService.DeleteFromAction(actionsToUpdate.Select(item => item.Id).ToList(), movements.Select(item => item.Id).ToList(), _businessResult, _connect);
            
            // This step also deletes all characteristic rows of the action's movements, so
            // UpdateHarvestMovementCaracteristic has to run later to write them again.
            if (_businessResult.IsSuccess)
                this.DeleteHarvestMovements(actionsToUpdate);
            
            // Finalities are cleared here and written again from the same actions as the last
            // step.
            if (_businessResult.IsSuccess)            
                new ActionHarvestFinalityDal(_connect, _businessResult).Delete(actionsToUpdate.Select(item => item.Id));
            
            if (_businessResult.IsSuccess)
                this.DeleteHarvests(actionsToUpdate);

            // Runs after DeleteHarvests, which has already removed the support rows of dropped
            // harvests; this step trims the supports of the harvests that remain.
            if (_businessResult.IsSuccess)
                this.DeleteSupports(actionsToUpdate);

            // Inserts come only after every delete, so a harvest that is still present is kept
            // rather than removed and added again.
            if (_businessResult.IsSuccess)
                this.InsertActionHarvest(actionsToUpdate);

            if (_businessResult.IsSuccess)
                this.UpdateActionSupportHarvest(actionsToUpdate);

            // Movements are upserted after their supports are written, so each movement row is
            // saved alongside its support row.
            if (_businessResult.IsSuccess)
                this.UpdateHarvestMovements(movements);
            
            if (_businessResult.IsSuccess)
                this.UpdateHarvestMovementCaracteristic(movements);

            if (_businessResult.IsSuccess)
                new ActionHarvestFinalityDal(_connect, _businessResult).Update(actionsToUpdate);
        }

        /// <summary>
        /// Deletes and upserts PV.Movement_Characteristic rows from each movement's
        /// CharacteristicValues. A value that is null or prints as an empty string removes the
        /// stored row; any other value is stored as its ToString text.
        /// </summary>
        public void UpdateHarvestMovementCaracteristic(List<HarvestMovement> movements)
        {
            // When no movement carries characteristic values, neither session is opened.
            if (movements.Any(i => i.CharacteristicValues != null))
            {
                var deleteCommandText = @"
                                    DELETE PV.Movement_Characteristic                                   
                                    WHERE CharacteristicVariableId = @CharacteristicVariableId 
                                    AND @ActionSupport_HarvestMovementId = ActionSupport_HarvestMovementId 
                                    AND DomainId = @DomainId";

                using (DataAccessSession<SqlDataExceptionHandlerAction> deleteSession = new DataAccessSession<SqlDataExceptionHandlerAction>(_connect, _businessResult))
                using (DataAccessCommand deleteCommand = deleteSession.CreateSqlCommand(deleteCommandText))
                {
                    foreach (HarvestMovement movement in movements.Where(i => i.CharacteristicValues != null))
                    {
                        // For example, values null, "" and 12 on one movement: the first two rows
                        // are deleted here, and the third is written as "12" by the upsert loop
                        // below.
                        foreach (CharacteristicValue caracteristic in movement.CharacteristicValues.Where(i => i.Value == null || string.IsNullOrEmpty(i.Value.ToString())))
                        {
                            deleteCommand.ClearParams();
                            deleteCommand.SetParam("@CharacteristicVariableId", caracteristic.CharacteristicId);
                            deleteCommand.SetParam("@ActionSupport_HarvestMovementId", movement.Id);
                            deleteCommand.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            deleteCommand.ExecuteNonQuery();
                        }
                    }

                    if (_businessResult.IsSuccess)
                        deleteSession.Complete();
                }

                // The UPDATE finds the row by variable, movement and domain; when @@ROWCOUNT is 0
                // no row matched, and the INSERT creates it.
                var updateCommandText = @"
                                UPDATE PV.Movement_Characteristic
                                   SET CharacteristicVariableId = @CharacteristicVariableId
                                      ,ActionSupport_HarvestMovementId = @ActionSupport_HarvestMovementId
                                      ,DomainId = @DomainId
                                      ,Value = @Value
                                 WHERE CharacteristicVariableId = @CharacteristicVariableId 
                                 AND @ActionSupport_HarvestMovementId = ActionSupport_HarvestMovementId 
                                 AND DomainId = @DomainId

                                IF @@ROWCOUNT = 0
                                INSERT INTO PV.Movement_Characteristic
                                           (CharacteristicVariableId, ActionSupport_HarvestMovementId, DomainId, Value)
                                     VALUES
                                           (@CharacteristicVariableId, @ActionSupport_HarvestMovementId, @DomainId, @Value)
                                ";
                // This second session is opened even when the delete session failed, but it is
                // completed only while _businessResult still reports success.
                using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(_connect, _businessResult))
                using (DataAccessCommand command = session.CreateSqlCommand(updateCommandText))
                {
                    foreach (HarvestMovement movement in movements.Where(i => i.CharacteristicValues != null))
                    {
                        // The filter is the exact inverse of the delete filter above, so each
                        // characteristic value is handled by exactly one of the two loops.
                        foreach (CharacteristicValue caracteristic in movement.CharacteristicValues.Where(i => i.Value != null && !string.IsNullOrEmpty(i.Value.ToString())))
                        {
                            command.ClearParams();
                            command.SetParam("@CharacteristicVariableId", caracteristic.CharacteristicId);
                            command.SetParam("@ActionSupport_HarvestMovementId", movement.Id);
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            command.SetParam("@Value", caracteristic.Value.ToString());
                            command.ExecuteNonQuery();
                        }
                    }

                    if (_businessResult.IsSuccess)
                        session.Complete();
                }
            }
        }

        /// <summary>
        /// Same upsert steps as the second half of UpdateAction, with no deletes, so rows already
        /// stored but missing from the actions stay in place.
        /// </summary>
        public void InsertAction(List<Common.Action.Action> actions)
        {
            List<Common.Action.Action> actionsToUpdate = actions.Where(item => item.ActionHarvests != null).ToList();
            List<HarvestMovement> movements = actionsToUpdate.SelectMany(item => item.ActionHarvests).Where(item => item.ActionSupportProdFacts.IsNotNullOrEmpty()).SelectMany(item => item.ActionSupportProdFacts).SelectMany(item => item.HarvestMovements).ToList();

            // This first step is not gated, so it runs even if _businessResult already reports a
            // failure from an earlier caller.
            this.InsertActionHarvest(actionsToUpdate);

            if (_businessResult.IsSuccess)
                this.UpdateActionSupportHarvest(actionsToUpdate);

            if (_businessResult.IsSuccess)
                this.UpdateHarvestMovements(movements);

            if (_businessResult.IsSuccess)
                this.UpdateHarvestMovementCaracteristic(movements);
        }
        
        /// <summary>
        /// For each action, removes the PV.ActionHarvest and PV.ActionSupport_Harvest rows whose
        /// HarvestId is not among the action's harvests. With stored harvests A, B and C and
        /// in-memory harvests A and C, only B's rows are removed.
        /// </summary>
        private void DeleteHarvests(List<Common.Action.Action> actionsToUpdate) 
        {
            var sqlCommandText = @"DELETE FROM PV.ActionHarvest
WHERE 
    HarvestId NOT IN (SELECT Id FROM @HarvestIds) 
    AND DomainId = @DomainId
    AND ActionId = @ActionId

DELETE FROM PV.ActionSupport_Harvest
WHERE 
    DomainId = @DomainId
    AND ActionId = @ActionId
    AND HarvestId NOT IN (SELECT Id FROM @HarvestIds); ";

            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(_connect, _businessResult))
            using (DataAccessCommand command = session.CreateSqlCommand(sqlCommandText))
            {
                foreach (Common.Action.Action action in actionsToUpdate)
                {
                    command.ClearParams();
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@ActionId", action.Id);
                    // The harvest's ProdFactId is what these tables store as HarvestId. An empty
                    // list yields an empty table parameter, NOT IN then matches every row, and all
                    // of the action's harvests are removed.
                    command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@HarvestIds", action.ActionHarvests.Select(item => item.ProdFactId)));
                    command.ExecuteNonQuery();
                }

                if (_businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// For each remaining harvest, removes movements and support links whose SupportId is no
        /// longer listed, deleting the movements first in the same batch.
        /// </summary>
        private void DeleteSupports(List<Common.Action.Action> actions)
        {
            var sqlCommandText = @"

DELETE FROM PV.ActionSupport_HarvestMovement
WHERE 
    SupportId NOT IN (SELECT Id FROM @SupportIds) 
    AND DomainId = @DomainId
    AND ActionId = @ActionId
    AND HarvestId = @HarvestId;

DELETE FROM PV.ActionSupport_Harvest
WHERE 
    SupportId NOT IN (SELECT Id FROM @SupportIds) 
    AND DomainId = @DomainId
    AND ActionId = @ActionId
    AND HarvestId = @HarvestId;
";

            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(_connect, _businessResult))
            using (DataAccessCommand command = session.CreateSqlCommand(sqlCommandText))
            {
                foreach (Common.Action.Action action in actions)
                {
                    // A harvest with a null support list is skipped, so its stored supports and
                    // movements are kept. An empty list removes them all.
                    foreach (ActionHarvest harvest in action.ActionHarvests.Where(ah => ah.ActionSupportProdFacts != null))
                    {
                        command.ClearParams();
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@ActionId", action.Id);
                        command.SetParam("@HarvestId", harvest.ProdFactId);
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@SupportIds", harvest.ActionSupportProdFacts.Select(item => item.SupportId)));
                        command.ExecuteNonQuery();
                    }
                }

                if (_businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Links each harvest to its action unless the link already exists. A duplicated ProdFactId
        /// in one action therefore inserts only one row.
        /// </summary>
        private void InsertActionHarvest(List<Common.Action.Action> actions)
        {
            var sqlCommandText = @" 
IF NOT EXISTS
        (SELECT 1 FROM PV.ActionHarvest 
         WHERE DomainId = @DomainId 
         AND ActionId = @ActionId
         AND HarvestId = @HarvestId)
    INSERT INTO PV.ActionHarvest
           (ActionId,DomainId,HarvestId)
    VALUES
           (@ActionId, @DomainId,@HarvestId);;
";

            using (DataAccessSession<SqlDataExceptionHandlerActionHarvest> session = new DataAccessSession<SqlDataExceptionHandlerActionHarvest>(_connect, _businessResult))
            using (DataAccessCommand command = session.CreateSqlCommand(sqlCommandText))
            {
                // Every harvest being inserted is handed to the session's exception handler before
                // any command runs.
                session.ExceptionHandler.Items = actions.SelectMany(item => item.ActionHarvests).ToList();
                foreach (var action in actions)
                {
                    foreach (var actionHarvest in action.ActionHarvests)
                    {
                        command.ClearParams();
                        command.SetParam("@ActionId", action.Id);
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@HarvestId", actionHarvest.ProdFactId);                        
                        command.ExecuteNonQuery();
                    }
                }

                if (_businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Upserts one PV.ActionSupport_Harvest row per support, keyed by domain, support, action
        /// and harvest, and writes its order and unit.
        /// </summary>
        private void UpdateActionSupportHarvest(List<Common.Action.Action> actions)
        {
            var sqlCommandText = @"
UPDATE PV.ActionSupport_Harvest
   SET SupportOrder = @SupportOrder
      ,UnitId = @UnitId
 WHERE DomainId = @DomainId 
    AND SupportId = @SupportId
    AND ActionId = @ActionId
    AND HarvestId = @HarvestId
    
IF @@ROWCOUNT = 0
INSERT INTO PV.ActionSupport_Harvest
           (SupportId,ActionId,HarvestId,UnitId,DomainId,SupportOrder)
     VALUES
           (@SupportId, @ActionId, @HarvestId, @UnitId, @DomainId, @SupportOrder);
";

            using (DataAccessSession<SqlDataExceptionHandlerActionSupportProdFact> session = new DataAccessSession<SqlDataExceptionHandlerActionSupportProdFact>(_connect, _businessResult))
            using (DataAccessCommand command = session.CreateSqlCommand(sqlCommandText))
            {
                foreach (Common.Action.Action action in actions)
                {
                    // The counter restarts for each action but runs on across all of its harvests,
                    // and it advances even when a support has an explicit order.
                    int order = 0;
                    foreach (ActionHarvest harvest in action.ActionHarvests.Where(ah => ah.ActionSupportProdFacts != null))
                    {
                        foreach (ActionSupportHarvest support in harvest.ActionSupportProdFacts)
                        {
                            command.ClearParams();
                            command.SetParam("@SupportId", support.SupportId);
                            command.SetParam("@ActionId", action.Id);
                            command.SetParam("@HarvestId", harvest.ProdFactId);
                            command.SetParam("@UnitId", support.UnitId);
                            command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                            // For example, three supports with orders null, 5 and null are saved
                            // as 0, 5 and 2.
                            command.SetParam("@SupportOrder", support.SupportOrder.HasValue ? support.SupportOrder.Value : order);
                            order++;
                            command.ExecuteNonQuery();
                        }
                    }
                }

                if (_businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// Upserts each movement by Id and domain. Action, support and harvest ids come from the
        /// movement itself, not from the objects it was collected from.
        /// </summary>
        private void UpdateHarvestMovements(List<HarvestMovement> movements)
        {
            var sqlCommandText = @"
UPDATE PV.ActionSupport_HarvestMovement
   SET ActionId = @ActionId
      ,SupportId = @SupportId
      ,HarvestId = @HarvestId
      ,ThirdId = @ThirdId
      ,Code = @Code
      ,Quantity = @Quantity
 WHERE Id = @Id AND DomainId = @DomainId

IF @@ROWCOUNT = 0
INSERT INTO PV.ActionSupport_HarvestMovement
           (Id,ActionId,DomainId,SupportId,HarvestId,ThirdId,Code,Quantity)
     VALUES
           (@Id, @ActionId, @DomainId, @SupportId, @HarvestId, @ThirdId, @Code, @Quantity);
";

            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(_connect, _businessResult))
            using (DataAccessCommand command = session.CreateSqlCommand(sqlCommandText))
            {
                foreach (HarvestMovement movement in movements)
                {
                    command.ClearParams();
                    command.SetParam("@Id", movement.Id);
                    command.SetParam("@ActionId", movement.ActionId);
                    command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                    command.SetParam("@SupportId", movement.SupportId);
                    command.SetParam("@HarvestId", movement.HarvestId);

                    // A ThirdId that GuidHelper reports as null or empty is meant to be stored as
                    // a database NULL.
                    if (!GuidHelper.IsNullOrEmpty(movement.ThirdId))
                        command.SetParam("@ThirdId", movement.ThirdId);
                    else
                        command.SetParam("ThirdId", System.DBNull.Value);

                    command.SetParam("@Code", movement.Code);
                    command.SetParam("@Quantity", movement.Quantity);
                    command.ExecuteNonQuery();
                }

                if (_businessResult.IsSuccess)
                    session.Complete();
            }
        }

        /// <summary>
        /// For each action, deletes all characteristic rows of its stored movements, then the
        /// movements themselves except those still held in memory. A movement that survives
        /// therefore loses its characteristics until UpdateHarvestMovementCaracteristic writes them
        /// back.
        /// </summary>
        private void DeleteHarvestMovements(List<Common.Action.Action> actions)
        {
            using (DataAccessSession<SqlDataExceptionHandlerAction> session = new DataAccessSession<SqlDataExceptionHandlerAction>(_connect, _businessResult))
            {
                foreach (Common.Action.Action action in actions)
                {
                    // Despite its name, this deferred query yields the movements to keep; it is
                    // enumerated again at each Any and Select below.
                    var movementsToDelete = action
                        .ActionHarvests
                        .Where(ah => ah.ActionSupportProdFacts != null)
                        .SelectMany(ah => ah.ActionSupportProdFacts)
                        .SelectMany(aspf => aspf.HarvestMovements);

                    // Characteristics are removed through a join on the movement rows, so this
                    // statement has to run before those movements are deleted, or the join would
                    // no longer find them.
                    var sqlCommandText = "DELETE mc FROM PV.Movement_Characteristic mc" + @"
                                        INNER JOIN PV.ActionSupport_HarvestMovement ah ON mc.ActionSupport_HarvestMovementId = ah.Id AND mc.Domainid = ah.DomainId
                                        WHERE 
                                            mc.DomainId = @DomainId
                                            AND ActionId = @ActionId";

                    sqlCommandText += @" DELETE FROM PV.ActionSupport_HarvestMovement
                                            WHERE 
                                                 DomainId = @DomainId
                                                AND ActionId = @ActionId";

                    // With no movements to keep, the Id filter and its table parameter are both
                    // left out, and every movement of the action is deleted.
                    if (movementsToDelete.Any())
                        sqlCommandText += " AND Id NOT IN (SELECT Id FROM @Ids) ";


                    // A new command is built for each action because the SQL text differs
                    // depending on whether the Id filter is added.
                    using (DataAccessCommand command = session.CreateSqlCommand(sqlCommandText))
                    {
                        command.SetParam("@DomainId", SqlQueryService.GetCurrentDomainId());
                        command.SetParam("@ActionId", action.Id);

                        if (movementsToDelete.Any())
                            command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", movementsToDelete.Select(movement => movement.Id)));

                        command.ExecuteNonQuery();
                    }
                }

                if (_businessResult.IsSuccess)
                    session.Complete();
            }
        }
    }
}
