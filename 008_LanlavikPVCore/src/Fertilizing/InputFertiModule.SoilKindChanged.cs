/*
 * These are the property-change handlers for a plot being edited in the fertilizing input module.
 * They react to edits of yield unit, irrigation, soil kind, N balance start kind and
 * inclusive-dose flags by updating derived values on the current plot and then triggering a
 * recompute. Handlers that modify other properties first open a FertiComputeReentrancy scope, and
 * SoilKindIdProperty_Changed returns early when FertiComputeReentrancy.CanCompute is false. Most
 * handlers end by forwarding to FertiPlotProperty_Changed for the common follow-up. The soil-kind
 * handler can ask the user for confirmation or report a mismatch, and it restores the previous
 * soil kind when the user cancels or the grouped plots end up with different methods.
 */
using System;
using System.Windows;

using Lanlavik.Data;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.UIEntityForm;

using Lanlavik.PV.Core.Fertilizing.InputFerti;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo,
                                            Lanlavik.PV.Core.Action.IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region FertiPlot Property Event Handlers

        /// <summary>
        /// Handles a change of yield unit: refreshes the theoretical yield and, for the meadow
        /// formula, converts the objective yield into the new unit before pushing it into the
        /// meadow farming modes.
        /// </summary>
        private void YieldUnitIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription,
                                                 FertiPlotDescriptionView, Guid?> e)
        {
            // The scope wraps the edits made below so that handlers checking
            // FertiComputeReentrancy.CanCompute can skip reacting to them.
            using (new FertiComputeReentrancy())
            {
                bool meadowUpdated = false;
                CalculateTheoricYield();
                // The unit conversion only runs for the meadow formula code and only when the
                // objective yield and both the old and new unit ids are set.
                if (e.EntityView.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
                {
                    if (e.EntityView.ObjectiveYield != null)
                    {
                        if (e.OldValue != null)
                        {
                            if (e.CurrentValue != null)
                            {
                                LookupUnit oldYieldUnit = LookupUnitDataProvider.GetEntity((Guid)e.OldValue);
                                LookupUnit newYieldUnit = LookupUnitDataProvider.GetEntity((Guid)e.CurrentValue);
                                decimal newObjectiveYield = (decimal)e.EntityView.ObjectiveYield;
                                decimal oldObjectiveYield = (decimal)e.EntityView.ObjectiveYield;
                                if (oldYieldUnit != null && newYieldUnit != null)
                                {
                                    // Rescales by the ratio of the two units' Conversion factors,
                                    // e.g. a yield of 5 with old Conversion 1000 and new
                                    // Conversion 100 becomes 5 × (1000 / 100) = 50.
                                    newObjectiveYield = newObjectiveYield * (oldYieldUnit.Conversion / newYieldUnit.Conversion);
                                    MeadowObjectiveYieldChanged(e.EntityView, newObjectiveYield, oldObjectiveYield, (Guid) e.CurrentValue);
                                }
                                // Runs whenever both unit ids are present, even if either unit
                                // lookup returned null and no conversion happened.
                                UpdateMeadowFarmingModes(true);
                                meadowUpdated = true;
                            }
                        }
                    }
                }
                // The inclusive dose flag is reset only when the meadow modes were not refreshed
                // here and the change came from the server.
                if (!meadowUpdated && e.PropertyChangeTrigger == PropertyChangeTrigger.Server)
                    e.EntityView.FertiPlotNResult.ResetInclusiveDoseModified();
            }
            // Runs outside the reentrancy scope, with the property name and N method code
            // selecting which objective-yield data to compute.
            ActionComputeByObjectiveYieldDatas(e.Property.Name, e.EntityView.FertiPlotNResult.MethodCode);
            FertiPlotProperty_Changed(sender, e);
        }

        /// <summary>
        /// Recomputes only when the flag is set back to false; null or true leave the current
        /// results untouched.
        /// </summary>
        private void IsInclusiveDoseModifiedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotNResult,
                                                              FertiPlotNResultView, bool?> e)
        {
            if (e.CurrentValue != null)
            {
                if (e.CurrentValue == false)
                {
                    Compute();
                }
            }
        }

        /// <summary>
        /// Applies an objective yield change to each meadow farming mode, keeping either the yield
        /// rate or the yield consistent with the objective.
        /// </summary>
        private void MeadowObjectiveYieldChanged(FertiPlotDescriptionView fertiPlotView, decimal oldObjectiveYield, 
                                                 decimal newObjectiveYield, Guid yieldUnitId)
        {
            LookupUnit yieldUnit = LookupUnitDataProvider.GetEntity(yieldUnitId); 
            // Nothing happens when the unit cannot be found or the plot has no meadow farming
            // modes.
            if(yieldUnit != null && fertiPlotView.MeadowFarmingModes != null)
            {
                // Both yields are scaled by the unit's Conversion divided by 1000, e.g. 50 with
                // Conversion 100 gives 50 × 0.1 = 5.
                oldObjectiveYield = oldObjectiveYield * (yieldUnit.Conversion / 1000);
                newObjectiveYield = newObjectiveYield * (yieldUnit.Conversion / 1000);
                foreach (MeadowFarmingModeView meadowFarmingModeView in fertiPlotView.MeadowFarmingModes)
                {
                    // With a positive old objective, the mode's stored rate drives its yield;
                    // otherwise the mode's yield is used to derive a rate.
                    if (oldObjectiveYield > 0 && meadowFarmingModeView.MeadowFarmingModeYield != null)
                    {
                        meadowFarmingModeView.BeginEdit();
                        // DoNotCheckValue is held true only while the mode's yield and rate are
                        // assigned, and set back to false afterwards.
                        meadowFarmingModeView.DoNotCheckValue = true;
                        // A zero objective zeroes the mode yield and clears its rate, since a rate
                        // of zero cannot be turned back into a yield.
                        if (newObjectiveYield == 0)
                        {
                            meadowFarmingModeView.MeadowFarmingModeYield = (decimal)0;
                            meadowFarmingModeView.MeadowFarmingModeYieldRate = null;
                        }
                        else
                        {
                            // Yield follows the percentage rate, e.g. objective 8 and rate 25 give
                            // 8 × 25 / 100 = 2; a mode with no rate keeps its yield.
                            if (meadowFarmingModeView.MeadowFarmingModeYieldRate != null)
                                meadowFarmingModeView.MeadowFarmingModeYield = 
                                        newObjectiveYield * (decimal)meadowFarmingModeView.MeadowFarmingModeYieldRate / 100;                           
                        }
                        meadowFarmingModeView.DoNotCheckValue = false;
                    }
                    else
                    {
                        // Modes without a yield, or a non-positive new objective, are left
                        // unchanged.
                        if (meadowFarmingModeView.MeadowFarmingModeYield != null && newObjectiveYield > 0)
                        {
                            meadowFarmingModeView.BeginEdit();
                            meadowFarmingModeView.DoNotCheckValue = true;
                            // A single mode takes the whole objective yield; with several, the
                            // rate is derived from the mode's own yield, e.g. yield 2 of objective
                            // 8 gives 25.
                            if (fertiPlotView.MeadowFarmingModes.Count == 1)
                            {
                                meadowFarmingModeView.MeadowFarmingModeYield = newObjectiveYield;
                            }
                            else
                                meadowFarmingModeView.MeadowFarmingModeYieldRate =
                                         (decimal)meadowFarmingModeView.MeadowFarmingModeYield / newObjectiveYield * 100;
                            meadowFarmingModeView.DoNotCheckValue = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no current plot; otherwise delegates to the current plot's
        /// description.
        /// </summary>
        internal void CalculateTheoricYield()
        {
            if(CurrentItems.CurrentItem == null)
            {
                return;
            }
            CurrentItems.CurrentItem.FertiPlotDescription.CalculateTheoricYield();
        }

        /// <summary>
        /// Recomputes the N and P irrigation intakes of the current plot from the irrigation
        /// quantity and the matching concentration.
        /// </summary>
        private void IrrigationProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription,
                                                FertiPlotDescriptionView, decimal?> e)
        {
            using (new FertiComputeReentrancy())
            {
                if (CurrentItems.CurrentItem != null)
                {
                    // The NO3 and P2O5 intakes are computed independently; each needs the quantity
                    // and its own concentration, so one can be updated while the other is left as
                    // is.
                    if (CurrentItems.CurrentItem.FertiPlotDescription.IrrigationQuantity != null &&
                         CurrentItems.CurrentItem.FertiPlotDescription.IrrigationConcentrationNO3 != null)
                    {
                        // The plot, its description and the result are all put in edit mode before
                        // the intake is assigned.
                        CurrentItems.CurrentItem.BeginEdit();
                        CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();
                        CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.CustomBeginEdit();
                        CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.IrrigationIntakes = 
                            Lanlavik.PV.Core.Fertilizing.NFertilizingRule.ComputeIrrigationIntakesNO3( 
                           (decimal)CurrentItems.CurrentItem.FertiPlotDescription.IrrigationQuantity,
                           (decimal)CurrentItems.CurrentItem.FertiPlotDescription.IrrigationConcentrationNO3);
                    }
                }
                // Repeats the null check of the current item because the P2O5 block is separate
                // from the NO3 block.
                if (CurrentItems.CurrentItem != null)
                {
                    if (CurrentItems.CurrentItem.FertiPlotDescription.IrrigationQuantity != null &&
                         CurrentItems.CurrentItem.FertiPlotDescription.IrrigationConcentrationP2O5 != null)
                    {
                        CurrentItems.CurrentItem.BeginEdit();
                        CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();
                        CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotPResult.CustomBeginEdit();
                        CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotPResult.IrrigationIntakes =
                             Lanlavik.PV.Core.Fertilizing.PFertilizingRule.ComputeIrrigationIntakesP2O5(
                               (decimal)CurrentItems.CurrentItem.FertiPlotDescription.IrrigationQuantity,
                               (decimal)CurrentItems.CurrentItem.FertiPlotDescription.IrrigationConcentrationP2O5);
                    }
                }
            }

            FertiPlotProperty_Changed(sender, e);
        }

        /// <summary>
        /// Handles a soil kind change: fetches default values for the dependent variables from the
        /// ferti service, asks for confirmation when the method would change, and recomputes or
        /// reverts.
        /// </summary>
        private void SoilKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription,
                                                 FertiPlotDescriptionView, Guid?> e)
        {
            // Skips the whole handler when FertiComputeReentrancy.CanCompute is false, so the soil
            // kind reverts set by the other handlers' edits inside a reentrancy scope are not
            // handled again.
            if (!FertiComputeReentrancy.CanCompute) { return;}

            // Captured before the service call replaces the plot, since later branches compare the
            // previous cause with the new one.
            UnknownMethodCause oldUnknownMethodCause = CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.UnknownMethodCause;
          
            using (new FertiComputeReentrancy())
            {
                CurrentItems.CurrentItem.BeginEdit();
                CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();
                // Recorded inside the reentrancy scope so that these edits do not re-enter this
                // handler.
                CurrentItems.CurrentItem.FertiPlotDescription.OldSoilKindId = e.OldValue;
            }

            FertiPlot fertiPlot = null;
            BusinessResult businessResult = new BusinessResult();
            BusinessResult innerBusinessResult;

            bool fertiTypeChanged = false;

            FertiPlotCollection newGroupedFertiPlotCollection = new FertiPlotCollection();
            // In grouped input each grouped plot is deep-copied, given the new soil kind and
            // replaced by the service's defaulted copy, so the originals are not modified before
            // confirmation.
            if (States.IsActive(CommonStates.GroupedInputState))
            {
                foreach (FertiPlot item in GroupedFertiPlots)
                {
                    FertiPlot tempFertiPlot = CloneableManager.DeepCopy<FertiPlot>(item);
                    tempFertiPlot.FertiPlotDescription.SoilKindId = CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.SoilKindId;
                    // fertiTypeChanged is overwritten on every iteration, so after the loop it
                    // reflects the last grouped plot only.
                    newGroupedFertiPlotCollection.Add(ServiceProviderHelper<IFertiService>.Instance.GetDependencyVariableDefaultValues(
                                                                                          "SoilKindId", tempFertiPlot, 
                                                                                          out fertiTypeChanged, out innerBusinessResult));
        
                    // Messages from every grouped plot are accumulated into one result reported at
                    // the end.
                    businessResult.Merge(innerBusinessResult);
                    GroupedFertiPlots = newGroupedFertiPlotCollection;

                    // fertiPlot ends as the first plot of the rebuilt collection, and stays null
                    // if there are no grouped plots.
                    fertiPlot = GroupedFertiPlots[0];
                }
            }
            else
            {
                // In single input the service's result object replaces the one created above
                // rather than being merged.
                fertiPlot = ServiceProviderHelper<IFertiService>.Instance.GetDependencyVariableDefaultValues(
                                                                                         "SoilKindId",
                                                                                          CurrentItems.CurrentItem.UpdatingEntity,
                                                                                          out fertiTypeChanged, out businessResult);
            }

            bool computeNow = false;
            // Decision table: type changed with an unknown method either confirms (if the method
            // was known before) or applies directly; type changed with a known method computes;
            // type unchanged confirms only if the method was known before, otherwise computes.
            if (fertiTypeChanged)
            {
                if (fertiPlot.FertiPlotDescription.UnknownMethodCause != UnknownMethodCause.None)
                {
                    if (oldUnknownMethodCause == UnknownMethodCause.None)
                    {
                        // The answer is read from MessageBoxResult right after the modal is shown.
                        OnShowModal(this, new ShowModalEventArgs() { Message = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.ConfirmMethodChangedBySoilKind") });
                        if (MessageBoxResult == MessageBoxResult.Cancel)
                        {
                            // Cancelling marks the event handled and restores the previous soil
                            // kind on the view.
                            e.Handled = true;
                            e.EntityView.BeginEdit();
                            e.EntityView.SoilKindId = e.OldValue;
                        }
                        else
                        {
                            // Raising UnknownMethodCause before UpdateFertiPlots pushes the new
                            // cause for the current description.
                            FertiPlotDescriptionView.UnknownMethodCauseProperty.RaiseProperty(CurrentItems.CurrentItem.FertiPlotDescription);
                            FertiPlotCollection fertiPlotCollection1 = new FertiPlotCollection();
                            fertiPlotCollection1.Add(fertiPlot);
                            UpdateFertiPlots(fertiPlotCollection1);
                        }
                    }
                    else
                    {
                        if (States.IsActive(CommonStates.GroupedInputState))
                        {
                            // In grouped input the formula code comes from the first grouped plot
                            // so the shown plot matches the group.
                            e.EntityView.FertiPlotNResult.MainFormulaCode = GroupedFertiPlots[0].FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
                            FertiPlotCollection fertiPlotCollection1 = new FertiPlotCollection();
                            fertiPlotCollection1.Add(GroupedFertiPlots[0]);
                            UpdateFertiPlots(fertiPlotCollection1);
                        }
                        else
                        {
                            FertiPlotDescriptionView.UnknownMethodCauseProperty.RaiseProperty(CurrentItems.CurrentItem.FertiPlotDescription);
                            FertiPlotCollection fertiPlotCollection1 = new FertiPlotCollection();
                            fertiPlotCollection1.Add(fertiPlot);
                            UpdateFertiPlots(fertiPlotCollection1);
                        }
                    }
                }
                else
                {
                    computeNow = true;
                }
            }
            else //!fertiTypeChanged
            {
                // A previously known method needs confirmation before the soil kind can change it;
                // a previously unknown one is recomputed without asking.
                if (oldUnknownMethodCause == UnknownMethodCause.None)
                {
                    OnShowModal(this, new ShowModalEventArgs() { Message = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.ConfirmMethodChangedBySoilKind") });
                    if (MessageBoxResult == MessageBoxResult.Cancel)
                    {
                        e.Handled = true;
                        e.EntityView.BeginEdit();
                        e.EntityView.SoilKindId = e.OldValue;
                    }
                    else
                    {
                        // The plot is only updated when the service returned one; a known method
                        // then triggers computation, otherwise the plot is pushed as is.
                        if (fertiPlot != null)
                        {
                            ResetRaisingDate(fertiPlot);
                            if (fertiPlot.FertiPlotDescription.UnknownMethodCause == UnknownMethodCause.None)
                            {
                                computeNow = true;
                                // Meadow farming modes are reset only on the path that goes on to
                                // compute.
                                ResetMeadowFarmnigModes(CurrentItems.CurrentItem.FertiPlotDescription);
                            }
                            else
                            {
                                FertiPlotCollection FertiPlotCollection1 = new FertiPlotCollection();
                                FertiPlotCollection1.Add(fertiPlot);
                                UpdateFertiPlots(FertiPlotCollection1);
                            }
                        }
                    }
                }
                else
                {
                    computeNow = true;
                }
            }
            if (computeNow)
            {
                // A single plot is computed, saved and updated in one call; grouped plots are
                // computed together and then checked for a common method.
                if (!States.IsActive(CommonStates.GroupedInputState))
                {
                    ActionComputeRequest();
                    CalcAndSaveAndUpdate(true, fertiPlot, PVPlotKinds.None);
                }
                else
                {
                    innerBusinessResult = new BusinessResult();
                    // Grouped plots are recalculated without saving, and their messages are merged
                    // into the overall result.
                    GroupedFertiPlots = CalcAndSave(false, GroupedFertiPlots, innerBusinessResult);
                    businessResult.Merge(innerBusinessResult);

                    //Vérification méthodes application identique
                    if (!FertiMethodRule.CheckIfSameMethod(GroupedFertiPlots))
                    {
                        DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Fertilizing.Message.NotSameMethodes"), MessageBoxButton.OK);
                        e.EntityView.SoilKindId = e.OldValue;                        
                    }
                    else
                    {
                        // Only when the type did not change is a new representative plot built
                        // from the group and pushed to the form; otherwise fertiPlot stays the
                        // first grouped plot.
                        if (!fertiTypeChanged)
                        {
                            fertiPlot = FertilizingRule.InitializeGroupedFertiPlot(GroupedFertiPlots);
                            FertiPlotCollection FertiPlotCollection1 = new FertiPlotCollection();
                            FertiPlotCollection1.Add(fertiPlot);
                            UpdateFertiPlots(FertiPlotCollection1);
                        }
                        _methodDataIdentifier.CurrentFertiPlotDescription = fertiPlot.FertiPlotDescription;
                    }
                }

                // The method list is reinitialised after any computation, passing the accumulated
                // result.
                Initialize_CurrentFertiList(FertiListKinds.Method, null, true, businessResult);
                // Lookups are reloaded only when the method was unknown before the change.
                if (oldUnknownMethodCause != UnknownMethodCause.None)
                {

                    businessResult.Merge(InitializeFertiLookups(new FertiPlotCollection() 
                                                                       { CurrentItems.CurrentItem.UpdatingEntity }));
                }
            }
            // A compute request is issued on every path, including cancel and revert, before the
            // collected business messages are checked.
            ActionComputeRequest();
            CheckBusinessResult(businessResult);

            FertiPlotProperty_Changed(sender, e);
        }

        private void NBalanceStartNAbsKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, 
                                                            FertiPlotDescriptionView, FertiDataSourceKind> e)
        {
            // Refreshes the values that depend on the N balance start kind before the common
            // handler runs.
            SetDependencyVariableDefaultValues("NBalanceStartNAbsKind");
            FertiPlotProperty_Changed(sender, e);
        }

        private void IsIrrigatedProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription,
                                                 FertiPlotDescriptionView, bool?> e)
        {
            // A null or false irrigation flag zeroes the quantity, both concentrations and both N
            // and P intakes.
            if (e.EntityView.IsIrrigated == null || !(bool)e.EntityView.IsIrrigated)
            {
                e.EntityView.IrrigationQuantity = 0;
                e.EntityView.IrrigationConcentrationNO3 = 0;
                // CustomBeginEdit is called on each result just before its intake is assigned, as
                // in the irrigation handler.
                e.EntityView.FertiPlotNResult.CustomBeginEdit();
                e.EntityView.FertiPlotNResult.IrrigationIntakes = 0;
                e.EntityView.IrrigationConcentrationP2O5 = 0;
                e.EntityView.FertiPlotPResult.CustomBeginEdit();
                e.EntityView.FertiPlotPResult.IrrigationIntakes = 0; 
            }

            // The common handler runs whether or not the irrigation values were cleared.
            FertiPlotProperty_Changed(sender, e);
        }

        #endregion

    }
}
