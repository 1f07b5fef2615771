/*
 * Handles property-change events on the plots, harvests and supplies of the action being edited,
 * and keeps the dependent data of that action in step. A support change on a plot recomputes the
 * worked surface, copies farm data from the plot, reconciles harvests, adds the current user as a
 * third when needed, resets the growth stage and pushes the surface change into the support
 * production facts. Worked-surface events validate the proposed value, reload action detail and
 * then pass the old and new surfaces on to the same support update. All handlers work on
 * CurrentItems.CurrentItem and its current action plot, and the plot-id changing handler stores
 * into _currentChangingPlotId the plot id that the support handler later reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Data;
using Lanlavik.Rights;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Harvest;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.PV.Core.Action.InputAction;

namespace Lanlavik.PV.Core.Action
{
    //===============================================================
    public partial class InputActionModule
    {
        /// <summary>
        /// Handles a change of support on an action plot, working on the current action rather than
        /// on any action taken from the event.
        /// </summary>
        private void SupportIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Action.ActionPlot, ActionSupportView<Lanlavik.PV.Common.Action.ActionPlot>, Guid> e)
        {
            Lanlavik.PV.Core.Action.InputAction.ActionPlotView actionPlotView = e.EntityView as Lanlavik.PV.Core.Action.InputAction.ActionPlotView;
            Lanlavik.PV.Core.Action.InputAction.ActionView actionView = this.CurrentItems.CurrentItem;

            // Read before UpdateActionPlotSurface, which can assign WorkedSurface from a plot
            // surface, so the support update below carries the surface both before and after that
            // step.
            decimal? oldWorkedSurface = actionPlotView.WorkedSurface;

            UpdateActionPlotSurface(actionView, actionPlotView);

            // Copies farm data from the plot lookup, may clear harvests and loads any detail
            // levels that are still missing.
            UpdateActionPlot();
            UpdateActionIsBellatroPreco();
            // True only when the old id is null or empty and the new one is not: Empty to id A
            // gives true, id A to id B gives false, and id A to Empty gives false.
            bool isFirstSupport = GuidHelper.IsNullOrEmpty(e.OldValue) && !GuidHelper.IsNullOrEmpty(e.CurrentValue);
            // A one-entry list that describes the move from the old support and surface to the new
            // support and surface.
            List<Lanlavik.PV.Core.Action.InputAction.SupportUpdater.SupportUpdate> supportUpdateList = new List<Lanlavik.PV.Core.Action.InputAction.SupportUpdater.SupportUpdate>();
            Lanlavik.PV.Core.Action.InputAction.SupportUpdater.SupportUpdate supportUpdate = new Lanlavik.PV.Core.Action.InputAction.SupportUpdater.SupportUpdate();
            supportUpdate.NewSuppportId = e.CurrentValue;
            supportUpdate.OldSupportId = e.OldValue;
            supportUpdate.OldSurface = oldWorkedSurface;
            supportUpdate.NewSurface = actionPlotView.WorkedSurface;
            supportUpdateList.Add(supportUpdate);

            // A first support is passed as a plain list of new support ids in the first argument;
            // any other change goes through the second argument as the old/new update list.
            if (isFirstSupport)
            {
                actionView.UpdateActionSupportProdFacts(new List<Guid> { e.CurrentValue }, null, null);
            }
            else
            {
                actionView.UpdateActionSupportProdFacts(null, supportUpdateList, null);
            }

            UpdateThirdFarmlaborIfHasNotRightOnAllActions();

            // Reads the plot of the current action plot; UpdateGrowthStageFromUpdateActionPlot
            // reads CropName from it without a null check.
            Lanlavik.PV.Common.Parcels.Plot.LookupPlot lookupCurrentPlot = LookupPlotDataProviderDescription.GetEntity(this.CurrentItems.CurrentItem.ActionPlots.CurrentItem.PlotId);
            UpdateGrowthStageFromUpdateActionPlot(lookupCurrentPlot);

            // Recomputes the fertilisation coefficients in modification mode for the new support
            // only.
            actionView.RefreshFertiCoefficients(ActionModes.Modification, null, new List<Guid> { e.CurrentValue }, false);

            // When the plot already had a support, the plot id saved by PlotIdProperty_Changing is
            // passed to the helper with the current harvest year id, or with null when no harvest
            // year is set.
            if (e.OldValue != Guid.Empty)
            {
                Common.Parcels.Plot.LookupPlot currentPlot = LookupPlotDataProviderDescription.GetEntity(_currentChangingPlotId);
                if (currentPlot != null)
                {
                    _mileosUIHelper.AddPlotId(currentPlot.PlotId, CurrentHarvestYear?.YearId);
                }
            }

            // The adding flow is completed only when a plot gets its first support while the
            // action is still being added.
            if (e.OldValue == Guid.Empty && this.CurrentItems.CurrentItem.IsAdding == true)
            {
                CompleteRealized.CompleteCurrentAddingAction();
            }
        }

        /// <summary>
        /// Mettre à jour le tiers courant en tant que tiers (Issue 32606)
        /// </summary>
        private void UpdateThirdFarmlaborIfHasNotRightOnAllActions()
        {
            // Users with rights on all actions leave the third list as it is. Other users have
            // their own third id added, unless a row with that ProdFactId is already present.
            if (HasRightOnAllActions)
            {
                return;
            }
            else
            {
                Lanlavik.PV.Core.Action.InputAction.ActionView actionView = this.CurrentItems.CurrentItem;

                if (actionView.ActionThirds != null)
                {
                    if (actionView.ActionThirds.Any(item => item.ProdFactId == PVContextManager.GetCurrentThirdUserId()))
                    {
                        return;
                    }
                }

                // The collection is opened for edit before the add, and the new row gets its own
                // BeginEdit/EndEdit around setting ProdFactId.
                actionView.ActionThirds.BeginEdit();
                ActionThirdView actionThirdView = actionView.ActionThirds.Add();
                actionThirdView.BeginEdit();
                actionThirdView.ProdFactId = PVContextManager.GetCurrentThirdUserId();
                actionThirdView.EndEdit();

                // Loads the current user's third at detail level, limited to the employee
                // category. The returned entities are not kept; only the business result is passed
                // to CheckBusinessResult.
                LookupThirdFilter lookupThirdFilter = new LookupThirdFilter
                {
                    IdsToLoad = new HashSet<Guid> { PVContextManager.GetCurrentThirdUserId() },
                    LoadingLevel = LoadingLevel.Detail,
                    ThirdCategories = ThirdCategories.Employee
                };
                BusinessResult result;
                LookupThirdDataProviderDescription.GetEntities(lookupThirdFilter, out result);
                CheckBusinessResult(result);

                actionView.SaveActionProdFactsIsDetailedValues();
            }
        }

        /// <summary>
        /// Saves the plot id that the action plot holds before the change. When the current value
        /// is empty, the call returns early, so the id saved by an earlier change stays in place.
        /// </summary>
        private void PlotIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Action.ActionPlot, Lanlavik.PV.Core.Action.InputAction.ActionPlotView, Guid> e)
        {
            if (e.CurrentValue == Guid.Empty)
            {
                return;
            }
            _currentChangingPlotId = e.EntityView.PlotId;

        }

        /// <summary>
        /// Handles a new plot on an action plot. It recomputes the ferti ceiling right type for
        /// that plot alone, resets a pending ZNT warning when the parent action is at the Warning
        /// level, and always clears the phenological stage.
        /// </summary>
        private void PlotIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Lanlavik.PV.Common.Action.ActionPlot, Lanlavik.PV.Core.Action.InputAction.ActionPlotView, Guid> e)
        {
            const int DOUBLING_VALUE = 1; // valeur par défaut du coefficient de doublement de la surface travaillée

            List<Guid> plotIdList = new List<Guid>();
            plotIdList.Add(e.EntityView.PlotId);
            CalcFertiCeilingCellRightType(plotIdList);

            // Issue 41829 begin
            // La vérification n'était pas correcte, il faut traiter la valeur HasWarning comme un enum, et le test doit être fait sur la presence d'une alerte (l'ancien comportement ?) c'est bien une alerte qui indique un sursoclage
            if ((e.EntityView.ParentView as Lanlavik.PV.Core.Action.InputAction.ActionView).HasWarning.Equals(DiagnosisInfoLevel.Warning))
            // Issue 41829 end
            // Issue 30449 begin
            {
                // Issue 30449 : à réinitialiser ici sans problème, l'alerte a bien déjà été crée par le diagnostic sur la surface initiale
                if (e.EntityView.HasZNTWarning.GetValueOrDefault())
                {
                    // Récupérer l'entité en cours d'édition (e.EntityView peut etre périmé)
                    Lanlavik.PV.Core.Action.InputAction.ActionPlotView actionPlotview = e.EntityView;
                    // With DOUBLING_VALUE at 1, a surface of 12.5 stays 12.5 and a null surface
                    // stays null. The visible effect inside this edit is that HasZNTWarning is set
                    // to false.
                    actionPlotview.BeginEdit();

                    // Mettre à jour la surface travaillée pour la remettre en l'état après le calcul de doublement de la ZNT
                    actionPlotview.WorkedSurface = actionPlotview.WorkedSurface * DOUBLING_VALUE;
                    actionPlotview.HasZNTWarning = false;

                    actionPlotview.EndEdit();
                }
            } //Issue 30449 end

            // Cleared whatever the warning state, so no phenological stage is kept across a plot
            // change.
            e.EntityView.PhenologicalStageId = null;
        }


        /// <summary>
        /// Does nothing when the plot lookup returns null. Otherwise it copies FarmId onto the
        /// current action plot and FarmGroupId onto the action description, inside an edit that it
        /// opens and does not close here. It then reconciles harvests and loads any missing detail.
        /// </summary>
        private void UpdateActionPlot()
        {
            Common.Parcels.Plot.LookupPlot lookupCurrentPlot = LookupPlotDataProviderDescription.GetEntity(this.CurrentItems.CurrentItem.ActionPlots.CurrentItem.PlotId);

            if (lookupCurrentPlot != null)
            {
                //ticket 36863
                this.CurrentItems.CurrentItem.ActionPlots.CurrentItem.FarmId = lookupCurrentPlot.FarmId;
                this.CurrentItems.CurrentItem.ActionDescription.BeginEdit();
                this.CurrentItems.CurrentItem.ActionDescription.FarmGroupId = lookupCurrentPlot.FarmGroupId;
                // Harvests are reconciled only for an action with exactly one plot; with two plots
                // the existing harvests are left alone.
                if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.ActionPlots != null && this.CurrentItems.CurrentItem.ActionPlots.Count() == 1)
                {
                    ManageActionHarvestFromUpdateActionPlot(lookupCurrentPlot);
                }

                CalculateInfoLevelAndLoadData();
            }
        }



        /// <summary>
        /// Acts only when the user has EntryCreateModify rights on the harvest tab. Harvests are
        /// loaded first if they have never been loaded (null). The list is then cleared when the
        /// botanical species of the first harvest's production fact differs from the plot's: plot
        /// species X against harvest species Y clears it, equal species keep it, and a missing
        /// harvest lookup keeps it.
        /// </summary>
        private void ManageActionHarvestFromUpdateActionPlot(Lanlavik.PV.Common.Parcels.Plot.LookupPlot lookupCurrentPlot)
        {
            //Si on a les droits sur l'onglet alors on efface la liste d'acion harvest
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.HarvestTabItemOverrideRightType == RightType.EntryCreateModify)
            {
                //Issue 29366 
                if (this.CurrentItems.CurrentItem.ActionHarvests == null)
                {
                    this.LoadData(ActionInfoLevels.ActionHarvest, null, null);
                }
                //Issue 29366 
                if (this.CurrentItems.CurrentItem.ActionHarvests != null && this.CurrentItems.CurrentItem.ActionHarvests.Count > 0)
                {
                    Lanlavik.PV.Core.Action.InputAction.ActionHarvestView currentActionHarvest = this.CurrentItems.CurrentItem.ActionHarvests.FirstOrDefault();

                    if (currentActionHarvest != null)
                    {
                        LookupHarvest lookupHarvest = LookupHarvestDataProviderDescription.GetEntity(currentActionHarvest.ProdFactId);
                        if (lookupHarvest != null && lookupCurrentPlot.BotanicalSpeciesId != lookupHarvest.BotanicalSpeciesId)
                        {
                            //Issue 29366 
                            this.CurrentItems.CurrentItem.ActionHarvests.BeginEdit();
                            // Clears every harvest of the action, not only the first one that was
                            // compared.
                            this.CurrentItems.CurrentItem.ActionHarvests.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the growth stage of the current action plot from the crop-name mapping. It is null
        /// when the dictionary is null, when the crop name is null or when the crop is not mapped;
        /// otherwise it is the mapped value, which can itself be null.
        /// </summary>
        private void UpdateGrowthStageFromUpdateActionPlot(Lanlavik.PV.Common.Parcels.Plot.LookupPlot lookupCurrentPlot)
        {
            //Issue 30534
            //Si le dictionnaire de mappnig culture-Stade phénologique n'est pas nul
            if (CropNameGrowthStageDictionary != null)
            {
                string plotCropName = lookupCurrentPlot.CropName;
                //si la culture est référencée
                if (plotCropName != null && CropNameGrowthStageDictionary.ContainsKey(plotCropName))
                {
                    //faire la mise à jour
                    Nullable<Guid> cropNameGrowthStage = null;
                    // ContainsKey has already been checked, so TryGetValue finds the entry here.
                    CropNameGrowthStageDictionary.TryGetValue(plotCropName, out cropNameGrowthStage);
                    this.CurrentItems.CurrentItem.ActionPlots.CurrentItem.GrowthStageId = cropNameGrowthStage;
                }
                else
                { //sinon null
                    this.CurrentItems.CurrentItem.ActionPlots.CurrentItem.GrowthStageId = null;
                }
            }
            else
            {
                this.CurrentItems.CurrentItem.ActionPlots.CurrentItem.GrowthStageId = null;
            }
        }

        /// <summary>
        /// Collects into one flag set every detail level whose collection is still null and loads
        /// them in a single LoadData call. With equipments loaded and thirds and supplies null, it
        /// requests ActionThird | ActionSupply. Nothing loads when all three are present or when
        /// the action has no plots.
        /// </summary>
        private void CalculateInfoLevelAndLoadData()
        {
            //Issue 29366 
            if (this.CurrentItems.CurrentItem != null && !this.CurrentItems.CurrentItem.ActionPlots.IsNullOrEmpty())
            {
                ActionInfoLevels actionInfoLevels = ActionInfoLevels.None;

                if (this.CurrentItems.CurrentItem.ActionEquipments == null)
                {
                    actionInfoLevels |= ActionInfoLevels.ActionEquipment;
                }

                if (this.CurrentItems.CurrentItem.ActionThirds == null)
                {
                    actionInfoLevels |= ActionInfoLevels.ActionThird;
                }

                if (this.CurrentItems.CurrentItem.ActionSupplies == null)
                {
                    actionInfoLevels |= ActionInfoLevels.ActionSupply;
                }

                // Skips the load call entirely when every collection is already present.
                if (actionInfoLevels != ActionInfoLevels.None)
                {
                    this.LoadData(actionInfoLevels, null, null);
                }
            }
        }

        /// <summary>
        /// Chooses the worked surface of a plot from the surface kind of the action's operation. A
        /// managed kind only sets PlotSurfaceId and leaves WorkedSurface unchanged. An unmanaged
        /// SPE or ZNT kind, or an operation without a surface kind, falls back to the plot's own
        /// surface, which sets both PlotSurfaceId and WorkedSurface. The last business result is
        /// checked at the end.
        /// </summary>
        private void UpdateActionPlotSurface(Lanlavik.PV.Core.Action.InputAction.ActionView actionView, Lanlavik.PV.Core.Action.InputAction.ActionPlotView actionPlotView)
        {
            // Stays empty when the operation lookup returns null, which sends control to the
            // plot-surface branch.
            Guid plotSurfaceKindId = Guid.Empty;
            LookupOperation lookupOperation = LookupOperationDataProviderDescription.GetEntity(actionView.ActionDescription.OperationId);
            if (lookupOperation != null) plotSurfaceKindId = lookupOperation.SurfaceKindId;

            // Composite key made of the surface kind id and the plot id; EntityKey.Create turns it
            // into the key used both to load the entity and to read it back.
            LookupPlotSurfaceKind lookupPlotSurfaceKindUK = new LookupPlotSurfaceKind()
            {
                Id = plotSurfaceKindId,
                PlotId = actionPlotView.PlotId
            };

            BusinessResult businessResult;

            //Issue 26949 begin
            //Issue 29365 begin
            if (plotSurfaceKindId != Guid.Empty)
            {
                HashSet<EntityKey> lookupDataKeys = new HashSet<EntityKey>();
                EntityKey surfaceEntityKey = EntityKey.Create(lookupPlotSurfaceKindUK);
                lookupDataKeys.Add(surfaceEntityKey);
                LookupPlotSurfaceKindFilter lookupPlotSurfaceKindFilter = new LookupPlotSurfaceKindFilter
                {
                    IdsToLoad = lookupDataKeys,
                    LoadingLevel = LoadingLevel.Detail
                };

                PlotRule.InitSurfaceKindFilterManagedProperty(lookupPlotSurfaceKindFilter, PlotSettings); // Issue 34690
                // This load runs before the read by key from
                // LookupPlotSurfaceKindDataProviderContextDescription just below. It fills
                // businessResult, which is tested before that read.
                this.InstanceFor<LookupPlotSurfaceKindDataProvider>(LookupPlotSurfaceKindDataProvider.ContextDescription).GetEntities(lookupPlotSurfaceKindFilter, out businessResult);

                if (!businessResult.HasViolations())
                {
                    LookupPlotSurfaceKind lookupPlotSurfaceKind = LookupPlotSurfaceKindDataProviderContextDescription.GetEntity(surfaceEntityKey);
                    // Falls back to the plot surface in four cases, each pairing a kind with its
                    // own setting: Backing with manure inactive, LiquidManure with liquid manure
                    // inactive, Other with other inactive, and the ZNT kind with ZNT inactive. For
                    // example, a ZNT surface with IsZNTManaged Inactive uses the plot surface.
                    if ((lookupPlotSurfaceKind.SurfaceKindCode == EnumHelperPV.StringValueOf(SPEKinds.Backing) && actionPlotView.PlotSettings.IsSPEManureManaged == ActionMode.Inactive)
                        || (lookupPlotSurfaceKind.SurfaceKindCode == EnumHelperPV.StringValueOf(SPEKinds.LiquidManure) && actionPlotView.PlotSettings.IsSPELiquidManureManaged == ActionMode.Inactive)
                        || (lookupPlotSurfaceKind.SurfaceKindCode == EnumHelperPV.StringValueOf(SPEKinds.Other) && actionPlotView.PlotSettings.IsSPEOtherManaged == ActionMode.Inactive)
                        || (lookupPlotSurfaceKind.SurfaceKind == SurfaceKinds.ZNT && actionPlotView.PlotSettings.IsZNTManaged == ActionMode.Inactive))
                    // Issue 34145 - fin
                    {
                        // Issue 34690
                        // Pas de gestion des ZNT, on recherche la parcelle (et sa surface) comme surface de travail par défaut
                        LookupPlotSurfaceKindFilter lookupPlotSurfaceKindFilterForPlot = new LookupPlotSurfaceKindFilter()
                        {
                            SurfaceKinds = SurfaceKinds.Plot,
                            PlotIds = new HashSet<Guid>() { actionPlotView.PlotId },
                            LoadingLevel = LoadingLevel.Included
                        };
                        IEnumerable<LookupPlotSurfaceKind> lookupPlotSurfaceKindForPlot = LookupPlotSurfaceKindDataProviderContextDescription.GetEntities(lookupPlotSurfaceKindFilterForPlot, out businessResult);
                        // The fallback applies only when the query reports no violations, returns
                        // at least one entry and the first entry is of kind Plot. In any other
                        // case PlotSurfaceId and WorkedSurface keep their earlier values.
                        if (!businessResult.HasViolations() && lookupPlotSurfaceKindForPlot.Any() && lookupPlotSurfaceKindForPlot.First().SurfaceKind == SurfaceKinds.Plot)
                        {
                            lookupPlotSurfaceKind = lookupPlotSurfaceKindForPlot.First();
                            lookupDataKeys = new HashSet<EntityKey>();

                            lookupPlotSurfaceKindUK = new LookupPlotSurfaceKind()
                            {
                                Id = lookupPlotSurfaceKind.Id,
                                PlotId = actionPlotView.PlotId
                            };

                            surfaceEntityKey = EntityKey.Create(lookupPlotSurfaceKindUK);
                            lookupDataKeys.Add(surfaceEntityKey);

                            // Points the plot at its own plot surface and takes that surface's
                            // area as the worked surface.
                            actionPlotView.PlotSurfaceId = surfaceEntityKey;
                            actionPlotView.WorkedSurface = lookupPlotSurfaceKind.Surface;

                            LookupPlotSurfaceKindFilter lookupPlotSurfaceKindFilter2 = new LookupPlotSurfaceKindFilter
                            {
                                IdsToLoad = lookupDataKeys,
                                LoadingLevel = LoadingLevel.Detail
                            };

                            PlotRule.InitSurfaceKindFilterManagedProperty(lookupPlotSurfaceKindFilter2, PlotSettings); // Issue 34690
                            // Loads the plot surface at detail level with the same
                            // managed-property setup as the first load. Its result replaces
                            // businessResult, so the final check reflects this load.
                            this.InstanceFor<LookupPlotSurfaceKindDataProvider>(LookupPlotSurfaceKindDataProvider.ContextDescription).GetEntities(lookupPlotSurfaceKindFilter2, out businessResult);
                        }
                    }
                    else
                    {
                        // A managed kind keeps the current WorkedSurface and only links the plot
                        // to the surface kind of the operation.
                        actionPlotView.PlotSurfaceId = surfaceEntityKey;
                    }
                }
            }
            else
            {
                // Vérification s'il y a une surface parcelle disponible
                LookupPlotSurfaceKindFilter lookupPlotSurfaceKindFilterForPlot = new LookupPlotSurfaceKindFilter()
                {
                    SurfaceKinds = SurfaceKinds.Plot,
                    PlotIds = new HashSet<Guid>() { actionPlotView.PlotId },
                    LoadingLevel = LoadingLevel.Included
                };
                // Without a surface kind on the operation, the plot surface is used. Unlike the
                // other branch, the detail filter here is not passed through
                // InitSurfaceKindFilterManagedProperty.
                IEnumerable<LookupPlotSurfaceKind> lookupPlotSurfaceKindForPlot = LookupPlotSurfaceKindDataProviderContextDescription.GetEntities(lookupPlotSurfaceKindFilterForPlot, out businessResult);
                if (!businessResult.HasViolations() && lookupPlotSurfaceKindForPlot.Any() && lookupPlotSurfaceKindForPlot.First().SurfaceKind == SurfaceKinds.Plot)
                {
                    LookupPlotSurfaceKind lookupPlotSurfaceKind = lookupPlotSurfaceKindForPlot.First();
                    HashSet<EntityKey> lookupDataKeys = new HashSet<EntityKey>();

                    lookupPlotSurfaceKindUK = new LookupPlotSurfaceKind()
                    {
                        Id = lookupPlotSurfaceKind.Id,
                        PlotId = actionPlotView.PlotId
                    };

                    EntityKey surfaceEntityKey = EntityKey.Create(lookupPlotSurfaceKindUK);
                    lookupDataKeys.Add(surfaceEntityKey);

                    actionPlotView.PlotSurfaceId = surfaceEntityKey;
                    actionPlotView.WorkedSurface = lookupPlotSurfaceKind.Surface;

                    LookupPlotSurfaceKindFilter lookupPlotSurfaceKindFilter = new LookupPlotSurfaceKindFilter
                    {
                        IdsToLoad = lookupDataKeys,
                        LoadingLevel = LoadingLevel.Detail
                    };

                    // The detail load goes through the context description rather than through the
                    // provider instance used in the other branch.
                    this.LookupPlotSurfaceKindDataProviderContextDescription.GetEntities(lookupPlotSurfaceKindFilter, out businessResult);

                }
            }
            //Issue 29365 end
            //Issue 26949 begin

            CheckBusinessResult(businessResult);
        }

        /// <summary>
        /// Validates and prepares a worked-surface change before it is applied.
        /// </summary>
        private void WorkedSurfaceProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Lanlavik.PV.Common.Action.ActionPlot, Lanlavik.PV.Core.Action.InputAction.ActionPlotView, decimal?> e)
        {
            // Negative values are rejected with a Required violation: -1 is refused and 0 is
            // accepted. A null proposal is not below zero, so it passes this check.
            if (e.ProposedValue < 0)
            {
                e.BusinessResult.EntitiesRef[e.EntityView.Entity].PropertiesRef["WorkedSurface"].Violations.Add(BusinessErrorKindsPV.FieldRef.Required, BusinessViolationLevel.Error, "Core.Action.Message.ActionPlotRequiredWorkedSurface");
                e.Handled = true;
            }
            else
            {
                //Issue 33289 begin
                if (CurrentItems.CurrentItem != null)
                {
                    // Takes a snapshot of the support ids of every plot of the action before the
                    // change, then reloads the action detail for them.
                    SupportIdsBeforeChange = this.CurrentItems.CurrentItem.ActionPlots.Select(item => item.SupportId).ToList();

                    LoadActionDetail(CurrentItems.CurrentItem, ActionInfoLevels.None, SupportIdsBeforeChange, e.BusinessResult);
                    if (e.BusinessResult.HasViolations())
                    {
                        // Marks the event handled when the reload reports violations; detailed
                        // values are saved only when it succeeds.
                        e.Handled = true;
                    }
                    else
                    {
                        this.CurrentItems.CurrentItem.SaveActionProdFactsIsDetailedValues();
                    }

                    // Issue 236617
                    // Issue 34978 begin
                    if (e.EntityView.WorkableSurfaceZNTWarning != null && e.ProposedValue <= e.EntityView.WorkableSurfaceZNTWarning.Value)
                    {
                        // With a workable ZNT surface of 5, a proposal of 3 clears the warning and
                        // 6 keeps it. A null proposal also keeps it, because a lifted comparison
                        // with null is false.
                        e.EntityView.HasZNTWarning = false;
                    }
                    // Issue 34978 end
                }
            }
        }

        /// <summary>
        /// Pushes a worked-surface change into the support production facts, then refreshes supply
        /// doses, flags the drench volume for recalculation and updates the Bellatro preco flag.
        /// Returns early when there is no current action, no current plot or no support.
        /// </summary>
        private void WorkedSurfaceProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Action.ActionPlot, Lanlavik.PV.Core.Action.InputAction.ActionPlotView, decimal?> e)
        {
            if (CurrentItems.CurrentItem == null || CurrentItems.CurrentItem.ActionPlots.CurrentItem == null || CurrentItems.CurrentItem.ActionPlots.CurrentItem.SupportId == Guid.Empty)
            {
                return;
            }
            // Old and new support are the same id, so the update only describes the surface moving
            // from e.OldValue to e.CurrentValue.
            Lanlavik.PV.Core.Action.InputAction.SupportUpdater.SupportUpdate supportUpdate = new Lanlavik.PV.Core.Action.InputAction.SupportUpdater.SupportUpdate();
            supportUpdate.NewSuppportId = CurrentItems.CurrentItem.ActionPlots.CurrentItem.SupportId;
            supportUpdate.OldSupportId = CurrentItems.CurrentItem.ActionPlots.CurrentItem.SupportId;
            supportUpdate.OldSurface = e.OldValue;
            supportUpdate.NewSurface = e.CurrentValue;
            List<Lanlavik.PV.Core.Action.InputAction.SupportUpdater.SupportUpdate> supportUpdateList = new List<Lanlavik.PV.Core.Action.InputAction.SupportUpdater.SupportUpdate>();
            supportUpdateList.Add(supportUpdate);


            CurrentItems.CurrentItem.UpdateActionSupportProdFacts(null, supportUpdateList, null);
            RefreshActionSuppliesDoseAfterIntake();

            CurrentItems.CurrentItem.ActionDescription.NeedCalculateDrenchVolume = true;
            UpdateActionIsBellatroPreco();

        }

        /// <summary>
        /// Copies a new harvest unit onto each support harvest of the harvest and onto each of its
        /// harvest movements, every row inside its own edit. Does nothing when the production facts
        /// are null.
        /// </summary>
        private void UnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionHarvest, Lanlavik.PV.Core.Action.InputAction.ActionHarvestView, Guid> e)
        {
            if (e.EntityView.ActionSupportProdFacts != null)
            {
                foreach (ActionSupportHarvestView actionSupportHarvestView in e.EntityView.ActionSupportProdFacts)
                {
                    actionSupportHarvestView.BeginEdit();
                    actionSupportHarvestView.UnitId = e.EntityView.UnitId;

                    foreach (Core.Action.HarvestMovement.InputHarvestMovement.HarvestMovementView harvestMovementView in actionSupportHarvestView.HarvestMovements)
                    {
                        harvestMovementView.BeginEdit();
                        harvestMovementView.UnitId = e.EntityView.UnitId;
                        harvestMovementView.EndEdit();
                    }

                    actionSupportHarvestView.EndEdit();
                }
            }
        }
        /// <summary>
        /// On a collapse change of a supply, shows the stored diagnosis result again with false,
        /// but only when a result exists and a supply warning was recorded.
        /// </summary>
        private void IsCollapsedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<ActionSupply, ActionSupplyView, bool> e)
        {
            if (_diagnosisBusinessResult != null && _hasSupplyWarning)
            {
                DisplayDiagnosisBusinessResult(false, _diagnosisBusinessResult);
            }
        }
    }
}
