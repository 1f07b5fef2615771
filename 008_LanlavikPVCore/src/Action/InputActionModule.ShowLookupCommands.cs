/*
 * Handles the lookup modals that edit an action's plots, equipment, farm labor, supplies and
 * harvests. Plot selection goes through a plot-group modal: the chosen groups are turned into plot
 * ids for the action's harvest year and farms, then compared with the plots already on the action
 * to add rows, optionally remove rows, and recompute supports on production factors. Equipment,
 * farm labor and harvest follow one shared pattern. Each gathers the current ProdFactIds, builds a
 * helper with InitializeLookupHelper, and attaches an Initialize handler only while
 * UpdateFromModal runs. Supplies do their own diff of old and new selections. Diagnosis runs
 * through RunDiagnosis.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Localization;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.PV.Core.Harvest;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule :
        PVModule<Common.Action.Action, InputAction.ActionView>,
        ICropProvider
    {

        /// <summary>
        /// Returns the ids of the plots in the groups picked in a multi-select modal, or an empty
        /// list when the modal leaves SelectedKeys null. The result is meant as the selectedPlots
        /// input of AddRemovePlotsToAction.
        /// </summary>
        private static List<Guid> InitializeAndRetrievePlotsFromGroups(InputActionModule actionModule)
        {
            //Ouverture du modal de sélection des groupes de parcelles
            LookupHelper helper = LookupHelper.CreateHelper(actionModule);
            helper.KindId = "LookupPlotsGroupKindModal";
            helper.IsMultiSelection = true;
            // The handler is attached before Show and detached in the finally block, so it only
            // takes part in this modal and is removed even if Show throws.
            LookupPlotsGroupModule.LookupEvents[helper].Initialize += actionModule.InitializeLookupPlotsGroup_Selector;
            try
            {
                helper.Show();
            }
            finally
            {
                LookupPlotsGroupModule.LookupEvents[helper].Initialize -= actionModule.InitializeLookupPlotsGroup_Selector;
            }
            //Si aucun groupe n'est retourné, inutile de continuer
            var selectedKeys = helper.SelectedKeys;
            if (selectedKeys == null)
            {
                return new List<Guid>();
            }
            //Si des groupes ont été retournés, il faut récupérer les parcelles qui sont dans ces groupes
            var groupKeys = new List<EntityKey>();
            Guid farmGroupId = Guid.Empty;
            foreach (EntityKey key in selectedKeys)
            {
                // Only one farm group id reaches the filter: the first key's farmGroupId is kept,
                // and a later key replaces it only while it is still Guid.Empty. For example, keys
                // A (farm group F1) and B (F2) give F1.
                farmGroupId = farmGroupId == Guid.Empty ? (Guid)key["farmGroupId"] : farmGroupId;
                groupKeys.Add(key);
            }
            // The plots are limited to the selected groups, that single farm group, the current
            // action's harvest year, and the farms from the action filter's default settings.
            var filter = new Common.Parcels.Plot.LookupPlotFilter
            {
                Groups = groupKeys,
                FarmGroupIds = new List<Guid>
                {
                    farmGroupId
                },
                HarvestYearIds = new List<Guid>
                {
                    actionModule.CurrentItems.CurrentItem.ActionDescription.HarvestYearId
                },
                FarmIds = actionModule.ActionFilter.DefaultFilterSettings.FarmIds
            };
            var plotsResult = actionModule.LookupPlotDataProviderDescription.GetEntities(filter);
            // The business result is checked before Value is read for the plot ids.
            actionModule.CheckBusinessResult(plotsResult);
            return (from entries in plotsResult.Value
                    select entries.PlotId).ToList();
        }

        /// <summary>
        /// Adds a row for each plot in selectedPlots that is not in previousActionPlots. When
        /// remove is true, it also drops rows whose PlotId is not in selectedPlots. For example,
        /// previous {P1,P2} and selected {P2,P3} add P3, and with remove they also delete P1.
        /// Removal is checked against the live ActionPlots, not against previousActionPlots.
        /// </summary>
        private static void AddRemovePlotsToAction(ViewCommandExecutedEventArgs<InputActionModule> e, List<Guid> selectedPlots, List<Guid> previousActionPlots, bool remove = false)
        {
            ActionView actionView = e.EntityView.CurrentItems.CurrentItem;
            Hourglass.StartWait();
            try
            {

                #region ajout des parcelles

                var plotAdded = (from plotId in (selectedPlots.Except(previousActionPlots)).ToList()
                                 select plotId).ToList();
                foreach (var plotId in plotAdded)
                {
                    // Add creates a new ActionPlots row, and the PlotId is then set on that
                    // returned row.
                    var added = actionView.ActionPlots.Add();
                    added.PlotId = plotId;
                }

                #endregion

                #region suppression des parcelles
                if (remove)
                {
                    var plotToRemove = (from entry
                                in actionView.ActionPlots.Where(ap => !selectedPlots.Contains(ap.PlotId))
                                        select entry).ToList();

                    foreach (ActionPlotView actionplot in plotToRemove)
                    {
                        actionView.ActionPlots.Remove(actionplot);
                    }

                    // Removing plots changes what the drench volume is based on, so it is flagged
                    // for recalculation. Additions alone do not set this flag.
                    actionView.ActionDescription.NeedCalculateDrenchVolume = true;
                }
                #endregion

                #region Si parcelle ajoutée / supprimée alors recalcul du support dans prod fact

                // Rows whose PlotId is still Guid.Empty are left out, so supports are recomputed
                // only for plots that are actually set.
                var actionPlots = (from entry in actionView.ActionPlots.Where(ap => ap.PlotId != Guid.Empty) select entry).ToList();
                UpdateSupportsOnProdFacts(e, actionPlots);

                #endregion
            }
            finally
            {
                // The wait cursor is stopped in finally so it does not stay on if adding, removing
                // or the support update throws.
                Hourglass.StopWait();
            }
        }

        /// <summary>
        /// Returns the command value stored under ShowEquipmentLookupCommandProperty.
        /// </summary>
        public ViewCommand ShowEquipmentLookupCommand
        {
            get
            {
                return GetValue(ShowEquipmentLookupCommandProperty);
            }
        }

        /// <summary>
        /// Does nothing unless there is a current action with an ActionEquipments collection. The
        /// non-empty ProdFactIds preselect the equipment modal and are passed to UpdateFromModal as
        /// the previous state, against which the modal's selection is applied.
        /// </summary>
        private static void ShowEquipmentLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.ActionEquipments != null)
            {
                var prodFactIdKeys = (from actionEquipment in e.EntityView.CurrentItems.CurrentItem.ActionEquipments.Where(actionEquipment => !GuidHelper.IsNullOrEmpty(actionEquipment.ProdFactId))
                                      select actionEquipment.ProdFactId).ToList();

                var helper = e.EntityView.InitializeLookupHelper("EquipmentModalLookupKind", prodFactIdKeys);

                // The handler is attached only for the duration of the modal update. Unlike the
                // plot-group lookup, it is not detached inside a finally block.
                LookupEquipmentModule.LookupEvents[helper].Initialize += e.EntityView.InitializeLookupEquipment;
                e.EntityView.UpdateFromModal<Common.Action.ActionEquipment, InputAction.ActionEquipmentView, Common.Action.ActionSupportEquipment, InputAction.ActionSupportEquipmentView>(helper, e.EntityView.CurrentItems.CurrentItem.ActionEquipments, prodFactIdKeys);
                LookupEquipmentModule.LookupEvents[helper].Initialize -= e.EntityView.InitializeLookupEquipment;
            }
        }

        public ViewCommand ShowFarmLaborLookupCommand
        {
            get
            {
                return GetValue(ShowFarmLaborLookupCommandProperty);
            }
        }

        /// <summary>
        /// Same flow as the equipment lookup, applied to ActionThirds with the farm labor modal
        /// kind and the third-party lookup initializer.
        /// </summary>
        private static void ShowFarmLaborLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.ActionThirds != null)
            {
                var prodFactIdKeys = (from actionThird in e.EntityView.CurrentItems.CurrentItem.ActionThirds.Where(actionThird => !GuidHelper.IsNullOrEmpty(actionThird.ProdFactId))
                                      select actionThird.ProdFactId).ToList();

                var helper = e.EntityView.InitializeLookupHelper("FarmLaborModalLookupKind", prodFactIdKeys);

                LookupThirdModule.LookupEvents[helper].Initialize += e.EntityView.InitializeLookupThird;
                e.EntityView.UpdateFromModal<Common.Action.ActionThird, InputAction.ActionThirdView, Common.Action.ActionSupportThird, InputAction.ActionSupportThirdView>(helper, e.EntityView.CurrentItems.CurrentItem.ActionThirds, prodFactIdKeys);
                LookupThirdModule.LookupEvents[helper].Initialize -= e.EntityView.InitializeLookupThird;
            }
        }

        public ViewCommand ShowSuppliesLookupCommand
        {
            get
            {
                return GetValue(ShowSuppliesLookupCommandProperty);
            }
        }

        /// <summary>
        /// Opens the supply modal with the current supplies preselected, then adds rows for new
        /// picks and removes rows that were unpicked. For example, previous {S1,S2} and selected
        /// {S2,S3} add S3 and remove S1.
        /// </summary>
        private static void ShowSuppliesLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.ActionSupplies != null)
            {
                #region si un produit possède une quantité invalide, on retourne

                foreach (var actionSupply in e.EntityView.CurrentItems.CurrentItem.ActionSupplies)
                {
                    // Any supply with a major property violation stops the command before the
                    // modal opens. The one exception is a supply whose only blocking issue is the
                    // lookup's too-many-items violation, which does not stop it.
                    if (actionSupply.HasPropertiesViolation(BusinessViolationLevel.Major) && (!actionSupply.GetCurrentBusinessResult().HasViolations(BusinessErrorKinds.Lookup.HasTooManyItems)))
                    {
                        return;
                    }
                }

                #endregion

                #region pas de nouveau produit en cours d'ajout, sinon on le supprime ou on le valide

                // A row still being added must be settled first. Without a ProdFactId the row is
                // cancelled; with one it must pass Validate, or the command stops.
                if (e.EntityView.CurrentItems.CurrentItem.ActionSupplies.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.IsAdding)
                {
                    if (GuidHelper.IsNullOrEmpty(e.EntityView.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId))
                    {
                        e.EntityView.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.CancelEdit();
                    }
                    else if (!e.EntityView.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.Validate())
                    {
                        return;
                    }
                }


                #endregion

                // Only supplies with a set ProdFactId seed the preselection, and they also serve
                // as the baseline for the diff.
                var previousActionSupplies = (from actionSupply in e.EntityView.CurrentItems.CurrentItem.ActionSupplies.Where(actionSupply => actionSupply.ProdFactId != Guid.Empty)
                                              select actionSupply.ProdFactId).ToList();

                LookupHelper helper = LookupHelper.CreateHelper(e.EntityView);
                helper.KindId = "LookupSupplyModal";
                helper.IsMultiSelection = true;
                helper.SelectedKeys = (IList)previousActionSupplies;
                // The Initialize handler is attached just for this Show call.
                LookupSupplyModule.LookupEvents[helper].Initialize += e.EntityView.InitializeLookupSupply;
                helper.Show();
                LookupSupplyModule.LookupEvents[helper].Initialize -= e.EntityView.InitializeLookupSupply;

                // Nothing changes when the modal returns null or the same ids in the same order.
                // SequenceEqual is order-sensitive, so a reordered selection still goes through
                // the diff, but then adds and removes nothing. The casts assume the modal hands
                // back a List<Guid>.
                if (helper.SelectedKeys != null && !previousActionSupplies.SequenceEqual(((List<Guid>)helper.SelectedKeys)))
                {
                    Hourglass.StartWait();

                    var newSuppliesAdded = (from prodFactId in ((List<Guid>)helper.SelectedKeys).Except(previousActionSupplies)
                                            select prodFactId).ToList();
                    foreach (var prodFactId in newSuppliesAdded)
                    {
                        // Each Add makes the new row the current item, so the ProdFactId is set on
                        // that row. EndEdit is then called once, on the current item after the
                        // loop.
                        e.EntityView.CurrentItems.CurrentItem.ActionSupplies.Add();
                        e.EntityView.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.ProdFactId = prodFactId;
                    }
                    e.EntityView.CurrentItems.CurrentItem.ActionSupplies.CurrentItem.EndEdit();
                    Hourglass.StopWait();

                    // Rows still in the adding state are skipped, so only committed supplies whose
                    // ProdFactId is no longer selected are removed. The wait cursor is already
                    // stopped before this removal step.
                    var actionSuppliesRemoved = (from actionSupply in e.EntityView.CurrentItems.CurrentItem.ActionSupplies.Where(actionSupply => !actionSupply.IsAdding && !((List<Guid>)helper.SelectedKeys).Contains(actionSupply.ProdFactId))
                                                 select actionSupply).ToList();
                    foreach (var actionSupply in actionSuppliesRemoved)
                    {
                        e.EntityView.CurrentItems.CurrentItem.ActionSupplies.Remove(actionSupply);
                    }
                }
            }
        }

        public ViewCommand ShowHarvestLookupCommand
        {
            get
            {
                return GetValue(ShowHarvestLookupCommandProperty);
            }
        }

        /// <summary>
        /// Same flow as the equipment lookup, applied to ActionHarvests with the harvest modal kind
        /// and the harvest lookup initializer.
        /// </summary>
        private static void ShowHarvestLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            if (e.EntityView.CurrentItems != null && e.EntityView.CurrentItems.CurrentItem != null && e.EntityView.CurrentItems.CurrentItem.ActionHarvests != null)
            {
                var prodFactIdKeys = (from actionHarvest in e.EntityView.CurrentItems.CurrentItem.ActionHarvests.Where(actionHarvest => !GuidHelper.IsNullOrEmpty(actionHarvest.ProdFactId))
                                      select actionHarvest.ProdFactId).ToList();

                var helper = e.EntityView.InitializeLookupHelper("HarvestModalLookupKind", prodFactIdKeys);

                LookupHarvestModule.LookupEvents[helper].Initialize += e.EntityView.InitializeLookupHarvest;
                e.EntityView.UpdateFromModal<Common.Action.ActionHarvest, InputAction.ActionHarvestView, Common.Action.ActionSupportHarvest, InputAction.ActionSupportHarvestView>(helper, e.EntityView.CurrentItems.CurrentItem.ActionHarvests, prodFactIdKeys);
                LookupHarvestModule.LookupEvents[helper].Initialize -= e.EntityView.InitializeLookupHarvest;
            }
        }
        
        public ViewCommand DiagnosisCommand
        {
            get
            {
                return GetValue(DiagnosisCommandProperty);
            }
        }


        /// <summary>
        /// Delegates entirely to the module's RunDiagnosis.
        /// </summary>
        private static void DiagnosisCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputActionModule> e)
        {
            e.EntityView.RunDiagnosis();
        }

        /// <summary>
        /// Returns the command value stored under ActionTrackerDiagnosisCommandProperty.
        /// </summary>
        public ViewCommand ActionTrackerDiagnosisCommand
        {
            get
            {
                return GetValue(ActionTrackerDiagnosisCommandProperty);
            }
        }
    }
}
