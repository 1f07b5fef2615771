using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.Json;
using Lanlavik.PV.Core.Mobility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Provides methods for converting actions into formats suitable for mobile synchronization.
    /// </summary>
    /// <remarks>The SyncActionConverter class is designed to facilitate the transformation of actions
    /// into the appropriate format for mobile device synchronization. It converts the actions together with
    /// their plots, documents, equipment, personnel, supplies and harvests. Use this class when preparing
    /// actions that need to be converted for use in mobile applications.</remarks>
    /// <example>
    /// // Example usage:
    /// var actionConverter = new SyncActionConverter();
    /// actionConverter.AddedActions.AddRange(newActions);
    /// actionConverter.Convert();
    /// // At this point, all actions are converted and stored in JsonInterventions
    /// // and their related items in the other lists.
    /// </example>
    public sealed class SyncActionConverter
    {
        /// <summary>
        /// Gets the collection of actions that have been added.
        /// </summary>
        public List<Common.Action.Action> AddedActions { get; } = new List<Common.Action.Action>();

        /// <summary>
        /// Gets the collection of actions that have been updated.
        /// </summary>
        public List<Common.Action.Action> UpdatedActions { get; } = new List<Common.Action.Action>();

        /// <summary>
        /// Gets the list of unique identifiers for the actions that have been deleted.
        /// </summary>
        public List<Guid> DeletedActionIds { get; } = new List<Guid>();

        /// <summary>
        /// Gets the list of JSON interventions associated with the current instance.
        /// </summary>
        public List<JsonIntervention> JsonInterventions { get; } = new List<JsonIntervention>();

        /// <summary>
        /// Gets the collection of plot interventions associated with the current instance.
        /// </summary>
        public List<JsonInterventionPlot> JsonInterventionPlots { get; } = new List<JsonInterventionPlot>();

        /// <summary>
        /// Gets the collection of JSON-formatted equipment interventions.
        /// </summary>
        public List<JsonInterventionEquipment> JsonInterventionEquipments { get; } = new List<JsonInterventionEquipment>();

        /// <summary>
        /// Gets the collection of plot equipment interventions associated with the current instance.
        /// </summary>
        public List<JsonInterventionPlotEquipment> JsonInterventionPlotEquipments { get; } = new List<JsonInterventionPlotEquipment>();

        /// <summary>
        /// Gets the collection of intervention labours associated with the current instance.
        /// </summary>
        public List<JsonInterventionLabour> JsonInterventionLabours { get; } = new List<JsonInterventionLabour>();

        /// <summary>
        /// Gets the collection of plot interventions related to labour in JSON format.
        /// </summary>
        public List<JsonInterventionPlotLabour> JsonInterventionPlotLabours { get; } = new List<JsonInterventionPlotLabour>();

        /// <summary>
        /// Gets the list of supply interventions associated with the current instance, serialized in JSON format.
        /// </summary>
        public List<JsonInterventionSupply> JsonInterventionSupplies { get; } = new List<JsonInterventionSupply>();

        /// <summary>
        /// Gets the collection of plot supply interventions associated with the current instance.
        /// </summary>
        public List<JsonInterventionPlotSupply> JsonInterventionPlotSupplies { get; } = new List<JsonInterventionPlotSupply>();

        /// <summary>
        /// Gets the collection of JSON formatted harvest interventions associated with the current instance.
        /// </summary>
        public List<JsonInterventionHarvest> JsonInterventionHarvests { get; } = new List<JsonInterventionHarvest>();

        /// <summary>
        /// Gets the collection of JSON-formatted plot harvest intervention data.
        /// </summary>
        public List<JsonInterventionPlotHarvest> JsonInterventionPlotHarvests { get; } = new List<JsonInterventionPlotHarvest>();

        /// <summary>
        /// Gets the collection of JSON intervention plot harvest movements.
        /// </summary>
        public List<JsonInterventionPlotHarvestMovement> JsonInterventionPlotHarvestMovements { get; } = new List<JsonInterventionPlotHarvestMovement>();
        
        /// <summary>
        /// Gets the collection of JSON-formatted intervention documents associated with the current context.
        /// </summary>
        public List<JsonInterventionDocument> JsonInterventionDocuments { get; } = new List<JsonInterventionDocument>();

        /// <summary>
        /// Converts a collection of actions into a format suitable for mobile synchronization and stores the results in
        /// the appropriate destination lists.
        /// </summary>
        /// <remarks>This method should be called after populating one or more of the lists of added, updated
        /// or deleted actions to convert into their corresponding types for mobile.</remarks>
        public void Convert()
        {            
            // Added actions are converted before updated ones, and deleted ones come last, so the
            // output lists keep that order. An action found in both AddedActions and
            // UpdatedActions yields two interventions, and it also makes the ToDictionary call
            // below throw on the duplicate key.
            ConvertAddedOrUpdatedActions(AddedActions, SyncStatus.New);
            ConvertAddedOrUpdatedActions(UpdatedActions, SyncStatus.Updated);
            // Deleted actions only add an identifier and a status to JsonInterventions. They are
            // not in the dictionary built below, so they never receive a last editor login.
            ConvertDeletedActions();

            //Convert lastusermodificationuserid to login
            SetLastUserModificationUserLogin(
                AddedActions.Concat(UpdatedActions).ToDictionary(item => item.Id),
                JsonInterventions,
                new BusinessResult());
        }
        #region Convert Standard Types
        /// <summary>
        /// Each action gives one JsonIntervention with the given status, followed by its child
        /// records in the child lists. Those children are keyed back to the action through its Id
        /// written in "B" format, so a child always refers to an intervention built in this same
        /// pass.
        /// </summary>
        private void ConvertAddedOrUpdatedActions(IEnumerable<Common.Action.Action> actions, SyncStatus status)
        {
            SyncPCFormatRule syncPCFormatRule = new SyncPCFormatRule();

            foreach (Common.Action.Action action in actions)
            {
                // The base conversion fills the fields shared with the mobile node, and the status
                // is set right after it. Setting the status before this call would have no effect,
                // because the call returns a new object.
                JsonIntervention Json_group = syncPCFormatRule.ConvertPCFormatEntity<Common.Action.Action, JsonIntervention>(EntityKind.Web, action, EntityKind.Mobile, PCFormatNode.Intervention);
                Json_group.SyncStatus = EnumHelper.GetDataValue(status);
                JsonInterventions.Add(Json_group);

                var actionId = action.Id;
                // Every child conversion returns at once on a null collection, so an action with
                // no plots or no supplies adds nothing to that list.
                ConvertActionPlots(actionId, action.ActionPlots);
                ConvertActionDocuments(actionId, action.ActionDocuments);
                ConvertActionThirdsAndActionSupportThirds(actionId, action.ActionThirds);
                ConvertActionSuppliesAndActionSupportSuppliesAndActionSupplyBatchNumbers(actionId, action.ActionSupplies);
                ConvertActionEquipmentsAndActionSupportEquipments(actionId, action.ActionEquipments);
                ConvertActionHarvestsAndActionSupportHarvestsAndActionSupportHarvestMovement(actionId, action.ActionHarvests);
            }
        }

        /// <summary>
        /// Converts a collection of action documents into their corresponding intervention document representations and
        /// adds them to the JSON interventions collection.
        /// </summary>
        /// <param name="actionId">The unique identifier of the action to which the documents belong. Used to associate each intervention document
        /// with the correct action.</param>
        /// <param name="actionDocuments">The collection of action documents to convert. If null, the method returns immediately without performing any
        /// conversion.</param>
        public void ConvertActionDocuments(Guid actionId, IEnumerable<ActionDocument> actionDocuments)
        {
            if (actionDocuments == null) return;

            foreach (ActionDocument actionDocument in actionDocuments)
            {
                JsonInterventionDocument Json_group = new SyncPCFormatRule().ConvertPCFormatEntity<ActionDocument, JsonInterventionDocument>(EntityKind.Web, actionDocument, EntityKind.Mobile, PCFormatNode.InterventionAttachment);
                // The "B" format writes the Guid in braces, for example
                // {00000000-0000-0000-0000-000000000000}. This is the same format used for
                // intervention Ids, so the mobile side can match the two.
                Json_group.InterventionId = actionId.ToString("B");

                JsonInterventionDocuments.Add(Json_group);
            }
        }

        /// <summary>
        /// Converts a collection of action plots into their corresponding intervention plot JSON representations and
        /// adds them to the plot interventions collection.
        /// </summary>
        /// <param name="actionId">The unique identifier of the action to which the plots belong. Used to associate each converted intervention
        /// plot with the correct action.</param>
        /// <param name="actionPlots">The collection of action plots to convert into intervention plots. If null, the method returns without
        /// performing any conversion.</param>
        public void ConvertActionPlots(Guid actionId, IEnumerable<ActionPlot> actionPlots)
        {
            if (actionPlots == null) return;

            // Order is the position of the plot within its own action and restarts at 0 for each
            // action. Three plots give the orders 0, 1 and 2.
            int order = 0;
            foreach (ActionPlot actionPlot in actionPlots)
            {
                JsonInterventionPlot Json_group = new SyncPCFormatRule().ConvertPCFormatEntity<ActionPlot, JsonInterventionPlot>(EntityKind.Web, actionPlot, EntityKind.Mobile, PCFormatNode.InterventionPlot);
                Json_group.InterventionId = actionId.ToString("B");
                Json_group.Order = order;

                JsonInterventionPlots.Add(Json_group);
                order++;
            }
        }

        private void ConvertActionSuppliesAndActionSupportSuppliesAndActionSupplyBatchNumbers(Guid actionId, IEnumerable<ActionSupply> actionSupplies)
        {
            if (actionSupplies == null) return;

            SyncPCFormatRule syncPCFormatRule = new SyncPCFormatRule();
            foreach (ActionSupply actionSupply in actionSupplies)
            {
                JsonInterventionSupply Json_group = syncPCFormatRule.ConvertPCFormatEntity<ActionSupply, JsonInterventionSupply>(EntityKind.Web, actionSupply, EntityKind.Mobile, PCFormatNode.InterventionSupply);
                Json_group.InterventionId = actionId.ToString("B");

                // Batch numbers become one string separated by ";" with each Guid in "B" format,
                // for example "{a};{b}". A null list leaves the field as the converter set it,
                // while an empty list gives an empty string.
                if (actionSupply.ActionSupplyBatchNumberIds != null) 
                {
                    Json_group.SupplyBatchNumberIds = string.Join(";", actionSupply.ActionSupplyBatchNumberIds.Select(item => item.ToString("B")));
                }

                JsonInterventionSupplies.Add(Json_group);

                int order = 0;
                // ActionSupportProdFacts is not checked for null here, unlike the outer
                // collection, so a null value throws. Order restarts at 0 for each supply, not for
                // each action.
                foreach (ActionSupportSupply actionSupportSupply in actionSupply.ActionSupportProdFacts)
                {
                    JsonInterventionPlotSupply Json_group2 = syncPCFormatRule.ConvertPCFormatEntity<ActionSupportSupply, JsonInterventionPlotSupply>(EntityKind.Web, actionSupportSupply, EntityKind.Mobile, PCFormatNode.InterventionPlotSupply);
                    Json_group2.InterventionId = actionId.ToString("B");
                    // SupplyId is copied from the parent record after conversion so that each plot
                    // row points to the same supply identifier the mobile side received for its
                    // parent.
                    Json_group2.SupplyId = Json_group.SupplyId;
                    Json_group2.Order = order;
                    order++;

                    JsonInterventionPlotSupplies.Add(Json_group2);                    
                }
            }
        }
        private void ConvertActionEquipmentsAndActionSupportEquipments(Guid actionId, IEnumerable<ActionEquipment> actionEquipments)
        {
            if (actionEquipments == null) return;

            SyncPCFormatRule syncPCFormatRule = new SyncPCFormatRule();
            foreach (ActionEquipment actionEquipment in actionEquipments)
            {
                JsonInterventionEquipment Json_group = syncPCFormatRule.ConvertPCFormatEntity<ActionEquipment, JsonInterventionEquipment>(EntityKind.Web, actionEquipment, EntityKind.Mobile, PCFormatNode.InterventionEquipment);
                Json_group.InterventionId = actionId.ToString("B");

                JsonInterventionEquipments.Add(Json_group);

                int order = 0;
                foreach (ActionSupportEquipment actionSupportEquipment in actionEquipment.ActionSupportProdFacts)
                { 
                    JsonInterventionPlotEquipment Json_group2 = syncPCFormatRule.ConvertPCFormatEntity<ActionSupportEquipment, JsonInterventionPlotEquipment>(EntityKind.Web, actionSupportEquipment, EntityKind.Mobile, PCFormatNode.InterventionPlotEquipment);
                    Json_group2.InterventionId = actionId.ToString("B");
                    // The same parent link is used here as for supplies: the plot equipment takes
                    // the EquipmentId that was just produced for its parent.
                    Json_group2.EquipmentId = Json_group.EquipmentId;
                    Json_group2.Order = order;
                    order++;

                    JsonInterventionPlotEquipments.Add(Json_group2);                    
                }
            }
        }
        private void ConvertActionThirdsAndActionSupportThirds(Guid actionId, IEnumerable<ActionThird> actionThirds)
        {
            if (actionThirds == null) return;

            SyncPCFormatRule syncPCFormatRule = new SyncPCFormatRule();
            foreach (ActionThird actionThird in actionThirds)
            {
                JsonInterventionLabour Json_group = syncPCFormatRule.ConvertPCFormatEntity<ActionThird, JsonInterventionLabour>(EntityKind.Web, actionThird, EntityKind.Mobile, PCFormatNode.InterventionLabour);
                Json_group.InterventionId = actionId.ToString("B");

                JsonInterventionLabours.Add(Json_group);

                int order = 0;
                foreach (ActionSupportThird actionSupportThird in actionThird.ActionSupportProdFacts)
                {
                    JsonInterventionPlotLabour Json_group2 = syncPCFormatRule.ConvertPCFormatEntity<ActionSupportThird, JsonInterventionPlotLabour>(EntityKind.Web, actionSupportThird, EntityKind.Mobile, PCFormatNode.InterventionPlotLabour);
                    Json_group2.InterventionId = actionId.ToString("B");
                    // Each plot labour row inherits the LabourId of its converted parent labour
                    // record.
                    Json_group2.LabourId = Json_group.LabourId;
                    Json_group2.Order = order;
                    order++;

                    JsonInterventionPlotLabours.Add(Json_group2);
                }
            }
        }
        private void ConvertActionHarvestsAndActionSupportHarvestsAndActionSupportHarvestMovement(Guid actionId, IEnumerable<ActionHarvest> actionHarvests)
        {
            if (actionHarvests == null) return;

            SyncPCFormatRule syncPCFormatRule = new SyncPCFormatRule();
            foreach (ActionHarvest actionHarvest in actionHarvests)
            {
                JsonInterventionHarvest Json_group = syncPCFormatRule.ConvertPCFormatEntity<ActionHarvest, JsonInterventionHarvest>(EntityKind.Web, actionHarvest, EntityKind.Mobile, PCFormatNode.InterventionHarvest);
                Json_group.InterventionId = actionId.ToString("B");

                JsonInterventionHarvests.Add(Json_group);

                int order = 0;
                foreach (ActionSupportHarvest actionSupportHarvest in actionHarvest.ActionSupportProdFacts)
                {
                    JsonInterventionPlotHarvest Json_group2 = syncPCFormatRule.ConvertPCFormatEntity<ActionSupportHarvest, JsonInterventionPlotHarvest>(EntityKind.Web, actionSupportHarvest, EntityKind.Mobile, PCFormatNode.InterventionPlotHarvest);
                    Json_group2.InterventionId = actionId.ToString("B");
                    // HarvestId comes from the parent harvest, and Order counts the plot harvests
                    // within that harvest, starting at 0.
                    Json_group2.HarvestId = Json_group.HarvestId;
                    Json_group2.Order = order;
                    order++;

                    JsonInterventionPlotHarvests.Add(Json_group2);

                    // Movements belong to one plot harvest. They take the action, the harvest and
                    // the plot's SupportId, so they depend on Json_group2 being converted first.
                    // HarvestMovements is not checked for null.
                    foreach (HarvestMovement harvestMovement in actionSupportHarvest.HarvestMovements)
                    {
                        JsonInterventionPlotHarvestMovement Json_group3 = syncPCFormatRule.ConvertPCFormatEntity<HarvestMovement, JsonInterventionPlotHarvestMovement>(EntityKind.Web, harvestMovement, EntityKind.Mobile, PCFormatNode.InterventionPlotHarvestMovement);
                        Json_group3.InterventionId = actionId.ToString("B");
                        Json_group3.HarvestId = Json_group.HarvestId;
                        Json_group3.SupportId = Json_group2.SupportId;

                        JsonInterventionPlotHarvestMovements.Add(Json_group3);
                    }
                }
            }
        }
        private void ConvertDeletedActions()
        {
            foreach (Guid actionId in DeletedActionIds)
            {
                // A deleted intervention carries only its Id and a Deleted status. Every other
                // field stays at its default.
                JsonInterventions.Add(new JsonIntervention
                {
                    Id = actionId.ToString("B"),
                    SyncStatus = EnumHelper.GetDataValue(SyncStatus.Deleted)
                });
            }
        }

        /// <summary>
        /// All editors are loaded in one query, and then each intervention whose source action has
        /// a non-empty editor receives that user's login. When the user is not found, the login is
        /// left unset. Load errors go into businessResult, which the caller creates and then
        /// discards.
        /// </summary>
        private static void SetLastUserModificationUserLogin(Dictionary<Guid, Common.Action.Action> actionsSrc, IEnumerable<JsonIntervention> actionsDst, BusinessResult businessResult)
        {
            UserFilter usersFilter = new UserFilter();
            usersFilter.LoadingLevel = LoadingLevel.System;

            // Null editor ids become Guid.Empty and are dropped here, and the HashSet removes
            // duplicates, so two actions edited by the same user cause that user to be loaded only
            // once.
            usersFilter.IdsToLoad = new HashSet<Guid>(actionsSrc.Values.Select(item => item.ActionDescription.LastUserModificationUserId.GetValueOrDefault()).Where(id => id != Guid.Empty));

            var users = new LoadCommonService().LoadUsers(usersFilter, out BusinessResult loadResult).ToDictionary(item => item.Id);
            businessResult.Merge(loadResult);

            foreach (JsonIntervention actionDst in actionsDst)
            {
                // new Guid parses the "B" formatted Id. Deleted interventions have no entry in
                // actionsSrc and are skipped.
                if (actionsSrc.TryGetValue(new Guid(actionDst.Id), out var actionSrc))
                {
                    if (!GuidHelper.IsNullOrEmpty(actionSrc.ActionDescription.LastUserModificationUserId))
                    {
                        if (users.TryGetValue(actionSrc.ActionDescription.LastUserModificationUserId.Value, out var user))
                        {
                            actionDst.LastUserModificationUserLogin = user.Login;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
