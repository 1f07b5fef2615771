/*
 * Handles a change of crop on a fertilizing plot description. It asks the fertilizing service for
 * the plot values that depend on the crop and checks whether the computation method changes or
 * becomes unknown. It then either recomputes and saves the plot or pushes the service's returned
 * plot into the view. In grouped input state, the new crop is applied to deep copies of every
 * grouped plot, and the first copy is used as the current plot. A change away from a known method
 * is confirmed through a modal; cancelling restores the old crop and skips the OAD reset. The work
 * runs inside a FertiComputeReentrancy scope and ends by forwarding the event to
 * FertiPlotProperty_Changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using System.Diagnostics;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Fertilizing
{
    #region InputFertiModule

    /// <summary>
    /// View module for editing a <see cref="Lanlavik.PV.Common.Fertilizing.FertiPlot"/>.
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        private void CropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Guid?> e)
        {
            // When another fertilizing computation is in progress, the handler returns at once and
            // does not forward the event to FertiPlotProperty_Changed either.
            if (!FertiComputeReentrancy.CanCompute)
            {
                return;
            }

            #region time stopwatch

            // ConfirmMethodChanged pauses this stopwatch while the modal is open, so the time
            // spent waiting for the user is not measured.
            var chrono = Stopwatch.StartNew();

            #endregion

            // The haulm stripping date is cleared on every crop change that passes the guard, and
            // ConfirmMethodChanged does not restore it on cancel.
            e.EntityView.HaulmStrippingDate = null;

            // Only a cancelled confirmation sets this to false, which skips both OAD resets
            // further down.
            bool resetOADDescription = true;
            bool methodChange = false;
            // Captured before the service call, so the branches below compare against the cause
            // that applied to the previous crop.
            var oldUnknownMethodCause = CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.UnknownMethodCause;
            using (new FertiComputeReentrancy())
            {
                FertiPlot fertiPlot = null;
                // raiseProperty selects the full recalculation in CalcWithCropIdChanged, and
                // fertiPlotChanged makes the updated grouped collection replace GroupedFertiPlots.
                bool raiseProperty = false;
                bool fertiPlotChanged = false;
                bool deleteActionsAndPreviousInput = false;
                var updatedGroupedFertiplots = new FertiPlotCollection();

                UpdateWheatOnWheat();

                e.EntityView.BeginEdit();
                e.EntityView.OldCropId = e.OldValue;
                // The code is an empty string when there was no previous crop, and null when the
                // lookup finds no crop for the old id.
                e.EntityView.OldCropCode = e.OldValue != null ? LookupCropDataProvider.GetEntity((Guid)e.OldValue)?.FertiCropCode : string.Empty;

                BusinessResult businessResult;
                if (this.States.IsActive(CommonStates.GroupedInputState))
                {
                    // In grouped state, methodChange holds the value from the last grouped plot
                    // processed, and fertiPlot becomes the first updated grouped plot.
                    businessResult = UpdateCropDatasToGroupedFertiPlots(ref methodChange, ref fertiPlot, updatedGroupedFertiplots);
                }
                else
                {
                    fertiPlot = ServiceProviderHelper<IFertiService>.Instance.GetDependencyVariableDefaultValues(nameof(e.EntityView.CropId), CurrentItems.CurrentItem.UpdatingEntity, out methodChange, out businessResult);
                }

                e.EntityView.IsFrostRivenPulseCropAssociated = (short)0;
                e.EntityView.FertiPlotNResult.ResetInclusiveDoseModified();

                // Four cases follow. Same method with an unknown cause pushes the service plot to
                // the UI. Same method with a known cause recalculates. A change from a known cause
                // needs confirmation. A change from an unknown cause recalculates.
                if (!methodChange)
                {
                    if (fertiPlot != null && fertiPlot.FertiPlotDescription.UnknownMethodCause != UnknownMethodCause.None)
                    {
                        // Going from a known method to an unknown one asks the user first; if they
                        // cancel, the crop is reverted and nothing is pushed to the UI.
                        if (oldUnknownMethodCause == UnknownMethodCause.None)
                        {
                            fertiPlotChanged = true;

                            if (ConfirmMethodChanged(e, chrono, ref resetOADDescription))
                            {
                                FertiPlotDescriptionView.UnknownMethodCauseProperty.RaiseProperty(CurrentItems.CurrentItem.FertiPlotDescription);
                                var clone = new FertiPlotCollection() { fertiPlot };
                                UpdateFertiPlots(clone);
                            }
                        }
                        else
                        {
                            // The method was already unknown before the change, so the new plot is
                            // applied without asking.
                            fertiPlotChanged = true;
                            if (this.States.IsActive(CommonStates.GroupedInputState))
                            {
                                e.EntityView.FertiPlotNResult.CustomBeginEdit();
                                // In grouped state, the main formula code shown in the view is
                                // taken from the first updated grouped plot.
                                e.EntityView.FertiPlotNResult.MainFormulaCode = updatedGroupedFertiplots[0].FertiPlotDescription.FertiPlotNResult.MainFormulaCode;
                                var clone = new FertiPlotCollection() { updatedGroupedFertiplots[0] };
                                UpdateFertiPlots(clone);
                            }
                            else
                            {
                                FertiPlotDescriptionView.UnknownMethodCauseProperty.RaiseProperty(CurrentItems.CurrentItem.FertiPlotDescription);
                                var clone = new FertiPlotCollection() { fertiPlot };
                                UpdateFertiPlots(clone);
                            }
                        }
                    }
                    else
                    {
                        raiseProperty = true;
                    }
                }
                else
                {
                    if (oldUnknownMethodCause == UnknownMethodCause.None)
                    {
                        fertiPlotChanged = true;

                        if (ConfirmMethodChanged(e, chrono, ref resetOADDescription))
                        {
                            // A change to the haulm stripping cause schedules the deletion of this
                            // plot's actions and previous inputs once the branches have finished.
                            if (fertiPlot.FertiPlotDescription.UnknownMethodCause == UnknownMethodCause.HaulmStripping)
                            {
                                deleteActionsAndPreviousInput = true;
                            }

                            ResetRaisingDate(fertiPlot);

                            // When the new method is known, the plot is recalculated rather than
                            // pushed. Meadow farming modes and the MG and S inclusive doses before
                            // the intake crop are cleared first, each inside its own edit.
                            if (fertiPlot.FertiPlotDescription.UnknownMethodCause == UnknownMethodCause.None)
                            {
                                raiseProperty = true;
                                ResetMeadowFarmnigModes(this.CurrentItems.CurrentItem.FertiPlotDescription);
                                this.CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotMGResult.BeginEdit();
                                this.CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotMGResult.InclusiveDoseBeforeIntakeCrop = null;
                                this.CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotMGResult.EndEdit();
                                this.CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotSResult.BeginEdit();
                                this.CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotSResult.InclusiveDoseBeforeIntakeCrop = null;
                                this.CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotSResult.EndEdit();
                            }
                            else
                            {
                                var clone = new FertiPlotCollection() { fertiPlot };
                                UpdateFertiPlots(clone);
                            }
                            fertiPlotChanged = true;
                        }
                    }
                    else
                    {
                        // The previous cause was already unknown, so a method change needs no
                        // confirmation and goes straight to recalculation.
                        raiseProperty = true;
                    }
                }

                // Resolved after the branches, so after a cancellation the name matches the crop
                // that was restored.
                e.EntityView.CropName = GetCropName(e.EntityView.CropId);

                if (resetOADDescription)
                {
                    this.CurrentItems.CurrentItem.OADDescription.BeginEdit();
                    this.CurrentItems.CurrentItem.OADDescription.OADCode = null;
                    // The returned plot's OAD code is cleared only when that plot is about to be
                    // recalculated.
                    if (raiseProperty && fertiPlot != null)
                    {
                        fertiPlot.OADDescription.OADCode = null;
                    }
                }

                if (fertiPlotChanged)
                {
                    // In non-grouped state, nothing is added to updatedGroupedFertiplots, so
                    // GroupedFertiPlots becomes an empty collection here.
                    GroupedFertiPlots = updatedGroupedFertiplots;
                }

                if (deleteActionsAndPreviousInput)
                {
                    // The deletion result replaces the earlier business result instead of being
                    // merged with it.
                    businessResult = DeleteActionsAndPreviousInput(e.EntityView);
                }

                if (raiseProperty)
                {
                    businessResult.Merge(CalcWithCropIdChanged(e, methodChange, oldUnknownMethodCause, ref fertiPlot));
                }

                if (this.States.IsActive(CommonStates.GroupedInputState))
                {
                    UpdateCropDataRightType();
                    UpdateDataAllTabsExceptWeatherRightType();
                    // The method identifier follows the first grouped plot's description, which
                    // fertiPlot points to in grouped state.
                    _methodDataIdentifier.CurrentFertiPlotDescription = fertiPlot.FertiPlotDescription;
                }
                else if (fertiPlot != null)
                {
                    this.CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();
                    this.CurrentItems.CurrentItem.FertiPlotDescription.PlotKindCropChanged = fertiPlot.FertiPlotDescription.PVPlotKind;
                }

                RaiseMainFormulaCodes(this);
                RaiseMethodCodes(this);

                // The crop change counts as handled here, so the description is marked as not
                // needing a further computation.
                this.CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();
                this.CurrentItems.CurrentItem.FertiPlotDescription.IsComputeNeeded = false;

                if (!this.CurrentItems.CurrentItem.IsEditing)
                {
                    this.CurrentItems.CurrentItem.Refresh();
                }
                else
                {
                    // The edit is committed only on the recalculation path, outside grouped state,
                    // and when neither a cancellation nor a failed validation has set Handled.
                    if (raiseProperty
                        && !this.States.IsActive(CommonStates.GroupedInputState)
                        && !e.Handled)
                    {
                        base.EndEdit();
                    }
                }

                if (resetOADDescription)
                {
                    ResetOADDescription(true);
                }

                base.CheckBusinessResult(businessResult);
            }

            // Called after the reentrancy scope has been disposed.
            FertiPlotProperty_Changed(sender, e);
        }

        /// <summary>
        /// Clears the raising date on the given plot only while the current item uses the F_X_PCN
        /// main formula; otherwise it leaves the date alone.
        /// </summary>
        private void ResetRaisingDate(FertiPlot fertiPlot)
        {
            if (this.CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_PCN)
            {
                fertiPlot.FertiPlotDescription.RaisingDate = null;
            }
        }

        /// <summary>
        /// Leaves a null or empty collection untouched and clears one that has entries.
        /// </summary>
        private static void ResetMeadowFarmnigModes(FertiPlotDescriptionView fertiPlotDescriptionView)
        {
            if (fertiPlotDescriptionView.MeadowFarmingModes.IsNotNullOrEmpty())
            {
                fertiPlotDescriptionView.MeadowFarmingModes.Clear();
            }
        }

        /// <summary>
        /// Shows the confirmation modal and reads the MessageBoxResult the modal leaves on the
        /// module. Cancel marks the event handled, puts the old crop id back inside an edit and
        /// turns off the OAD reset, then returns false. Any other result returns true.
        /// </summary>
        private bool ConfirmMethodChanged(UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Guid?> e, Stopwatch chrono, ref bool resetOADDescription)
        {
            var message = ApplicationResources.Instance.GetString("Core.Fertilizing.Message.ConfirmMethodChanged");
            chrono.Stop();
            this.OnShowModal(this, new ShowModalEventArgs { Message = message });
            chrono.Start();
            if (this.MessageBoxResult == MessageBoxResult.Cancel)
            {
                e.Handled = true;
                e.EntityView.BeginEdit();
                e.EntityView.CropId = e.OldValue;
                resetOADDescription = false;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies the current item's crop to a deep copy of each grouped plot and asks the service
        /// for each copy's dependent defaults. The returned plots are collected and every business
        /// result is merged. Copies whose crop really changed also lose their variety and get their
        /// OAD data reinitialized. The methodChange out value is overwritten on each pass, so it
        /// reflects the last plot. When there are no grouped plots, fertiPlot keeps the value it
        /// was given.
        /// </summary>
        private BusinessResult UpdateCropDatasToGroupedFertiPlots(ref bool methodChange, ref FertiPlot fertiPlot, FertiPlotCollection updatedGroupedFertiplots)
        {
            var result = new BusinessResult();

            foreach (FertiPlot groupedFertiPlot in GroupedFertiPlots)
            {
                FertiPlot clone = CloneableManager.DeepCopy<FertiPlot>(groupedFertiPlot);
                clone.FertiPlotDescription.CropId = this.CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.CropId;
                if (this.CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.CropId.HasValue)
                {
                    // Only looked up when a crop is selected; with no crop, the copy keeps the
                    // name it had.
                    clone.FertiPlotDescription.CropName = LookupCropDataProvider.GetEntity((Guid)this.CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.CropId).Name;
                }

                BusinessResult fertiPlotResult;
                updatedGroupedFertiplots.Add(ServiceProviderHelper<IFertiService>.Instance.GetDependencyVariableDefaultValues(nameof(FertiPlotDescription.CropId), clone, out methodChange, out fertiPlotResult));
                result.Merge(fertiPlotResult);

                if (groupedFertiPlot.FertiPlotDescription.CropId != this.CurrentItems.CurrentItem.UpdatingEntity.FertiPlotDescription.CropId)
                {
                    clone.FertiPlotDescription.VarietyId = null;
                    BusinessResult<FertiPlot> fertOADDefaultResult = ServiceProviderHelper<IFertiService>.Instance.InitializeOADFertilizingData(clone);
                    result.Merge(fertOADDefaultResult);
                }

                GroupedFertiPlots = updatedGroupedFertiplots;
                // After each pass, the first updated plot becomes the one the caller works with.
                fertiPlot = GroupedFertiPlots[0];
            }

            return result;
        }

        /// <summary>
        /// Recalculates after a crop change. A single plot is computed, saved and updated, and
        /// Handled is set when validation fails. Grouped plots are computed together; if they no
        /// longer share one method, a warning is shown and the crop is reverted. Otherwise, a
        /// method change rebuilds the combined plot. The UI is refreshed when the method changed or
        /// the old cause was haulm stripping, and lookups are reloaded when the old method was
        /// unknown.
        /// </summary>
        private BusinessResult CalcWithCropIdChanged(UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Guid?> e, bool methodChange, UnknownMethodCause oldUnknownMethodCause, ref FertiPlot fertiPlot)
        {
            BusinessResult result = new BusinessResult();

            if (!this.States.IsActive(CommonStates.GroupedInputState)) // cas FertiPlot non groupé
            {
                this.ActionComputeRequest();
                bool validate = this.CalcAndSaveAndUpdate(true, fertiPlot);

                e.Handled = !validate;
            }
            else  // cas FertiPlot groupé
            {
                BusinessResult businessresult = new BusinessResult();
                this.GroupedFertiPlots = this.CalcAndSave(false, this.GroupedFertiPlots, businessresult);
                result.Merge(businessresult);

                // Grouped plots must all end up with the same method; otherwise the new crop is
                // refused.
                if (!FertiMethodRule.CheckIfSameMethod(this.GroupedFertiPlots))
                {
                    DialogBox.Warning(ApplicationResources.Instance.GetString("Core.Fertilizing.Message.NotSameMethodes"), MessageBoxButton.OK);
                    e.EntityView.CropId = e.OldValue;
                }
                else if (methodChange)
                {
                    fertiPlot = FertilizingRule.InitializeGroupedFertiPlot(this.GroupedFertiPlots);
                }

                if (methodChange || (oldUnknownMethodCause == UnknownMethodCause.HaulmStripping))
                {
                    var fertiPlotListUI = new FertiPlotCollection() { fertiPlot };
                    UpdateFertiPlots(fertiPlotListUI);
                }
            }

            // The current fertilizing list is rebuilt in every case, and its errors go into the
            // returned result.
            Initialize_CurrentFertiList(FertiListKinds.CurrentAll, null, true, result);

            if (oldUnknownMethodCause != UnknownMethodCause.None)
            {
                result.Merge(InitializeFertiLookups(new FertiPlotCollection() { this.CurrentItems.CurrentItem.UpdatingEntity }));
            }

            return result;
        }

        /// <summary>
        /// Supprime les informations des apports et des actions liés à cette plot (pour le cas décapage).
        /// </summary>
        /// <param name="fertiPlotDescriptionView">fertiPlotDescriptionView</param>
        private BusinessResult DeleteActionsAndPreviousInput(FertiPlotDescriptionView fertiPlotDescriptionView)
        {
            // Deletes, for the haulm stripping case, the child actions of this plot's done action
            // supports and clears the loaded actions. Other current items whose loaded actions
            // reference this plot are cleared and flagged for reload. Outside grouped state, the
            // previous inputs are replaced with an empty fertilizer list.
            var fertiPlotView = fertiPlotDescriptionView.ParentView as FertiPlotView;

            // The service result is the one returned, so the caller sees deletion errors through
            // it.
            ServiceProviderHelper<IInputActionService>.Instance.DeleteActionSupports(new List<Guid>() { fertiPlotDescriptionView.PlotSupportId }, null, DeleteKinds.ChildrenOnly, ActionStatuses.Done, out BusinessResult result);

            if (fertiPlotView.Actions != null)
            {
                fertiPlotView.Actions.BeginEdit();
                fertiPlotView.Actions.SetValues(new ActionCollection(), false);
            }

            // itération sur les plots propagées
            foreach (var plotView in this.CurrentItems)
            {
                if (plotView.Actions != null)
                {
                    // Vérifie si l'éventuelle action lié à la plot à repercuter existe bien pour les plots dont l'action a déjà été chargé
                    if (plotView.Actions.SelectMany(item => item.ActionPlots).Any(item => item.SupportId == fertiPlotView.SupportId))
                    {
                        plotView.Actions.BeginEdit();
                        plotView.Actions.SetValues(new ActionCollection(), false);
                        plotView.ActionsReloadNeeded = true;
                    }
                }
            }

            // cas particulier pour les apports groupés
            if (this.States.IsActive(CommonStates.GroupedInputState))
            {
                foreach (FertiPlot updatedGroupedFertiPlot in this.GroupedFertiPlots)
                {
                    // Grouped plots only have their action references dropped; their previous
                    // inputs are left as they are.
                    updatedGroupedFertiPlot.Actions = null;
                }
            }
            else
            {
                //On supprime les apports antérieurs
                var previousInputDescription = new PreviousInputDescription() { PreviousInputFertilizers = new PreviousInputFertilizerCollection() };
                // If an edit is already open, the values are set inside it; otherwise an edit is
                // opened first.
                if (fertiPlotView.PreviousInputDescription.IsEditing || fertiPlotView.IsEditing)
                {
                    fertiPlotView.PreviousInputDescription.SetValues(previousInputDescription, true);
                }
                else
                {
                    fertiPlotView.BeginEdit();
                    fertiPlotView.PreviousInputDescription.SetValues(previousInputDescription, false);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when no crop is selected or when the lookup has no entry for the id.
        /// </summary>
        private string GetCropName(Guid? cropId)
        {
            if (cropId == null)
            {
                return null;
            }

            var cropBase = this.LookupCropDataProvider.GetEntity((Guid)cropId);
            return cropBase?.Name;
        }
    }

    #endregion
}
