/*
 * Handles edits on the fertilization input form and turns them into recalculation requests.
 * Changes to the plot description, residue analysis, previous inputs and result doses all end in
 * Compute. Compute marks the current item as needing a compute, and in stand-alone configuration
 * runs CalcAndSaveAndUpdate inside a FertiComputeReentrancy scope. Some handlers first ask
 * IFertiService for dependency-variable defaults and merge the returned plot through
 * UpdateFertiPlots, or fill default list ids that are cached per kind in
 * _memorizedDefaultFertiListDataIds. InitializeGroupedInput loads one combined plot and activates
 * GroupedInputState, which stops Compute and the IsIrrigatedPrevious handler from doing anything.
 * Two static helpers copy entity values onto their views, writing only the values that differ.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Fertilizing.InputFerti;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Fertilizing
{
    public partial class InputFertiModule : PVModule<FertiPlot, FertiPlotView>, IEnvironmentInfo, IActionModal<InputFertiModule, FertiPlot, FertiPlotView>
    {
        #region InputFerti partial methods definition
        /// <summary>
        /// Copies the twelve monthly rainfall values, the yearly value and the data source kind
        /// from the entity onto the view. Each property is assigned only when its value differs, so
        /// unchanged view properties are never written. PluvioYear is copied as stored and is not
        /// summed from the months here.
        /// </summary>
        private static void UpdateFertiPlotPluvioView(FertiPlotPluvio fertiPlotPluvio, FertiPlotPluvioView fertiPlotPluvioView)
        {
            // The view is put in edit mode before any assignment. The method never ends that edit,
            // so the caller is responsible for committing or cancelling it.
            fertiPlotPluvioView.BeginEdit();
            if (fertiPlotPluvioView.PluvioAugust != fertiPlotPluvio.PluvioAugust)
            {
                fertiPlotPluvioView.PluvioAugust = fertiPlotPluvio.PluvioAugust;
            }
            if (fertiPlotPluvioView.PluvioSeptember != fertiPlotPluvio.PluvioSeptember)
            {
                fertiPlotPluvioView.PluvioSeptember = fertiPlotPluvio.PluvioSeptember;
            }
            if (fertiPlotPluvioView.PluvioOctober != fertiPlotPluvio.PluvioOctober)
            {
                fertiPlotPluvioView.PluvioOctober = fertiPlotPluvio.PluvioOctober;
            }
            if (fertiPlotPluvioView.PluvioNovember != fertiPlotPluvio.PluvioNovember)
            {
                fertiPlotPluvioView.PluvioNovember = fertiPlotPluvio.PluvioNovember;
            }
            if (fertiPlotPluvioView.PluvioDecember != fertiPlotPluvio.PluvioDecember)
            {
                fertiPlotPluvioView.PluvioDecember = fertiPlotPluvio.PluvioDecember;
            }
            if (fertiPlotPluvioView.PluvioJanuary != fertiPlotPluvio.PluvioJanuary)
            {
                fertiPlotPluvioView.PluvioJanuary = fertiPlotPluvio.PluvioJanuary;
            }
            if (fertiPlotPluvioView.PluvioFebruary != fertiPlotPluvio.PluvioFebruary)
            {
                fertiPlotPluvioView.PluvioFebruary = fertiPlotPluvio.PluvioFebruary;
            }
            if (fertiPlotPluvioView.PluvioMarch != fertiPlotPluvio.PluvioMarch)
            {
                fertiPlotPluvioView.PluvioMarch = fertiPlotPluvio.PluvioMarch;
            }
            if (fertiPlotPluvioView.PluvioApril != fertiPlotPluvio.PluvioApril)
            {
                fertiPlotPluvioView.PluvioApril = fertiPlotPluvio.PluvioApril;
            }
            if (fertiPlotPluvioView.PluvioMay != fertiPlotPluvio.PluvioMay)
            {
                fertiPlotPluvioView.PluvioMay = fertiPlotPluvio.PluvioMay;
            }
            if (fertiPlotPluvioView.PluvioJune != fertiPlotPluvio.PluvioJune)
            {
                fertiPlotPluvioView.PluvioJune = fertiPlotPluvio.PluvioJune;
            }
            if (fertiPlotPluvioView.PluvioJuly != fertiPlotPluvio.PluvioJuly)
            {
                fertiPlotPluvioView.PluvioJuly = fertiPlotPluvio.PluvioJuly;
            }
            if (fertiPlotPluvioView.PluvioYear != fertiPlotPluvio.PluvioYear)
            {
                fertiPlotPluvioView.PluvioYear = fertiPlotPluvio.PluvioYear;
            }
            if (fertiPlotPluvioView.DataSourceKind != fertiPlotPluvio.DataSourceKind)
            {
                fertiPlotPluvioView.DataSourceKind = fertiPlotPluvio.DataSourceKind;
            }
        }

        /// <summary>
        /// Uses the same compare-then-assign pattern for earlier mineral intake doses. Penultimate
        /// doses cover K, P, MG and Ca, previous doses cover N, P, K, MG and Ca, and years minus 3
        /// to minus 5 carry only Ca. The fertilizer list is synchronised at the end.
        /// </summary>
        private static void UpdatePreviousInputDescriptionView(PreviousInputDescription previousInputDescription, PreviousInputDescriptionView previousInputDescriptionView)
        {
            previousInputDescriptionView.BeginEdit();
            if (previousInputDescriptionView.PenultimateMineralIntakeDoseK != previousInputDescription.PenultimateMineralIntakeDoseK)
            {
                previousInputDescriptionView.PenultimateMineralIntakeDoseK = previousInputDescription.PenultimateMineralIntakeDoseK;
            }
            if (previousInputDescriptionView.PenultimateMineralIntakeDoseP != previousInputDescription.PenultimateMineralIntakeDoseP)
            {
                previousInputDescriptionView.PenultimateMineralIntakeDoseP = previousInputDescription.PenultimateMineralIntakeDoseP;
            }
            if (previousInputDescriptionView.PenultimateMineralIntakeDoseMG != previousInputDescription.PenultimateMineralIntakeDoseMG)
            {
                previousInputDescriptionView.PenultimateMineralIntakeDoseMG = previousInputDescription.PenultimateMineralIntakeDoseMG;
            }
            if (previousInputDescriptionView.PenultimateMineralIntakeDoseCa != previousInputDescription.PenultimateMineralIntakeDoseCa)
            {
                previousInputDescriptionView.PenultimateMineralIntakeDoseCa = previousInputDescription.PenultimateMineralIntakeDoseCa;
            }
            if (previousInputDescriptionView.PreviousMineralIntakeDoseN != previousInputDescription.PreviousMineralIntakeDoseN)
            {
                previousInputDescriptionView.PreviousMineralIntakeDoseN = previousInputDescription.PreviousMineralIntakeDoseN;
            }
            if (previousInputDescriptionView.PreviousMineralIntakeDoseP != previousInputDescription.PreviousMineralIntakeDoseP)
            {
                previousInputDescriptionView.PreviousMineralIntakeDoseP = previousInputDescription.PreviousMineralIntakeDoseP;
            }
            if (previousInputDescriptionView.PreviousMineralIntakeDoseK != previousInputDescription.PreviousMineralIntakeDoseK)
            {
                previousInputDescriptionView.PreviousMineralIntakeDoseK = previousInputDescription.PreviousMineralIntakeDoseK;
            }
            if (previousInputDescriptionView.PreviousMineralIntakeDoseMG != previousInputDescription.PreviousMineralIntakeDoseMG)
            {
                previousInputDescriptionView.PreviousMineralIntakeDoseMG = previousInputDescription.PreviousMineralIntakeDoseMG;
            }
            if (previousInputDescriptionView.PreviousMineralIntakeDoseCa != previousInputDescription.PreviousMineralIntakeDoseCa)
            {
                previousInputDescriptionView.PreviousMineralIntakeDoseCa = previousInputDescription.PreviousMineralIntakeDoseCa;
            }
            if (previousInputDescriptionView.Minus3MineralIntakeDoseCa != previousInputDescription.Minus3MineralIntakeDoseCa)
            {
                previousInputDescriptionView.Minus3MineralIntakeDoseCa = previousInputDescription.Minus3MineralIntakeDoseCa;
            }
            if (previousInputDescriptionView.Minus4MineralIntakeDoseCa != previousInputDescription.Minus4MineralIntakeDoseCa)
            {
                previousInputDescriptionView.Minus4MineralIntakeDoseCa = previousInputDescription.Minus4MineralIntakeDoseCa;
            }
            if (previousInputDescriptionView.Minus5MineralIntakeDoseCa != previousInputDescription.Minus5MineralIntakeDoseCa)
            {
                previousInputDescriptionView.Minus5MineralIntakeDoseCa = previousInputDescription.Minus5MineralIntakeDoseCa;
            }

            // There are three cases. If the entity has fertilizers, the view list is replaced
            // through SetValues. If the entity list is null or empty but the view still holds
            // items, the view list is opened for edit and emptied. If both are empty, nothing
            // changes.
            if (previousInputDescription.PreviousInputFertilizers.IsNotNullOrEmpty())
            {
                previousInputDescriptionView.PreviousInputFertilizers.SetValues(previousInputDescription.PreviousInputFertilizers, false);
            }
            else if (previousInputDescriptionView.PreviousInputFertilizers.Any())
            {
                previousInputDescriptionView.PreviousInputFertilizers.BeginEdit();
                previousInputDescriptionView.PreviousInputFertilizers.Clear();
            }
        }
        #endregion

        #region InputFerti overrided partial methods
        /// <summary>
        /// Appel du service qui détermine la valeur par défaut de la variable de dépendance
        /// </summary>
        /// <param name="fertiVariableCode"></param>
        private void SetDependencyVariableDefaultValues(string fertiVariableCode)
        {
            // CanCompute is the same flag Compute checks before opening its FertiComputeReentrancy
            // scope. When it is false, no default request is sent and the plot is left as it is.
            if (FertiComputeReentrancy.CanCompute)
            {
                try
                {
                    // The hourglass is started inside the try block so that the finally block
                    // stops it even when the service call or the result check throws.
                    Hourglass.StartWait();
                    BusinessResult result;
                    bool isGrassStock;
                    // The service receives the variable code and the current item's
                    // UpdatingEntity, and returns a whole FertiPlot with the dependent defaults
                    // applied.
                    FertiPlot fertiPlot = ServiceProviderHelper<IFertiService>.Instance.GetDependencyVariableDefaultValues(fertiVariableCode, CurrentItems.CurrentItem.UpdatingEntity, out isGrassStock, out result);
                    // The business result is checked before the returned plot is merged into the
                    // module.
                    CheckBusinessResult(result);
                    // UpdateFertiPlots takes a collection, so the single returned plot is wrapped
                    // in a one-element collection.
                    FertiPlotCollection fertiPlotCollectionOutput = new FertiPlotCollection();
                    fertiPlotCollectionOutput.Add(fertiPlot);
                    UpdateFertiPlots(fertiPlotCollectionOutput, ServiceLevel.Any);
                }
                finally
                {
                    Hourglass.StopWait();
                }
            }
        }

        #region FertiPlotDescription custom event handlers
        /// <summary>
        /// Evènement levé quand une propriété de la description sauf ExistingNs évolue
        /// </summary>
        private void FertiPlotProperty_Changed(object sender, InputPropertyDescriptorEventArgs<FertiPlotDescription, FertiPlotDescriptionView> e)
        {
            //Recalcul des doses
            this.Compute();
        }

        /// <summary>
        /// Evènement levé quand la propriété stade de reprise est modifié sur l'ui
        /// </summary>
        private void MarchCropStateProperty_Changed(object sender, InputPropertyDescriptorEventArgs<FertiPlotDescription, FertiPlotDescriptionView> e)
        {
            // Ne déclenche les règles de gestion Croissance de l'herbe que dans le cas d'un prairial
            if (this.CurrentItems.CurrentItem != null && this.CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MainFormulaCode == FertiMainFormulaCode.F_X_CAUCAPSW)
            {
                // This handler does nothing when there is no current item.
                UpdateMarchCropState(this.CurrentItems.CurrentItem);
            }
        }

        /// <summary>
        /// Gère les événements changed des champs de description pour recalculer les résultats.
        /// </summary>
        private void NBalanceStartingDateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, DateTime?> e)
        {
            ((OwnedEditableObjectBase)e.EntityView).BeginEdit();
            // The residue analysis date follows the N balance starting date. The view is cast to
            // OwnedEditableObjectBase so that BeginEdit can be called before the write.
            e.EntityView.ResiduAnalysisDate = e.CurrentValue;

            // The property name is used as the dependency variable code. The defaults are merged
            // before the actions are invalidated and before Compute runs, so the recalculation
            // sees the new defaults.
            this.SetDependencyVariableDefaultValues(e.Property.Name);

            // Compute requires reload
            ActionComputeRequest();

            // Forwards to the generic description handler, so the recalculation happens last,
            // after the date, the defaults and the action flags have all been updated.
            this.FertiPlotProperty_Changed(sender, e);
        }
        #endregion

        #region ResiduAnalysisData custom event handlers
        /// <summary>
        /// Evènement levé quand la propriété CurrentItem.ResiduAnalysisData évolue sur l'ui
        /// </summary>
        private void ResiduAnalysisDataProperty_Changed(object sender, InputPropertyDescriptorEventArgs<ResiduAnalysisData, ResiduAnalysisDataView> e)
        {
            Compute();
        }
        #endregion

        #region PreviousInputDescription custom event handlers
        /// <summary>
        /// Evènement levé quand la propriété CurrentItem.PreviousInputDescription évolue sur l'ui
        /// </summary>
        private void PreviousInputDescriptionProperty_Changed(object sender, InputPropertyDescriptorEventArgs<PreviousInputDescription, PreviousInputDescriptionView> e)
        {
            Compute();
        }
        #endregion

        #region PreviousInputFertilizer custom event handlers
        /// <summary>
        /// Evènement levé quand la propriété PreviousInputFertilizer.FertilizerId évolue sur l'ui
        /// </summary>
        private void FertilizerIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<PreviousInputFertilizer, PreviousInputFertilizerView, Guid> e)
        {
            // The local variable holds the N result's MethodCode, and it is compared against
            // FertiMethodCode values.
            string mainFormulaCode = this.CurrentItems.CurrentItem.FertiPlotDescription.FertiPlotNResult.MethodCode;
            // The branch depends on the method code. For BRET and HNORMANDIE, the fertilizer row
            // gets the plot's organic intake frequency id, or the list default when that id is
            // null or empty, then a default number-of-years id, and the handler returns without
            // recomputing. For GBRET_GC, only the number-of-years default is applied, and Compute
            // still runs. Any other method goes straight to Compute.
            if (mainFormulaCode == FertiMethodCode.BRET || mainFormulaCode == FertiMethodCode.HNORMANDIE)
            {
                Guid? bretOrganicIntakeEvery2YearsId = this.CurrentItems.CurrentItem.FertiPlotDescription.BRETOrganicIntakeFreqId;
                if (GuidHelper.IsNullOrEmpty(bretOrganicIntakeEvery2YearsId))
                {
                    bretOrganicIntakeEvery2YearsId = this.GetFertiListDataDefaultId(FertiListDataKind.BRETOrganicIntakeFreq);
                }
                // After the fallback on the line above, the nullable id holds a value, so .Value
                // is read directly.
                e.EntityView.BRETOrganicIntakeFreqId = bretOrganicIntakeEvery2YearsId.Value;
                this.SetDefaultNumberOfYearsOfOrgaIntakesId(e.EntityView);
                // This early return means a fertilizer change under BRET or HNORMANDIE does not
                // trigger Compute from this handler.
                return;
            }
            else if (mainFormulaCode == FertiMethodCode.GBRET_GC)
            {
                this.SetDefaultNumberOfYearsOfOrgaIntakesId(e.EntityView);
            }

            this.PreviousInputFertilizerProperty_Changed(sender, e);
        }

        /// <summary>
        /// Retourne l'Id de la valeur de la liste par défaut
        /// </summary>
        /// <param name="fertiListDataKind"></param>
        /// <returns></returns>
        private Guid GetFertiListDataDefaultId(FertiListDataKind fertiListDataKind)
        {
            // Lazy cache keyed by list kind. A missing key is first added with null, and a null
            // entry is filled from IFertiService. For example, the first call for
            // NumberOfYearsOfOrgaIntakes adds the key, calls the service and stores the id, while
            // a second call finds the stored value and skips the service. Entries persist for as
            // long as the dictionary does.
            if (!_memorizedDefaultFertiListDataIds.ContainsKey(fertiListDataKind))
            {
                _memorizedDefaultFertiListDataIds.Add(fertiListDataKind, null);
            }
            if (!_memorizedDefaultFertiListDataIds[fertiListDataKind].HasValue)
            {
                _memorizedDefaultFertiListDataIds[fertiListDataKind] = this.InstanceOf<IFertiService>().GetFertiListDataDefaultId(fertiListDataKind).Value;
            }
            return _memorizedDefaultFertiListDataIds[fertiListDataKind].Value;
        }

        /// <summary>
        /// Affecte la valeur par défaut de NumberOfYearsOfOrgaIntakesId si elle n'est pas renseignée
        /// </summary>
        private void SetDefaultNumberOfYearsOfOrgaIntakesId(PreviousInputFertilizerView view)
        {
            // An id the user has already chosen, meaning one that is neither null nor empty per
            // GuidHelper, is never overwritten.
            if (!GuidHelper.IsNullOrEmpty(view.NumberOfYearsOfOrgaIntakesId)) return;

            var assignedNumberOfYearsOfOrgaIntakesId = GetFertiListDataDefaultId(FertiListDataKind.NumberOfYearsOfOrgaIntakes);

            // The cached default is assigned only when GuidHelper considers it non-empty, so an
            // empty default leaves the view unchanged.
            if (!GuidHelper.IsNullOrEmpty(assignedNumberOfYearsOfOrgaIntakesId))
            {
                view.NumberOfYearsOfOrgaIntakesId = assignedNumberOfYearsOfOrgaIntakesId;
            }
        }

        /// <summary>
        /// Evènement levé quand une propriété de PreviousInputFertilizer évolue sur l'ui
        /// </summary>
        private void PreviousInputFertilizerProperty_Changed(object sender, InputPropertyDescriptorEventArgs<PreviousInputFertilizer, PreviousInputFertilizerView> e)
        {
            // This is the common end point for fertilizer property handlers, including the
            // fallthrough from FertilizerIdProperty_Changed.
            Compute();
        }

        /// <summary>
        /// Evènement levé quand des PreviousInputFertilizer sont supprimés sur l'ui
        /// </summary>
        private void PreviousInputFertilizersProperty_DeleteItems(object sender, DeleteItemsEventArgs<PreviousInputFertilizerView> e)
        {
            // Removing fertilizer rows also changes the inputs to the calculation, so deletions
            // trigger a recompute as well.
            Compute();
        }
        #endregion

        #region FertiPlotResult custom event handlers
        /// <summary>
        /// Evènement levé quand la propriété CurrentItem.FertiPlotNResult.InclusiveDoseBeforeIntakeCrop évolue sur l'ui
        /// </summary>
        private void InclusiveDoseBeforeIntakeCropProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotNResult, FertiPlotResultView<FertiPlotNResult>, decimal?> e)
        {
            // For the N dose, the warning and the recompute happen only when the change came from
            // a UI edit. Changes from other triggers, such as values written back after a compute,
            // neither show the message nor start another compute.
            ShowEditNDoseMessage(e.EntityView as FertiPlotNResultView, e.PropertyChangeTrigger == PropertyChangeTrigger.EditedValueUI);
            // Convention PI : le bouton valider n'est pas cliquable, validation en sortie de zone si évolution
            if (e.PropertyChangeTrigger == PropertyChangeTrigger.EditedValueUI)
            {
                this.Compute();
            }
        }

        /// <summary>
        /// Evènement levé quand la propriété CurrentItem.FertiPlotPResult.InclusiveDoseBeforeIntakeCrop évolue sur l'ui
        /// </summary>
        private void InclusiveDoseBeforeIntakeCropProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotPResult, FertiPlotResultView<FertiPlotPResult>, decimal?> e)
        {
            // Unlike the N handler, the P, K, S, MG and CaO dose handlers call Compute on every
            // trigger, not only for UI edits.
            this.Compute();
        }

        /// <summary>
        /// Evènement levé quand la propriété CurrentItem.FertiPlotKResult.InclusiveDoseBeforeIntakeCrop évolue sur l'ui
        /// </summary>
        private void InclusiveDoseBeforeIntakeCropProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotKResult, FertiPlotResultView<FertiPlotKResult>, decimal?> e)
        {
            this.Compute();
        }

        /// <summary>
        /// Evènement levé quand la propriété CurrentItem.FertiPlotSResult.InclusiveDoseBeforeIntakeCrop évolue sur l'ui
        /// </summary>
        private void InclusiveDoseBeforeIntakeCropProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotSResult, FertiPlotResultView<FertiPlotSResult>, decimal?> e)
        {
            this.Compute();
        }

        /// <summary>
        /// Evènement levé quand la propriété CurrentItem.FertiPlotMGResult.InclusiveDoseBeforeIntakeCrop évolue sur l'ui
        /// </summary>
        private void InclusiveDoseBeforeIntakeCropProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotMGResult, FertiPlotResultView<FertiPlotMGResult>, decimal?> e)
        {
            this.Compute();
        }

        /// <summary>
        /// Evènement levé quand la propriété CurrentItem.FertiPlotCaOResult.InclusiveDoseBeforeIntakeCrop évolue sur l'ui
        /// </summary>
        private void InclusiveDoseBeforeIntakeCropProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotCaOResult, FertiPlotResultView<FertiPlotCaOResult>, decimal?> e)
        {
            this.Compute();
        }
        #endregion

        /// <summary>
        /// Evènement levé quand la propriété CurrentItem.FertiPlotDescription.IsIrrigatedPrevious évolue sur l'ui
        /// </summary>
        private void IsIrrigatedPreviousProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<FertiPlotDescription, FertiPlotDescriptionView, bool?> e)
        {
            // In grouped input mode, an irrigation change neither fetches dependency defaults nor
            // recomputes.
            if (States.IsActive(CommonStates.GroupedInputState))
            {
                return;
            }
            // The property name serves as the dependency variable code, in the same way as in the
            // N balance date handler.
            this.SetDependencyVariableDefaultValues(e.Property.Name);
            FertiPlotProperty_Changed(sender, e);

        }
        #endregion

        /// <summary>
        /// Retourne true si le message a été affiché.
        /// </summary>
        /// <param name="nResultView"></param>
        /// <param name="editByUI"></param>
        /// <returns></returns>
        internal static bool ShowEditNDoseMessage(FertiPlotNResultView nResultView, bool editByUI)
        {
            // Three conditions must all hold: the edit came from the UI, IsInclusiveDoseModified
            // has a value, and that value is true. For example, a UI edit with
            // IsInclusiveDoseModified null or false returns false and shows nothing.
            if (editByUI)
            {
                if (nResultView.IsInclusiveDoseModified.HasValue)
                {
                    if (nResultView.IsInclusiveDoseModified.Value)
                    {
                        // The text comes from the application resources under a fixed key. The box
                        // offers only an OK button, and true is returned after it closes.
                        DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.EditNInclusiveDoseBeforeIntakeCropMessage"), MessageBoxButton.OK);
                        return true;
                    }
                }
            }
            return false;
        }

        private void Compute()
        {
            // Without a current item and its description there is nothing to compute, so the
            // method returns silently.
            if (this.CurrentItems == null || this.CurrentItems.CurrentItem == null || this.CurrentItems.CurrentItem.FertiPlotDescription == null)
            {
                return;
            }
            // Le recalcul s'effectue uniquement si l'objet est en cours de modification et s'il ne s'agit pas d'un grouped input
            if (this.CurrentItems.CurrentItem.IsEditing && !States.IsActive(CommonStates.GroupedInputState))
            {
                // The item and its description are put in edit mode before the flag is set, so the
                // change belongs to the current edit.
                this.CurrentItems.CurrentItem.BeginEdit();
                this.CurrentItems.CurrentItem.FertiPlotDescription.BeginEdit();
                // The flag is set whatever the configuration. Outside stand-alone mode, or while a
                // compute is already running, this flag is the only trace that a recalculation is
                // pending.
                this.CurrentItems.CurrentItem.FertiPlotDescription.IsComputeNeeded = true;
                // The calculation runs locally only in stand-alone configuration and only when no
                // FertiComputeReentrancy scope blocks it.
                if (GetCurrentConfigurationType() == ConfigurationType.Stand_alone && FertiComputeReentrancy.CanCompute)
                {
                    // The using block disposes the reentrancy scope when the calculation finishes,
                    // even if it throws.
                    using (var computeReentrancy = new FertiComputeReentrancy())
                    {
                        CalcAndSaveAndUpdate(false, this.CurrentItems.CurrentItem.UpdatingEntity, PVPlotKinds.None);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the current item as needing an action compute. It also replaces any existing
        /// actions with an empty collection and flags them for reload, so stale actions are not
        /// shown. When Actions is null, only the flag is set.
        /// </summary>
        private void ActionComputeRequest()
        {
            FertiPlotView currentItem = this.CurrentItems.CurrentItem;
            currentItem.BeginEdit();
            currentItem.FertiPlotDescription.BeginEdit();
            currentItem.FertiPlotDescription.IsActionComputeNeeded = true;
            if (currentItem.Actions != null)
            {
                currentItem.Actions.BeginEdit();
                currentItem.Actions.SetValues(new ActionCollection(), false);
                currentItem.ActionsReloadNeeded = true;
            }
        }

        /// <summary>
        /// The order matters here. GroupedFertiPlots is stored before UpdateCropDataRightType reads
        /// it, and GroupedInputState is included before both rights updates run. The combined plot
        /// is loaded and made current before the lookups are initialised.
        /// </summary>
        public void InitializeGroupedInput(FertiPlotCollection groupedFertiPlots, Lanlavik.PV.Common.Advice.Advice advice)
        {
            // Sauvegarde le conseil en cours pour gérer l'affichage et le verrouillage des zones correspondantes
            CurrentAdvice = advice;
            this.GroupedFertiPlots = groupedFertiPlots;

            // FertilizingRule builds one plot from the whole group, and that single plot becomes
            // the only entity edited by the form.
            FertiPlotCollection collection = new FertiPlotCollection { FertilizingRule.InitializeGroupedFertiPlot(groupedFertiPlots) };
            this.CurrentEntities.LoadFrom(collection);
            this.CurrentItems.MoveCurrentToFirst();
            // From this point, Compute and IsIrrigatedPreviousProperty_Changed return without
            // doing anything.
            this.States.Include(CommonStates.GroupedInputState);

            // Lookups are initialised from the grouped plots, not from the combined plot, and
            // their result is checked right away.
            BusinessResult result = InitializeFertiLookups(groupedFertiPlots);
            CheckBusinessResult(result);

            // Mise à jour des droits pour la Donnée Culture
            UpdateCropDataRightType();

            // Mise à jour de l'invalidité des onglets de données
            UpdateDataAllTabsExceptWeatherRightType();
        }

        /// <summary>
        /// Builds a map from CityId to City with one lookup per distinct id. For example, three
        /// plots with city ids A, A and B lead to two GetCity calls and two entries. Results are
        /// merged and checked once after the loop, and a null collection returns an empty
        /// dictionary.
        /// </summary>
        private Dictionary<string, City> GetCityDictionary(FertiPlotCollection fertiPlots)
        {
            Dictionary<string, City> dico = new Dictionary<string, City>();
            if (fertiPlots != null)
            {
                BusinessResult businessResult = new BusinessResult();
                LocationFilter locationFilter = new LocationFilter();
                foreach (FertiPlot item in fertiPlots)
                {
                    if (!dico.ContainsKey(item.FertiPlotDescription.CityId))
                    {
                        // The same filter object is reused, with its CityId overwritten before
                        // each lookup.
                        locationFilter.CityId = item.FertiPlotDescription.CityId;
                        BusinessResult result;
                        City city = LocationDataProvider.GetCity(locationFilter, out result);
                        businessResult.Merge(result);
                        dico.Add(item.FertiPlotDescription.CityId, city);
                    }
                }
                CheckBusinessResult(businessResult);
            }
            return dico;
        }

        /// <summary>
        /// Maj des droits pour la Donnée Culture
        /// </summary>
        private void UpdateCropDataRightType()
        {
            // On cherche si les croqui en entrée groupée disposent de cultures identiques
            if (States.IsActive(CommonStates.GroupedInputState)
                && FertiMethodRule.CheckIfSameMethod(GroupedFertiPlots)
                && !FertilizingRule.CheckIfSameCrop(GroupedFertiPlots))
            {
                // The crop data becomes invalid and read-only only in grouped input when every
                // plot shares the same method but the crops differ. For example, two plots with
                // the same method and different crops give InvalidateReadOnly, while the same case
                // outside grouped input gives Full.
                CropDataRightType = RightType.InvalidateReadOnly;
            }
            else
            {
                CropDataRightType = RightType.Full;
            }
        }
    }
}
