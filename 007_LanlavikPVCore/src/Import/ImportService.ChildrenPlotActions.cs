/*
 * Shares the work recorded on a cut parent plot out to its child plots, then deletes the parents.
 * UpdateFertiPlotCut is called once per child plot. It resolves the parent id, has
 * UpdateActionParentWithChildren copy the parent's actions onto the child in its own transaction,
 * builds the child's fertilisation plot from the parent's, and queues the parent in the shared
 * _deletedParentPlot list. DeletedParentPlot later walks that list, removes each parent from its
 * actions and deletes it, so it must run after the children have been handled. Quantities and
 * worked surfaces go to a child in proportion to its surface over the parent's surface.
 * ManageDefaultResidueYieldAndResidueYieldUnit separately fills a crop's default residue yield
 * from a cached crop lookup.
 */
using Lanlavik.Data;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.ServiceModel;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Rules;

namespace Lanlavik.PV.Core.Import
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;
    using Action = Lanlavik.PV.Common.Action.Action;

    /// <summary> Import service </summary>
    public partial class ImportService : ServiceBase, IImportService
    {
        #region Methodes

        /// <summary>BusinessResult ManageDefaultResidueYieldAndResidueYieldUnit(Plot plot)</summary>
        /// <param name="plot">Plot</param>
        /// <param name="lookupCrops">Lookup crops collection cached (optional)</param>
        /// <returns>BusinessResult.</returns>
        private static BusinessResult ManageDefaultResidueYieldAndResidueYieldUnit(Plot plot, ref LookupCropCollection lookupCrops)
        {
            // Stays an empty result unless the crop lookup is loaded below, in which case the
            // load's result replaces it; a caller passing an already filled lookupCrops therefore
            // gets back a result with no violations.
            BusinessResult businessResult = new BusinessResult();
            // Acts only when the plot has a crop but no residue yield unit yet; an existing unit
            // is never overwritten, and a plot without PlotCrop is returned unchanged.
            if(plot.PlotCrop != null && !plot.PlotCrop.CropId.IsNullOrEmpty() && plot.PlotCrop.ResidueYieldUnitId.IsNullOrEmpty())
            {
                // Defaults apply only to the SET_PARTY and SET_SLIP plot kinds; other kinds keep
                // an empty unit.
                if (plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.SET_PARTY || plot.PlotCrop.PVPlotKindId == (int)PVPlotKinds.SET_SLIP)
                {
                    /* Dev 14189  fonction residu standard*/
                    if (lookupCrops == null)
                    {
                        // The crop lookup is loaded once and handed back through the ref
                        // parameter, so a caller looping over many plots runs the query for the
                        // first plot that needs it and reuses the cache afterwards.
                        LookupCropFilter lookupFilterCrop = new LookupCropFilter() { CropInfoLevels = LookupCropInfoLevels.ResidueYieldUnit } ;
                        lookupFilterCrop.DataKinds = DataKinds.EngineManaged;
                        lookupFilterCrop.LoadingLevel = LoadingLevel.Suppliers;
                        lookupFilterCrop.DisplayAllOnList = true;
                        // LoadCrops writes its own result into businessResult through the out
                        // parameter, and that is what this method returns.
                        lookupCrops = new LoadListService().LoadCrops(lookupFilterCrop, null, out businessResult);
                    }
                    // Matches the crop by id; a crop absent from the lookup leaves the plot
                    // untouched and adds no violation.
                    LookupCrop lookupCrop = lookupCrops.FirstOrDefault(x => x.Id == plot.PlotCrop.CropId);

                    if (lookupCrop != null)
                    {
                        // Yield and unit are both taken from the same lookup entry, so the pair
                        // stays consistent.
                        plot.PlotCrop.ResidueYield = lookupCrop.ResidueYield;
                        plot.PlotCrop.ResidueYieldUnitId = lookupCrop.ResidueYieldUnitId;
                    }
                }
            }
            return businessResult;
        }

        /// <summary> void UpdateFertiPlotCut(Plot addPlot) </summary>
        /// <param name="addPlot">Plot</param>
        /// <param name="result">Receives the violations of the fertilisation copy</param>
        private void UpdateFertiPlotCut(Plot addPlot, BusinessResult result)
        {
            // The parent id comes from the plot description when it is set, otherwise from
            // IEDalService; if it is still empty after that, the plot has no parent and nothing
            // below runs.
            Guid parentPlotId = Guid.Empty;
            if (addPlot.PlotDescription.ParentPlotId.IsNullOrEmpty())
            {
                parentPlotId = IEDalService.GetParentPlotId(addPlot).Value;
            }
            else
            {
                parentPlotId = addPlot.PlotDescription.ParentPlotId.Value;
            }
            if (!parentPlotId.IsNullOrEmpty())
            {
                //Cas flag cutPlot = true => on recopie les apports sur les nouvelles parcelles
                BusinessResult businessResult = new BusinessResult();
                // Loads the parent's fertilisation plot with its actions and base plot data;
                // violations from this load go into the local businessResult and later into
                // result.
                FertiPlotCollection fertiPlots = FertiDalService.LoadFertiPlots(
                    new FertiPlotFilter()
                    {
                        IsFertiPlotCreating = false,
                        LoadingLevel = LoadingLevel.Base,
                        PlotIds = new HashSet<Guid>() { parentPlotId },
                        FertiPlotInfoLevels = FertiPlotInfoLevels.Actions | FertiPlotInfoLevels.PlotsBase
                    }
                    , businessResult);


                // Copies the parent's actions onto the child whatever the fertilisation load
                // returned. That method keeps its own result and its own transaction, so its
                // violations neither reach result nor stop the code below.
                UpdateActionParentWithChildren(addPlot, parentPlotId);

                if (!fertiPlots.IsNullOrEmpty())
                {
                    // The filter asked only for the parent, so this picks the parent's entry; if
                    // none matches, no fertilisation plot is built for the child.
                    FertiPlot parentFerti = fertiPlots.FirstOrDefault(item => item.FertiPlotDescription.PlotId == parentPlotId); //parcelle mère
                    if (parentFerti != null)
                    {
                        FertiPlot newFerti = FertilizingRule.GenerateFertiPlotFromCuttedPlot(parentFerti, addPlot);
                        // The child's generated fertilisation plot is wrapped in a collection so
                        // that CalcFertiPlotAction can recompute its action calendar with the
                        // PlanificationConfirmedDone status.
                        FertiPlotCollection newFertiPlots = new FertiPlotCollection { newFerti }; //parcelles filles
                        //Recalcul du calendrier pour les fertiPlots
                        businessResult.Merge(new FertiService().CalcFertiPlotAction(newFertiPlots, ActionStatuses.PlanificationConfirmedDone));
                    }
                }
                // Every violation found for this child reaches the caller's result, even when the
                // parent is then kept off the deletion list.
                result.Merge(businessResult);
                // On violations this child does not queue the parent for deletion; another child
                // of the same parent that succeeds can still queue it.
                if (businessResult.HasViolations())
                    return;
                // _deletedParentPlot is created on first use and lives on this service instance,
                // where DeletedParentPlot reads it later.
                if (_deletedParentPlot == null)
                    _deletedParentPlot = new List<Guid>();
                // Each child of one parent reaches this point, but the parent id is added only
                // once, so it is deleted once. For example, a plot cut into three children gives
                // three calls and one entry.
                if (!_deletedParentPlot.Contains(parentPlotId))
                    _deletedParentPlot.Add(parentPlotId);
            }
        }

        /// <summary> void UpdateActionParentWithChildren(Plot childrenPlot) </summary>
        /// <param name="childrenPlot">Plot</param> 
        private static void UpdateActionParentWithChildren(Plot childrenPlot, Guid parentPlotId)
        {
            // Collects every violation of this method. It is never returned; its only effect is
            // deciding whether the transaction below is completed.
            BusinessResult businessResult = new BusinessResult();
            ActionDalService actionDalService = new ActionDalService();
            PlotFilter plotParentFilter = new PlotFilter()
            {
                LoadingLevel = LoadingLevel.Base,
                Ids = new HashSet<Guid>() { parentPlotId }
            };
            // The parent is loaded with its description and its surface. The description carries
            // the SupportId used to find the parent's entries in actions, and the surface is the
            // divisor when sharing out quantities.
            Plot plotParent = new PlotDalService().LoadPlots(plotParentFilter, PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotSurface, businessResult).FirstOrDefault();
            // Without the parent there is nothing to share out, and nothing is written.
            if (businessResult.HasViolations() || plotParent == null)
                return;
            // Loads all actions on the parent, hidden ones included, with their plots, equipment,
            // thirds, supplies and harvests, because each of these lists gets a child entry below.
            // This load runs before the transaction opens.
            ActionCollection actions = actionDalService.LoadActionsWithDependencies(null, LoadingLevel.Suppliers, ActionInfoLevels.ActionPlot | ActionInfoLevels.ActionEquipment | ActionInfoLevels.ActionThird | ActionInfoLevels.ActionSupply | ActionInfoLevels.ActionHarvest,
                new ActionFilter()
                {
                    PlotIds = new List<Guid> { parentPlotId },
                    DefaultFilterSettings = new DefaultFilterSettings()
                    {
                        FarmIds = null,
                        FarmGroupIds = null,
                    },
                    LoadOnlyVisibleActions = false,
                    AddSupplyOrder = true
                }, null, businessResult);
            // RequiresNew gives this copy its own transaction, committed or rolled back apart from
            // any ambient one.
            using (TransactionScope tran = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
            {
                using (Connect connect = new Connect())
                {
                    try
                    {
                        // The connection is opened inside the try block, so a SqlException raised
                        // while opening is analysed like the others.
                        connect.Open();
                        // With no actions on the parent, only the PreviousPlotId update below
                        // runs.
                        if (!actions.IsNullOrEmpty())
                        {
                            // Child entries are added in memory to the loaded actions;
                            // UpdateActions then persists them with the add-or-modify and remove
                            // filter levels.
                            actions = CopyActionOnChildren(actions, plotParent, childrenPlot);
                            BusinessResult operationBR = new BusinessResult();
                            actionDalService.UpdateActions(actions, ActionInfoLevels.ActionPlot | ActionInfoLevels.ActionEquipment
                                | ActionInfoLevels.ActionThird | ActionInfoLevels.ActionSupply | ActionInfoLevels.ActionHarvest,
                                new ActionFilter { FilterInfoLevels = FilterInfoLevels.AddOrModify | FilterInfoLevels.Remove, }, connect,
                                operationBR, true);
                            businessResult.Merge(operationBR);
                            #region Update fertilizer content supplies
                            // Re-checks fertilizer content for the supplies of every loaded
                            // action, including actions that got no child entry.
                            businessResult.Merge(ActionRuleService.CheckFertilizerContentActionSupportSupplies(new HashSet<Guid>(actions.Select(a => a.Id))));
                            #endregion
                        }
                        #region Update parent plotId on childrens
                        // Points every plot of the current domain whose PreviousPlotId is the cut
                        // parent at this child instead. When a parent has several children, the
                        // first child whose transaction commits takes these links, because later
                        // runs find no row still pointing at the parent.
                        string sql = @"  UPDATE PV.Plot
                                            SET PV.Plot.PreviousPlotId = @NewPlotId
                                            WHERE PV.Plot.PreviousPlotId = @CuttedPlotId
                                            AND PV.Plot.DomainId = @DomainId;";
                        using (SqlCommand comand = connect.CreateSqlCommand(sql))
                        {
                            comand.Parameters.Clear();
                            comand.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                            comand.Parameters.Add(SqlQueryService.CreateGuidParameter("@NewPlotId", childrenPlot.Id));
                            comand.Parameters.Add(SqlQueryService.CreateGuidParameter("@CuttedPlotId", plotParent.Id));
                            comand.ExecuteNonQuery();
                        }
                        #endregion
                    }
                    catch (SqlException se)
                    {
                        // A SqlException becomes violations on businessResult, which keeps
                        // Complete from being called, so disposing the scope rolls the work back.
                        new SqlDataExceptionHandlerPlot().Analyze(se, businessResult);
                    }
                }
                // Completes only if nothing failed: not the loads, the action update, the
                // fertilizer check or the SQL update. Otherwise all changes made here are rolled
                // back.
                if (!businessResult.HasViolations())
                {
                    tran.Complete();
                }
            }
        }

        /// <summary> ActionCollection CopyActionOnChildren(ActionCollection actionCollection, Plot childrenPlot) </summary>
        /// <param name="actions">ActionCollection</param>
        /// <param name="childrenPlot">Plot</param> 
        private static ActionCollection CopyActionOnChildren(ActionCollection actions, Plot plotParent, Plot childrenPlot)
        {
            int index;
            ActionPlot actionPlot;
            decimal totalSurface;
            decimal childrenSurface;
            // Only actions whose status id is 4 are split; all others are left as loaded. Actions
            // are changed in place, and the same collection is returned.
            foreach (Action action in actions.Where(action => action.ActionDescription.ActionStatusId == 4))
            {
                // Actions with no entry for the parent's support are skipped.
                if (action.ActionPlots.Select(actionPlot => actionPlot.SupportId).Contains(plotParent.PlotDescription.SupportId)) //fix 339344
                {
                    actionPlot = action.ActionPlots.First(actionPlot => actionPlot.SupportId == plotParent.PlotDescription.SupportId);
                    // index is the position of the parent's first entry in ActionPlots. The
                    // child's entry is inserted there, which pushes the parent's entry one place
                    // later, and the same index is reused for the equipment, third, supply and
                    // harvest lists.
                    index = action.ActionPlots.FindIndex(0, action.ActionPlots.Count, actionPlot => actionPlot.SupportId == plotParent.PlotDescription.SupportId);
                    totalSurface = action.ActionPlots.First(actionPlot => actionPlot.SupportId == plotParent.PlotDescription.SupportId).WorkedSurface; //surface de la parcelle mere
                    // childrenSurface holds the parent plot's total surface; it is the divisor for
                    // this share and is passed as totalSurface to every copy method below.
                    childrenSurface = plotParent.PlotSurfaces.Surface; //surface sur laquelle le travail a été fait
                    // Worked surface is child surface over parent surface times the parent's
                    // worked surface. For example, worked 10, parent 20 and child 5 give 10 × (5 /
                    // 20) = 2.5. Growth stage, SPE and ZNT kinds and the comment are copied, the
                    // new entry gets a fresh ActionSupportId, and the parent's own entry is left
                    // unchanged.
                    action.ActionPlots.Insert(index, new ActionPlot()
                    {
                        SupportId = childrenPlot.PlotDescription.SupportId,
                        ActionId = action.Id,
                        WorkedSurface = totalSurface * (childrenPlot.PlotSurfaces.Surface / childrenSurface),
                        GrowthStageId = actionPlot.GrowthStageId,
                        SPEKindId = actionPlot.SPEKindId, //on passe par les actionplots pour recuperer les variables qui sont par actionplot
                        ZNTKindId = actionPlot.ZNTKindId,
                        Comment = actionPlot.Comment,
                        ActionSupportId = Guid.NewGuid()
                    });

                    // Each dependent list is processed only when it exists and has items, and the
                    // result is assigned back to the action.
                    if (action.ActionEquipments != null && action.ActionEquipments.Any())
                    {
                        action.ActionEquipments = CopyActionEquipmentOnChildren(action, index, plotParent, childrenPlot, childrenSurface);
                    }
                    if (action.ActionThirds != null && action.ActionThirds.Any())
                    {
                        action.ActionThirds = CopyActionThirdOnChildren(action, index, plotParent, childrenPlot, childrenSurface);
                    }
                    if (action.ActionSupplies != null && action.ActionSupplies.Any())
                    {
                        action.ActionSupplies = CopyActionSupplyOnChildren(action, index, plotParent, childrenPlot, childrenSurface);
                    }
                    if (action.ActionHarvests != null && action.ActionHarvests.Any())
                    {
                        action.ActionHarvests = CopyActionHarvestOnChildren(action, index, plotParent, childrenPlot, childrenSurface);
                    }
                }
            }
            return actions;
        }

        /// <summary> ActionHarvestCollection CopyActionHarvestOnChildren(Action action, int index, Plot plotParent, Plot childrenPlot, decimal totalSurface) </summary>
        /// <param name="action">Action</param>
        /// <param name="index">int</param> 
        /// <param name="plotParent">Plot</param> 
        /// <param name="childrenPlot">Plot</param>
        /// <param name="totalSurface">decimal</param>
        private static ActionHarvestCollection CopyActionHarvestOnChildren(Action action, int index, Plot plotParent, Plot childrenPlot, decimal totalSurface)
        {
            ActionSupportHarvest actionHarvest;
            // Harvest lines are handled one by one; a line with no entry for the parent's support
            // gets no child entry.
            foreach (ActionHarvest ah in action.ActionHarvests)
            {
                if (ah.ActionSupportProdFacts != null && ah.ActionSupportProdFacts.Any(actionSupportHarvest1 => actionSupportHarvest1.SupportId == plotParent.PlotDescription.SupportId))
                {
                    // Only the first entry for the parent's support is copied, even if the line
                    // holds several.
                    actionHarvest = ah.ActionSupportProdFacts.First(actionSupportHarvest1 => actionSupportHarvest1.SupportId == plotParent.PlotDescription.SupportId);
                    // Inserts at the index found in ActionPlots, not at a position searched in
                    // this list. Quantity is shared by surface, so 40 with child 5 and parent 20
                    // gives 10; the production fact and the unit are copied.
                    ah.ActionSupportProdFacts.Insert(index, new ActionSupportHarvest()
                    {
                        ProdFactId = actionHarvest.ProdFactId,
                        SupportId = childrenPlot.PlotDescription.SupportId,
                        Quantity = actionHarvest.Quantity * (childrenPlot.PlotSurfaces.Surface / totalSurface),
                        UnitId = actionHarvest.UnitId
                    });
                }
            }
            // Returns the same collection it changed in place.
            return action.ActionHarvests;
        }

        /// <summary> ActionSupplyCollection CopyActionSupplyOnChildren(Action action, int index, Plot plotParent, Plot childrenPlot, decimal totalSurface) </summary>
        /// <param name="action">Action</param>
        /// <param name="index">int</param> 
        /// <param name="plotParent">Plot</param> 
        /// <param name="childrenPlot">Plot</param>
        /// <param name="totalSurface">decimal</param>
        private static ActionSupplyCollection CopyActionSupplyOnChildren(Action action, int index, Plot plotParent, Plot childrenPlot, decimal totalSurface)
        {
            ActionSupportSupply actionSupply;
            foreach (ActionSupply asu in action.ActionSupplies)
            {
                // A supply line gets a child entry only if it has an entry for the parent's
                // support, copied from the first one found.
                if (asu.ActionSupportProdFacts != null && asu.ActionSupportProdFacts.Any(actionSupportSupply1 => actionSupportSupply1.SupportId == plotParent.PlotDescription.SupportId))
                {
                    actionSupply = asu.ActionSupportProdFacts.First(actionSupportSupply1 => actionSupportSupply1.SupportId == plotParent.PlotDescription.SupportId);
                    // The child's quantity is the parent's quantity times child surface over
                    // parent surface, inserted at the ActionPlots index. Unlike harvests, no unit
                    // is copied.
                    asu.ActionSupportProdFacts.Insert(index, new ActionSupportSupply()
                    {
                        ProdFactId = actionSupply.ProdFactId,
                        SupportId = childrenPlot.PlotDescription.SupportId,
                        Quantity = actionSupply.Quantity * (childrenPlot.PlotSurfaces.Surface / totalSurface)
                    });
                }
            }
            return action.ActionSupplies;
        }

        /// <summary> ActionThirdCollection CopyActionThirdOnChildren(Action action, int index, Plot plotParent, Plot childrenPlot, decimal totalSurface) </summary>
        /// <param name="action">Action</param>
        /// <param name="index">int</param> 
        /// <param name="plotParent">Plot</param> 
        /// <param name="childrenPlot">Plot</param>
        /// <param name="totalSurface">decimal</param>
        private static ActionThirdCollection CopyActionThirdOnChildren(Action action, int index, Plot plotParent, Plot childrenPlot, decimal totalSurface)
        {
            ActionSupportThird actionThird;
            foreach (ActionThird at in action.ActionThirds)
            {
                // Third-party lines follow the same rule: only lines with an entry for the
                // parent's support are extended.
                if (at.ActionSupportProdFacts != null && at.ActionSupportProdFacts.Any(actionSupportThird1 => actionSupportThird1.SupportId == plotParent.PlotDescription.SupportId))
                {
                    actionThird = at.ActionSupportProdFacts.First(actionSupportThird1 => actionSupportThird1.SupportId == plotParent.PlotDescription.SupportId);
                    // Adds the child's share of the parent's quantity, for example 6 × (10 / 30) =
                    // 2, at the ActionPlots index.
                    at.ActionSupportProdFacts.Insert(index, new ActionSupportThird()
                    {
                        ProdFactId = actionThird.ProdFactId,
                        SupportId = childrenPlot.PlotDescription.SupportId,
                        Quantity = actionThird.Quantity * (childrenPlot.PlotSurfaces.Surface / totalSurface)
                    });
                }
            }
            return action.ActionThirds;
        }

        /// <summary> ActionEquipmentCollection CopyActionEquipmentOnChildren(Action action, int index, Plot plotParent, Plot childrenPlot, decimal totalSurface) </summary>
        /// <param name="action">Action</param>
        /// <param name="index">int</param> 
        /// <param name="plotParent">Plot</param> 
        /// <param name="childrenPlot">Plot</param>
        /// <param name="totalSurface">decimal</param>
        private static ActionEquipmentCollection CopyActionEquipmentOnChildren(Action action, int index, Plot plotParent, Plot childrenPlot, decimal totalSurface)
        {
            ActionSupportEquipment actionEquip;
            foreach (ActionEquipment ae in action.ActionEquipments)
            {
                // Equipment lines are extended only when they hold an entry for the parent's
                // support; the first such entry is the source.
                if (ae.ActionSupportProdFacts != null && ae.ActionSupportProdFacts.Any(actionSupportEquipment1 => actionSupportEquipment1.SupportId == plotParent.PlotDescription.SupportId))
                {
                    actionEquip = ae.ActionSupportProdFacts.First(actionSupportEquipment1 => actionSupportEquipment1.SupportId == plotParent.PlotDescription.SupportId);
                    // Equipment quantity is shared by the same surface ratio and inserted at the
                    // ActionPlots index.
                    ae.ActionSupportProdFacts.Insert(index, new ActionSupportEquipment()
                    {
                        ProdFactId = actionEquip.ProdFactId,
                        SupportId = childrenPlot.PlotDescription.SupportId,
                        Quantity = actionEquip.Quantity * (childrenPlot.PlotSurfaces.Surface / totalSurface)
                    });
                }
            }
            return action.ActionEquipments;
        }
        #endregion

        /// <summary>
        /// Deletes every parent queued by UpdateFertiPlotCut, so it must run after all children
        /// have been handled; each parent gets its own RequiresNew transaction. businessResult is
        /// shared across the loop, so once any parent produces a violation, the transactions of all
        /// later parents are not completed either.
        /// </summary>
        private void DeletedParentPlot()
        {
            BusinessResult businessResult = new BusinessResult();
            PlotDalService plotDalService = new PlotDalService();
            /* Dev16200   18-12-2019 : résolution problème chainage*/
            #region Suppresion de la parcelle(Pour fusion et découpage)
                
                foreach (Guid plotId in _deletedParentPlot)
                {
                PlotFilter plotParentFilter = new PlotFilter();
                plotParentFilter.LoadingLevel = LoadingLevel.Base;
                plotParentFilter.Ids = new HashSet<Guid>() { plotId };
                // Loads the parent with its description and surface so that its entries can be
                // found in the actions; load violations go to the shared result.
                Plot plotParent = plotDalService.LoadPlots(
                    plotParentFilter, PlotInfoLevels.PlotDescription | PlotInfoLevels.PlotSurface, businessResult).FirstOrDefault();

                // Loads all actions on the parent, hidden ones included, with the same dependency
                // levels used when copying. Child entries committed earlier are among them.
                ActionCollection actions = new ActionDalService().LoadActionsWithDependencies(null, LoadingLevel.Suppliers, ActionInfoLevels.ActionPlot | ActionInfoLevels.ActionEquipment | ActionInfoLevels.ActionThird | ActionInfoLevels.ActionSupply | ActionInfoLevels.ActionHarvest,
                        new ActionFilter()
                        {
                            PlotIds = new List<Guid> { plotId },
                            DefaultFilterSettings = new DefaultFilterSettings()
                            {
                                FarmIds = null,
                            },
                            LoadOnlyVisibleActions = false,
                            AddSupplyOrder = true
                        }, null, businessResult);


                using (TransactionScope tran = TransactionScopeHelper.GetNewTransactionScope(TransactionScopeOption.RequiresNew))
                {
                    using (Connect connect = new Connect())
                    {
                        try
                        {
                            connect.Open();
                            if (actions != null && actions.Any())
                            {
                                // DeletePlotInActions reworks the loaded actions for the parent
                                // plot before they are persisted with add-or-modify and remove.
                                actions = DeletePlotInActions(actions, plotParent);
                                BusinessResult operationBR = new BusinessResult();
                                new ActionDalService().UpdateActions(actions, ActionInfoLevels.ActionPlot | ActionInfoLevels.ActionEquipment
                                    | ActionInfoLevels.ActionThird | ActionInfoLevels.ActionSupply | ActionInfoLevels.ActionHarvest,
                                    new ActionFilter { FilterInfoLevels = FilterInfoLevels.AddOrModify | FilterInfoLevels.Remove, }, connect,
                                    operationBR, true);
                                businessResult.Merge(operationBR);
                            }
                            // The parent plot is deleted as a user deletion on the same
                            // connection, whether or not it had actions.
                            PlotDalService.DeletePlots(new PlotFilter(), new HashSet<Guid>() { plotId }, DeleteKinds.User, connect, businessResult);
                        }
                        catch (SqlException se)
                        {
                            // SQL errors become violations on the shared result, which blocks the
                            // commit for this parent and every later one.
                            new SqlDataExceptionHandlerPlot().Analyze(se, businessResult);
                        }
                    }
                    // Completes only when the shared result holds no violation from this iteration
                    // or any earlier one.
                    if (!businessResult.HasViolations())
                    {
                        tran.Complete();
                    }
                }

              }
                #endregion

        }
    }
}
