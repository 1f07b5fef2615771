/*
 * Runs the fertilizing calculation for plots through IFertiService in blocks, merges the per-block
 * business results, and reacts to edits of plot description fields. CalcAndSaveAndUpdate is the
 * entry point. It shows a wait status, and then either saves directly when only an action compute
 * is pending, or gathers the plots (adding linked meadow or organic plots), calls CalcAndSave, and
 * then applies the returned plots or reshapes and shows the violations. The property-changed
 * handlers reset or recompute dependent values, some inside a FertiComputeReentrancy scope, and
 * then forward to FertiPlotProperty_Changed. The code shares state through
 * CurrentItems.CurrentItem and GroupedFertiPlots, and the GroupedInputState flag chooses which
 * plots are sent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Resources;
using System.Windows.Threading;

using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.Diagnostics;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Rights;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Advice;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Diagnostics.Tracing;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Description résumée de InputFertiModule.
    /// </summary>
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region Actions

        /// <summary>
        /// Splits the plots into blocks of FertiFormSettings.PlotCountByBlock and calls the service
        /// once per block, at Compute level or at Save level when isSaveNeeded is set. Each block's
        /// result is merged into the caller's businessResult, and the returned plots are gathered
        /// into one collection.
        /// </summary>
        public FertiPlotCollection CalcAndSave(bool isSaveNeeded, FertiPlotCollection fertiPlots, BusinessResult businessResult)
        {
            FertiPlotCollection finalFertiPlot = new FertiPlotCollection();
            int blockSize = FertiFormSettings.PlotCountByBlock;
            List<FertiPlotCollection> splited;
            // In grouped input mode the fertiPlots argument is ignored and GroupedFertiPlots is
            // split instead.
            if (States.IsActive(CommonStates.GroupedInputState))
                splited = new CommonRule().GetListOfEntitiesByBlock<FertiPlot, FertiPlotCollection>(GroupedFertiPlots, blockSize);
            else
                splited = new CommonRule().GetListOfEntitiesByBlock<FertiPlot, FertiPlotCollection>(fertiPlots, blockSize);

            ServiceLevel serviceLevel = ServiceLevel.Compute;
            if (isSaveNeeded)
                serviceLevel = ServiceLevel.Save;

            BusinessResult partialBR = null;
            FertiPlotCollection partialFertiPlot;

            foreach (FertiPlotCollection part in splited)
            {
                // A service instance is resolved again for every block.
                IFertiService fertiService = this.InstanceOf<IFertiService>();
                FertiPlotCollection toCompute;
                // A null or empty block is replaced by the current item's UpdatingEntity, so the
                // service still receives one plot; this path reads CurrentItems.CurrentItem
                // without a null check.
                if (part == null || !part.Any())
                    toCompute = new FertiPlotCollection() { CurrentItems.CurrentItem.UpdatingEntity };
                else
                    toCompute = part;
                // partialBR is given back by the service for each block, and each block's result is
                // merged right after its call.
                partialFertiPlot = fertiService.CalcAndSave(toCompute, serviceLevel, out partialBR);
                businessResult.Merge(partialBR);
                // The test uses the cumulative businessResult, including anything the caller had
                // already put in it, so a block's plots are kept only while the merged result
                // still reports success.
                if (businessResult.IsSuccess && partialFertiPlot.IsNotNullOrEmpty())
                    finalFertiPlot.AddRange(partialFertiPlot);
            }
            // The compute-needed flag is cleared only outside grouped mode and only when there is
            // a current item, whether or not the blocks succeeded.
            if (!States.IsActive(CommonStates.GroupedInputState) && CurrentItems.CurrentItem != null)
                CurrentItems.CurrentItem.FertiPlotDescription.IsComputeNeeded = false;
            return finalFertiPlot;
        }

        /// <summary>
        /// Returns true when there is nothing to do (null plot) or when the computation produced no
        /// error-level violation. A failed computation returns false and leaves the current item's
        /// flags unchanged.
        /// </summary>
        public bool CalcAndSaveAndUpdate(bool isSaveNeeded, FertiPlot fertiPlot, PVPlotKinds plotKindCropChanged = PVPlotKinds.None)
        {
            bool isSuccess = true;

            if (fertiPlot == null)
                return isSuccess;

            Stopwatch timer = Stopwatch.StartNew();

            try
            {
                // EnableWaitStatus is paired with DisableWaitStatus in the finally block, so the
                // wait status is cleared even if the calculation throws.
                Wait.EnableWaitStatus();

                // When only an action compute is pending and no configuration type is set, the
                // service is skipped: the plot is updated locally at Save level, the flag is reset
                // and the module is saved through the manager.
                if (IsActionComputeNeeded() && GetCurrentConfigurationType() == ConfigurationType.None)
                {
                    UpdateFertiPlots(new FertiPlotCollection { fertiPlot }, ServiceLevel.Save);
                    CurrentItems.CurrentItem.FertiPlotDescription.IsActionComputeNeeded = false;
                    isSuccess = this.SaveWithDispatcher();
                }
                else
                {
                    BusinessResult localBR = new BusinessResult();
                    var fertiPlots = new FertiPlotCollection { fertiPlot };
                    FertiPlotCollection toSaveFertiPlot;
                    if (plotKindCropChanged == PVPlotKinds.Meadow)
                    {
                        // For a meadow crop change, every plot linked to the same main plot id
                        // among the current items is added, so they are computed in the same call.
                        fertiPlots.AddRange(FertilizingRule.GetAllFertiPlotsLinkedInGBretDerobee(fertiPlot.FertiPlotDescription.MainPlotId, CurrentItems.Select(fp => fp.Entity)));
                    }
                    else if (plotKindCropChanged == PVPlotKinds.Organic)
                    {
                        // For an organic crop change, at most one linked main plot is added, and
                        // only when the rule finds one.
                        var gbretToAdd = FertilizingRule.GetMainFertiPlotInGBretGCOrPOrK(plotKindCropChanged, fertiPlot.FertiPlotDescription.MainPlotId, CurrentItems.Select(fp => fp.Entity));
                        if (gbretToAdd != null)
                            fertiPlots.Add(gbretToAdd);
                    }
                    toSaveFertiPlot = this.CalcAndSave(isSaveNeeded, fertiPlots, localBR);

                    if (!localBR.IsSuccess)
                    {
                        // The failure path first reshapes the violations in grouped mode, then
                        // strips plot foreign-key errors, and only then decides success, because
                        // that step removes violations.
                        if (States.IsActive(CommonStates.GroupedInputState))
                        {
                            BusinessResult filteredBR = new BusinessResult();
                            // In grouped mode the violations are read from the first entity, first
                            // property and first child entity, and are re-attached under the
                            // current item's FertiPlotDescription, keyed by each violation's
                            // property name. The indexing assumes at least one entry at each of
                            // these levels.
                            IEnumerable<BusinessViolation> ViolationsToDisplay = localBR.EntitiesRef[0].PropertiesRef[0].EntityChildRef[0].PropertiesRef.SelectMany(item => item.Violations);
                            foreach (var violation in ViolationsToDisplay)
                                filteredBR.EntitiesRef[CurrentItems.CurrentItem.Entity].PropertiesRef["FertiPlotDescription"].EntityChildRef[CurrentItems.CurrentItem.Entity.FertiPlotDescription].PropertiesRef[violation.PropertyName].Violations.Add(violation);
                            localBR = filteredBR;
                        }
                        ManagePlotErrorRemovedAfterOpeningPPF(localBR);
                        // Only Error-level violations make the call fail; warnings and infos
                        // remaining in localBR still return true.
                        isSuccess = !localBR.HasViolations(BusinessViolationLevel.Error);
                        CheckBusinessResult(localBR);
                    }
                    else
                    {
                        CheckBusinessResult(localBR);

                        // Returned plots are applied at Save level before the action-compute flag
                        // is reset; the method reports success even when no plots came back.
                        if (toSaveFertiPlot != null)
                        {
                            UpdateFertiPlots(toSaveFertiPlot, ServiceLevel.Save);
                            CurrentItems.CurrentItem.FertiPlotDescription.IsActionComputeNeeded = false;
                        }
                        isSuccess = true;
                    }
                }
            }
            finally
            {
                Wait.DisableWaitStatus();
            }

            // The elapsed time includes the wait-status handling. The metric is sent only for save
            // calls, so compute-only calls are not measured.
            timer.Stop();

            if (isSaveNeeded)
                Lanlavik.Diagnostics.Trace.TrackMetric("InputFertiModule.CalcAndSaveAndUpdate", timer.Elapsed.TotalSeconds);

            return isSuccess;
        }

        /// <summary>
        /// Contourner le problème de l'EndEdit et le probleme de l'onglet diagnostic (manager bloqué)
        /// </summary>
        private bool SaveWithDispatcher()
        {
            bool isSuccess = true;
            // With no diagnosis tab active the save runs synchronously and its result is returned.
            // Otherwise the save is queued on the current dispatcher, the method returns true
            // before that save runs, and the queued result is never seen by the caller.
            if (CurrentDiagnosis == DiagnosisKind.None)
            {
                isSuccess = this.Manager.SaveExecutedDefault(this);
            }
            else
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() =>
                {
                    isSuccess = this.Manager.SaveExecutedDefault(this);
                }));
            }
            return isSuccess;
        }

        private void ManagePlotErrorRemovedAfterOpeningPPF(BusinessResult businessResult)
        {
            // Does nothing unless the result contains at least one foreign-key violation of the
            // SQL kind.
            if (businessResult.AllViolations(BusinessErrorKindsPV.SQL.FKViolation).IsNullOrEmpty())
                return;

            string message = string.Empty;
            foreach (PropertyRef propRef in businessResult.EntitiesRef.SelectMany(item => item.PropertiesRef))
            {
                foreach (var entityRef in propRef.EntityChildRef.SelectMany(item => item.PropertiesRef))
                {
                    if (entityRef.Violations != null)
                    {
                        var bvc = new BusinessViolationCollection();
                        // Only violations on a PlotId property are taken. Because && binds tighter
                        // than ||, the filter keeps every Error-level violation plus Info-level
                        // ones of the foreign-key kind.
                        if (entityRef.PropertyName == "PlotId")
                        {
                            foreach(var v in entityRef.Violations
                                                      .Where(item => item.Level == (BusinessViolationLevel.Error)
                                                                  || item.Level == (BusinessViolationLevel.Info) && item.ErrorKind == (BusinessErrorKindsPV.SQL.FKViolation)))
                            {
                                // When several violations match, only the last message is kept for
                                // the dialog.
                                message = v.Message;
                                bvc.Add(v);
                            }
                        }

                        // Matches are collected first and removed afterwards, so the Violations
                        // collection is not changed while it is being enumerated.
                        foreach (BusinessViolation item in bvc)
                            entityRef.Violations.Remove(item);
                    }
                }
            }
            if (!string.IsNullOrEmpty(message))
            {
                // The warning is shown once, and the edit is then ended.
                DialogBox.Warning(message, MessageBoxButton.OK);
                EndEdit();
            }
        }

        private BusinessResult CloseAdvice(PV.Common.Advice.Advice advice, bool isClosing)
        {
            // Closing records the current user's third id, while reopening passes the solution
            // customer kind and the user's third-user kind. The advice is then sent to the service
            // at Advice level, and dependencies are reinitialized before the service result is
            // returned.
            if (isClosing)
            {
                AdviceRule.CloseAdvice(advice, PVContextManager.GetUserInfoFunction().ThirdId);
            }
            else
            {
                AdviceRule.UncloseAdvice(advice, FunctionManagerClientHelper.GetSolutionCustomerKind(), FunctionManagerClientHelper.GetUserThirdUserKind(FunctionManager.Instance));
            }

            IAdviceService adviceService = ServiceProviderHelper<IAdviceService>.Instance;

            var adviceCollecion = new AdviceCollection { advice };
            var result = adviceService.UpdateAdvice(adviceCollecion, AdviceInfoLevel.Advice);
            InitializeAdviceDependencies();
            return result;
        }

        #endregion Actions

        /// <summary>
        /// Permet l'affichage de la modale de ModalEdit a Orange / Rouge.
        /// </summary>
        /// <param name="sender">Caller.</param>
        /// <param name="e">Event Args contenant les informations pour afficher la modale.</param>
        public void OnShowModal(object sender, ShowModalEventArgs e)
        {
            // Copying the event to a local variable means that a handler removed between the null
            // check and the call cannot cause a null invocation.
            var handler = ShowModal;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void ResiduAnalysisDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> e)
        {
            // Setting NBalanceStartingDate runs inside the reentrancy scope; default values and
            // the forward to FertiPlotProperty_Changed run only after the scope is disposed.
            using (new FertiComputeReentrancy())
            {
                // FertiPlotDescriptionView.NBalanceStartingDate must be editing so it sets the variables that are depending
                // on Numéro et date du dernier reliquat minéral needed.
                e.EntityView.BeginEdit();
                e.EntityView.NBalanceStartingDate = e.CurrentValue;
            }
            SetDependencyVariableDefaultValues(e.Property.Name);
            FertiPlotProperty_Changed(sender, e);
        }

        private void PreviousCropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Guid?> e)
        {
            // The wheat-on-wheat state is updated before the defaults that depend on the previous
            // crop are reset.
            UpdateWheatOnWheat();
            SetDependencyVariableDefaultValues("PreviousCropId");
            FertiPlotProperty_Changed(sender, e);
        }

        private void PenultimateCropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Guid?> e)
        {
            SetDependencyVariableDefaultValues("PenultimateCropId");
            FertiPlotProperty_Changed(sender, e);
        }

        private void UndersownCropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Guid?> e)
        {
            SetDependencyVariableDefaultValues("UndersownCropId");
            FertiPlotProperty_Changed(sender, e);
        }

        private void HarvestingDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> e)
        {
            SetDependencyVariableDefaultValues(e.Property.Name);
            // Unlike the crop-id handlers, harvest date and decimal changes also request an action
            // compute before forwarding.
            ActionComputeRequest();
            FertiPlotProperty_Changed(sender, e);
        }

        private void DecimalProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, decimal?> e)
        {
            SetDependencyVariableDefaultValues(e.Property.Name);
            ActionComputeRequest();
            FertiPlotProperty_Changed(sender, e);
        }

        private void PreviousResiduesIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, int?> e)
        {
            SetDependencyVariableDefaultValues("PreviousResiduesId");
            FertiPlotProperty_Changed(sender, e);
        }

        private void PreviousClimaticConditionsIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Guid?> e)
        {
            SetDependencyVariableDefaultValues(e.Property.Name);
            FertiPlotProperty_Changed(sender, e);
        }

        private void PreviousUndersownCropIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Guid?> e)
        {
            // Clearing the previous undersown crop also clears its growth level and destruction
            // date, so no dependent values are left without a crop.
            if (e.EntityView.PreviousUndersownCropId.IsNullOrEmpty())
            {
                e.EntityView.PreviousUndersownCropGrowthLevelId = null;
                e.EntityView.PrevUndersownCropDestructDate = null;
            }

            FertiPlotProperty_Changed(sender, e);
        }

        private void PenultimateResiduesIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, int?> e)
        {
            SetDependencyVariableDefaultValues("PenultimateResiduesId");
            FertiPlotProperty_Changed(sender, e);
        }

        private void FemaleOccupancyCoeffLabelIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, Guid?> e)
        {
            // The theoretical yield is recalculated inside the reentrancy scope, before the change
            // is forwarded.
            using (new FertiComputeReentrancy())
            {
                CalculateTheoricYield();
            }
            FertiPlotProperty_Changed(sender, e);
        }

        private void ObjectiveYieldProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, decimal?> e)
        {
            using (new FertiComputeReentrancy())
            {
                CalculateTheoricYield();

                // Meadow farming modes are rescaled only for the meadow main formula code, and
                // only when a yield unit and a new objective are both present.
                if (e.EntityView.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUPrairie)
                {
                    if (e.EntityView.YieldUnitId.HasValue)
                    {
                        if (e.CurrentValue.HasValue)
                        {
                            if (e.OldValue.HasValue)
                            {
                                MeadowObjectiveYieldChanged(e.EntityView, e.OldValue.Value, e.CurrentValue.Value, e.EntityView.YieldUnitId.Value);
                            }
                            else
                            {
                                // With no previous objective, each mode's rate is derived as yield
                                // divided by objective times 100. For example, a yield of 3 with
                                // an objective of 6 gives 50. Modes without a yield, or an
                                // objective of 0, are skipped, so there is no division by zero.
                                foreach (MeadowFarmingModeView meadowFarmingMode in e.EntityView.MeadowFarmingModes)
                                {
                                    if (meadowFarmingMode.MeadowFarmingModeYield.HasValue && e.CurrentValue.Value > 0)
                                    {
                                        meadowFarmingMode.BeginEdit();
                                        meadowFarmingMode.MeadowFarmingModeYieldRate = (meadowFarmingMode.MeadowFarmingModeYield.Value / (e.CurrentValue.Value)) * 100;
                                    }
                                }
                            }
                            UpdateMeadowFarmingModes(true);
                        }
                    }
                }

                if (States.IsActive(CommonStates.GroupedInputState))
                {
                    FertiPlot fertiplot;
                    FertiPlotCollection fertis = new FertiPlotCollection();
                    // Each grouped plot is replaced by a deep copy with IsInclusiveDoseModified
                    // cleared, and the copies are collected into a new collection assigned to
                    // GroupedFertiPlots.
                    foreach (FertiPlot fp in GroupedFertiPlots)
                    {
                        fertiplot = CloneableManager.DeepCopy(fp);
                        fertiplot.FertiPlotDescription.FertiPlotNResult.IsInclusiveDoseModified = false;
                        fertis.Add(fertiplot);
                        GroupedFertiPlots = fertis;
                    }
                }

                // The inclusive dose flag is reset only for user input, not for changes set by
                // code.
                if (e.PropertyChangeTrigger == PropertyChangeTrigger.UserInput)
                {
                    e.EntityView.FertiPlotNResult.ResetInclusiveDoseModified();
                }
            }

            // The objective-yield compute runs after the reentrancy scope, using the method code
            // read from the current result.
            ActionComputeByObjectiveYieldDatas(e.Property.Name, e.EntityView.FertiPlotNResult.MethodCode);
            FertiPlotProperty_Changed(sender, e);
        }

        private void ActionComputeByObjectiveYieldDatas(string fertiVariableCode, string methodCode)
        {
            // Only the MSW method code resets dependent defaults and requests an action compute;
            // for any other code this method does nothing.
            if (methodCode == FertiMethodCode.MSW)
            {
                SetDependencyVariableDefaultValues(fertiVariableCode);
                ActionComputeRequest();
            }
        }
    }
}
