using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.Progiciel.ServiceModel;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Business checks of the actions the server runs before saving them (the checks of the action rule,
    /// <see cref="ActionRule"/>, on each action and its parts), and the stamps and lookups the action saves rest on.
    /// </summary>
    public partial class ActionRuleService
    {
        /// <summary>
        /// Checks each action with the action rule: its required fields and dates, its plots, and its thirds, supplies,
        /// equipments and harvests. The violations are returned in a new result.
        /// </summary>
        /// <param name="actions">The actions to save.</param>
        /// <param name="existingActions">The stored versions of the actions updated (null when they are added).</param>
        /// <param name="businessResult">The violations found.</param>
        /// <param name="isImport">The actions come from an import.</param>
        public void CheckActions(ActionCollection actions, ActionCollection existingActions, out BusinessResult businessResult, bool isImport = false)
        {
            ParameterHelper.CheckNullParameter(actions, "actions");
            businessResult = new BusinessResult();
            ActionRule actionRule = new ActionRule();
            foreach (Common.Action.Action action in actions)
            {
                actionRule.CheckAction(action, false, businessResult);
                foreach (ActionThird actionThird in action.ActionThirds)
                {
                    actionRule.CheckActionThird(actionThird, businessResult);
                }
                foreach (ActionSupply actionSupply in action.ActionSupplies)
                {
                    actionRule.CheckActionSupply(actionSupply, businessResult);
                }
                foreach (ActionEquipment actionEquipment in action.ActionEquipments)
                {
                    actionRule.CheckActionEquipment(actionEquipment, businessResult);
                }
                foreach (ActionHarvest actionHarvest in action.ActionHarvests)
                {
                    actionRule.CheckActionHarvest(actionHarvest, businessResult);
                }
            }
        }

        /// <summary>
        /// Stamps the actions' last change: its origin and UTC date, and, for a change made by the current user, that
        /// user.
        /// </summary>
        /// <param name="actions">The actions changed.</param>
        /// <param name="isUserModification">The current user made the change (its id is stamped).</param>
        /// <param name="origin">Where the change comes from.</param>
        public static void SetLastUserModification(IEnumerable<Common.Action.Action> actions, bool isUserModification, ActionOrigins origin)
        {
            ParameterHelper.CheckNullParameter(actions, "actions");
            DateTime now = DateTime.UtcNow;
            foreach (Common.Action.Action action in actions)
            {
                action.ActionDescription.LastUserModificationOrigin = origin;
                action.ActionDescription.LastUserModificationUTCDate = now;
                if (isUserModification && ServiceContext.Current != null && Guid.TryParse(ServiceContext.Current.UserId, out Guid userId))
                {
                    action.ActionDescription.LastUserModificationUserId = userId;
                }
            }
        }

        /// <summary>
        /// Tells whether the supply is already linked to the action (a PV.ActionSupply row of the current domain), so
        /// that a save repeated does not insert it twice.
        /// </summary>
        public static BusinessResult<bool> CheckLinkedActionSupply(Guid actionId, Guid supplyId, ConnectBase connect)
        {
            BusinessResult<bool> businessResult = new BusinessResult<bool>();
            using (var session = new DataAccessSession<SqlDataExceptionHandler<ActionSupply>>(connect, businessResult))
            {
                const string query = @"SELECT CASE WHEN EXISTS (SELECT 1 FROM PV.ActionSupply
                    WHERE PV.ActionSupply.ActionId = @ActionId AND PV.ActionSupply.SupplyId = @SupplyId AND PV.ActionSupply.DomainId = @DomainId)
                    THEN 1 ELSE 0 END";
                using (var command = session.CreateSqlCommand(query))
                {
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@ActionId", actionId));
                    command.Parameters.Add(SqlQueryService.CreateGuidParameter("@SupplyId", supplyId));
                    command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                    using (var reader = command.ExecuteReader())
                    {
                        businessResult.Value = reader.Read() && reader.GetInt32(0) == 1;
                    }
                }
                session.Complete();
            }
            return businessResult;
        }
    }
}
