/*
 * Fills the import wizard's recognition lists and sets up its lookup filters, and keeps the
 * wizard's step changes in step with `_importVisualCommunication`. Each `LoadingValueOnVisible`
 * handler runs when its list is shown. It pulls the recognitions for one `Concept` from
 * `_importVisualCommunication`, queries the matching lookup provider, and sorts the list by
 * `BusinessId` ascending. The `Initialize` overloads are chosen by filter type and tune the
 * residue, unit, crop and SRS lookups before they load. The remaining handlers react to a crop
 * added from the lookup footer, to the end of a wait treatment and to backward navigation, and
 * each finally forwards control to `_importVisualCommunication`.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.List;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map.Config.SRS;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.Rights;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Import
{
    using LoadingLevel = global::Lanlavik.PV.Common.LoadingLevel;
    partial class WizardImportModule
    {
        #region Private

        /// <summary>
        /// Handles footer notifications from the crop lookup. For `Fitting` it only allows the
        /// action. For `Added` it reloads the new crop by id at referential level and links it to
        /// the crop recognition currently selected.
        /// </summary>
        private void UINotifier_CropNotified(object sender, FooterNotifierEventArgs e)
        {
            if (e != null && e.NotifierLevel != FooterNotifierLevel.Nothing)
            {
                switch (e.NotifierLevel)
                {
                    case FooterNotifierLevel.Fitting:
                        e.CanExecute = true;
                        break;

                    case FooterNotifierLevel.Added:
                        // Invalidation comes before the load below so that earlier query results
                        // cannot stand in for a lookup that now includes the new crop.
                        InstanceFor<LookupCropDataProvider>().InvalidateAllQueries();

                        BusinessResult result;
                        // The set holds just the added entity id, so the filter loads that one
                        // crop, with the same level, kinds and info level used when the crop
                        // recognitions are first shown.
                        var ids = new HashSet<Guid>();
                        ids.Add(e.AddedEntityId);
                        var filter = new LookupCropFilter();
                        filter.IdsToLoad = ids;
                        filter.LoadingLevel = LoadingLevel.Referential;
                        filter.DataKinds = DataKinds.Referential;
                        filter.CropInfoLevels = LookupCropInfoLevels.DisplayUsalGISInfo;
                        InstanceFor<LookupCropDataProvider>().GetEntities(filter, out result);

                        // When there is no recognition list or no selected recognition, the new id
                        // is not stored, but the load result is still passed on below.
                        if (CurrentItem.IEAssociations.RecoCrops != null && CurrentItem.IEAssociations.RecoCrops.CurrentItem != null)
                        {
                            // `BeginEdit` opens an edit on the recognition so the new `BusinessId`
                            // is set inside it, unlike the `SetValueWithoutEdit` calls used
                            // elsewhere in this class.
                            CurrentItem.IEAssociations.RecoCrops.CurrentItem.BeginEdit();
                            CurrentItem.IEAssociations.RecoCrops.CurrentItem.BusinessId = e.AddedEntityId;
                        }

                        // Violations from the reload are raised only after the id has been
                        // assigned.
                        ThrowBusinessResult(result);
                        break;
                }
            }
        }

        private void WizardImportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupParamsEmpty> e)
        {
        }

        /// <summary>
        /// Initialize all reco Residues List when the <see cref="ImportListsView.Residues" /> property is load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecoResiduesProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<IEAssociationsView> e)
        {
            // The list is fetched only while it is null. An empty but non-null list is kept as it
            // is, unlike the unit and crop lists, which are fetched again when empty.
            if (CurrentEntity.IEAssociations.RecoResidues == null)
            {
                // The explicit cast throws if `GetIEAssociation` returns an object of another
                // type. A null return passes through unchanged.
                CurrentEntity.IEAssociations.RecoResidues = (List<ResidueRecognition>)_importVisualCommunication.GetIEAssociation(Concept.RESIDUE);

                BusinessResult result;
                // The residue lookup is queried with a default filter. The `Result` is not
                // inspected here.
                InstanceFor<LookupResiduesDataProvider>().GetEntities(new LookupResiduesFilter(), out result);

                CurrentItem.IEAssociations.RecoResidues.SortDescriptions.Add(new SortDescription(ResidueRecognitionView.BusinessIdProperty.Name, ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// Initialize all reco Residues List when the <see cref="ImportListsView.Residues" /> property is load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WizardImportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupResiduesFilter> e)
        {
            // Residue lookups opened from this module load at the minimal level.
            e.Params.LoadingLevel = LoadingLevel.Minimal;
        }


        /// <summary>
        /// Initialize the <see cref="RecoDestructionModesProperty"/> value when Reco DestructionModes property view is selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecoDestructionModesProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<IEAssociationsView> e)
        {
            // As with residues, the association is fetched once, while null, and then sorted by
            // `BusinessId`.
            if (CurrentEntity.IEAssociations.RecoDestructionModes == null)
            {
                CurrentEntity.IEAssociations.RecoDestructionModes = (List<DestructionModeRecognition>)_importVisualCommunication.GetIEAssociation(Concept.DESTRUCTIONMODE);

                CurrentItem.IEAssociations.RecoDestructionModes.SortDescriptions.Add(new SortDescription(DestructionModeRecognitionView.BusinessIdProperty.Name, ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// Initialize all reco Unit List when the RecoUnits property is load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecoUnitsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<IEAssociationsView> e)
        {
            // Reloads when the list is null or empty; recognitions without a BusinessId are
            // skipped while the ids are collected.
            if (EnumerableHelper.IsNullOrEmpty<UnitRecognition>(CurrentEntity.IEAssociations.RecoUnits))
            {
                // If the association still yields null, the handler stops before collecting ids or
                // adding a sort.
                CurrentEntity.IEAssociations.RecoUnits = (List<UnitRecognition>)_importVisualCommunication.GetIEAssociation(Concept.UNIT);
                if (CurrentEntity.IEAssociations.RecoUnits == null)
                    return;

                var ids = new HashSet<Guid>();
                BusinessResult result;
                foreach (var unitReco in CurrentEntity.IEAssociations.RecoUnits)
                {
                    // Recognitions without a `BusinessId` add nothing, and repeated ids collapse
                    // in the set. For example, ids A, null, A give the set {A}.
                    if (unitReco.BusinessId.HasValue)
                        ids.Add(unitReco.BusinessId.Value);
                }

                var filter = new LookupUnitFilter();
                filter.IdsToLoad = ids;
                // The unit provider is resolved with
                // `LookupUnitDataProvider.ApplicationDescription`, and only the units whose ids
                // were collected are requested.
                InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(filter, out result);

                CurrentItem.IEAssociations.RecoUnits.SortDescriptions.Add(new SortDescription(UnitRecognitionView.BusinessIdProperty.Name, ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// Initialize the unit lookup filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WizardImportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupUnitFilter> e)
        {
            // Unit lookups load fully and are limited to working units that are visible as working
            // units.
            e.Params.LoadingLevel = LoadingLevel.Full;
            e.Params.UnitUsageKinds = UnitUsageKinds.WorkingUnit;
            e.Params.UnitVisibility = UnitVisibilityKind.VisibleWorkingUnit;
        }

        /// <summary>
        /// Initialize all reco Crop List when the <see cref="Croplist.Crops" /> property is load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WizardImportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupCropFilter> e)
        {
            // Settings common to every crop lookup come first. The two branches then differ: a
            // typed search (`FilterParams` present) loads only matching values, while opening the
            // full list loads the minimal level.
            e.Params.CropInfoLevels = LookupCropInfoLevels.DisplayUsalGISInfo;
            e.Params.DisplayAllOnList = false;
            e.Params.IsVisibleDisable = true;

            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FilterValueOnly;
                // The search text is the criteria's string form.
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
                e.Params.DataKinds = DataKinds.Referential;
                e.Params.CanCreateUserDataFromReferential = false;

                // By default a search sees referential crops only and cannot create user data from
                // them. Either the creation right or the add-from-referential right for function
                // "91" widens it to all data kinds and allows that creation.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "91") || FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "91"))
                {
                    e.Params.DataKinds = DataKinds.All;
                    e.Params.CanCreateUserDataFromReferential = true;
                }
            }
            else if (e.CurrentTrigger == InitializeTrigger.DisplayList)
            {
                // The provider is invalidated so the full list is queried afresh rather than from
                // earlier results.
                InstanceFor<LookupCropDataProvider>().Invalidate();
                
                e.Params.LoadingLevel = LoadingLevel.Minimal;
                e.Params.DataKinds = DataKinds.Referential;
            }

            // If neither branch ran, the loading level and data kinds keep their incoming values.
            // In every case the crop already linked to the selected recognition is preselected.
            if (CurrentItem.IEAssociations.RecoCrops.CurrentItem != null && !CurrentItem.IEAssociations.RecoCrops.CurrentItem.BusinessId.IsNullOrEmpty())
                e.Params.SelectedKeys = new HashSet<Guid> { CurrentItem.IEAssociations.RecoCrops.CurrentItem.BusinessId.Value };
        }

        /// <summary>
        /// Initialize all reco Crop List when the <see cref="Croplist.RecoCrops" /> property is load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecoCropsProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<IEAssociationsView> e)
        {
            // Fetches again when the list is null or empty, so an empty result is retried on a
            // later display.
            if (CurrentEntity.IEAssociations.RecoCrops == null || CurrentEntity.IEAssociations.RecoCrops.Count == 0)
            {
                // The cast result may be null or empty. The guard below then skips the lookup, the
                // clean-up and the sort.
                CurrentEntity.IEAssociations.RecoCrops = (List<CropRecognition>)_importVisualCommunication.GetIEAssociation(Concept.CROP);

                if (EnumerableHelper.IsNotNullOrEmpty<CropRecognition>(CurrentEntity.IEAssociations.RecoCrops))
                {
                    // Only recognitions that carry a BusinessId contribute an id to load.
                    var ids = new HashSet<Guid>(CurrentEntity.IEAssociations.RecoCrops.Where(item => item.BusinessId.HasValue).Select(item => item.BusinessId.Value));

                    BusinessResult result;

                    var filter = new LookupCropFilter();
                    filter.IdsToLoad = ids;
                    filter.LoadingLevel = LoadingLevel.Referential;
                    filter.DataKinds = DataKinds.Referential;
                    filter.CropInfoLevels = LookupCropInfoLevels.DisplayUsalGISInfo;
                    filter.DisplayAllOnList = true;      // Keep deleted Crops for import
                    var cropsLookup = InstanceFor<LookupCropDataProvider>().GetEntities(filter, out result);

                    // Crops that come back hidden (`IsVisible` is `No`) lose their link.
                    // `BusinessId` is cleared and the state becomes `NotAssociated`, both without
                    // an edit. For example, a recognition pointing at a hidden crop ends up
                    // unassociated, while one whose id is absent from the lookup result keeps its
                    // id.
                    foreach (var cropReco in CurrentItem.IEAssociations.RecoCrops)
                    {
                        if (cropReco.BusinessId.HasValue && cropsLookup.Any(i => i.Id == cropReco.BusinessId.Value && i.IsVisible == YesNoInteger.No))
                        {
                            cropReco.SetValueWithoutEdit(CropRecognitionView.BusinessIdProperty, null);
                            cropReco.SetValueWithoutEdit(RecognitionBaseView<CropRecognition>.StateProperty, RecognitionState.NotAssociated);
                        }
                    }

                    // The sort is added only when the list has items.
                    CurrentItem.IEAssociations.RecoCrops.SortDescriptions.Add(new SortDescription(CropRecognitionView.BusinessIdProperty.Name, ListSortDirection.Ascending));
                }
            }
        }

        /// <summary>
        /// Initialize geoSrs when LookupGeoCalculationFilterParams .
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WizardImportModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSrsFilter> e)
        {
            // SRS lookups follow the crop pattern. A typed search filters by the criteria text,
            // and the list display loads minimally.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.FilterValueOnly;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.DisplayList)
            {
                e.Params.LoadingLevel = LoadingLevel.Minimal;
            }
            // For every trigger, the country is taken from the converter's `VisualSRSCountryId`
            // through an enum cast, and geo systems are requested.
            e.Params.ManagedCountry = (ManagedCountry)CurrentItem.IEConverter.VisualSRSCountryId;
            e.Params.IsGeoSystemNeeded = true;
        }


        /// <summary>
        /// Copies `ImportTreatmentCallback` into the wait manager whenever the import side signals
        /// a change, if a wait manager exists at that moment.
        /// </summary>
        private void ImportVisualCommunication_ImportTreatmentCallbackChanged(object sender, EventArgs e)
        {
            if (WizardWaitManager != null)
            {
                WizardWaitManager.UniqueTreatmentCallback = ImportTreatmentCallback;
            }
        }

        private void WizardWaitManager_TreatmentFinished(object sender, EventArgs e)
        {
            // Wait for Wizard changing the console page is visible

            if (!WizardWaitManager.IsWaitIndeterminate || WizardWaitManager.IsCanceled)
            {
                // The pause runs only when the wait was determinate or was cancelled. An
                // indeterminate wait that was not cancelled moves to the next step at once.
                System.Windows.Forms.Application.DoEvents(); // To turn off progress bar for import timeout
                Thread.Sleep(500);
            }
            // go to next step page
            _importVisualCommunication.NextStep();
        }


        /// <summary>
        /// After a backward move in the wizard, refreshes local state for the step reached, then
        /// reports that step id to `_importVisualCommunication`. The local updates therefore happen
        /// before the import side is told.
        /// </summary>
        private void WizardManager_AfterPrevious(object sender, EventArgs e)
        {
            if (WizardManager.CurrentStep.Id == FileChoice)
            {
                // Set application form title
                WizardFormTitle = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.FormTitle");
                // The file date is refreshed from disk on return to the file choice step. An empty
                // string means no path or no file, and then the stored date is left unchanged.
                var fileDate = GetLastWriteTimeFile(CurrentItem.IESettings.FileTransportParameters.FilePath);
                if (!String.IsNullOrEmpty(fileDate))
                {
                    CurrentItem.IESettings.FileTransportParameters.BeginEdit();
                    CurrentItem.IESettings.FileTransportParameters.FileDate = fileDate;
                }
            }

            if (WizardManager.CurrentStep.Id == ImportOptions)
            {
                // Returning to the import options reloads and reselects the BellatroCompta
                // accounts, then stops the wait manager.
                SelectAllBellatroComptaAccounts();
                WizardWaitManager.Stop();
            }

            _importVisualCommunication.PreviousStep(WizardManager.CurrentStep.Id.Id);
        }

        /// <summary>
        /// Acts only with the `Modification` right. It replaces the converter's BellatroCompta
        /// parameters without an edit, then selects every account if there are any.
        /// </summary>
        private void SelectAllBellatroComptaAccounts()
        {
            if (BellatroComptaOptionsRightType == RightType.Modification)
            {
                CurrentItem.IEConverter.SetValueWithoutEdit(IEConverterView.BellatroComptaParametersProperty, _importVisualCommunication.GetBellatroComptaParameters());
                if (EnumerableHelper.IsNotNullOrEmpty<AccountView>(CurrentItem.IEConverter.BellatroComptaParameters.Accounts))
                {
                    CurrentItem.IEConverter.BellatroComptaParameters.Accounts.SelectAll();
                }
                
            }
        }
        
        /// <summary>
        /// Returns the lastWriteTime of the file if exists
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string GetLastWriteTimeFile(string filePath)
        {
            // Returns the file's last write time as a short date string in the current culture. It
            // returns an empty string when the path is null or empty or the file does not exist.
            string lastWriteTimeFile = string.Empty;
            if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
            {
                lastWriteTimeFile = new FileInfo(filePath).LastWriteTime.ToShortDateString();
            }
            return lastWriteTimeFile;
        }

        private void RecoJuridicalStatusProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<IEAssociationsView> e)
        {
            // Fetched once while null. The loop below then reads the list with no null or empty
            // check.
            if (CurrentEntity.IEAssociations.RecoJuridicalStatus == null)
            {
                CurrentEntity.IEAssociations.RecoJuridicalStatus = (List<JuridicalStatusRecognition>)_importVisualCommunication.GetIEAssociation(Concept.JURIDICALSTATUS);

                foreach (var item in CurrentItem.IEAssociations.RecoJuridicalStatus)
                {
                    // Each `BusinessId` is reassigned through an `int` cast. `.Value` requires
                    // every recognition here to carry a `BusinessId`.
                    item.BusinessId = (int)item.BusinessId.Value;
                }

                // Juridical statuses are requested at the minimal level. The return value is not
                // kept.
                InstanceFor<LookupJuridicalStatusDataProvider>().GetEntities(new LookupJuridicalStatusFilter { LoadingLevel = LoadingLevel.Minimal });

                CurrentItem.IEAssociations.RecoJuridicalStatus.SortDescriptions.Add(new SortDescription(JuridicalStatusRecognitionView.BusinessIdProperty.Name, ListSortDirection.Ascending));
            }
        }

        /// <summary>
        /// Initialize all reco Laboratory List when the RecoLaboratories property is load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RecoLaboratoriesProperty_LoadingValueOnVisible(object sender, LoadingOnVisibleEventArgs<IEAssociationsView> e)
        {
            // Chooses which laboratories to load from the farm groups in `_defaultFilter`. With
            // one group, it loads that group's laboratories. With several, it loads the
            // laboratories of their company, but only if every group maps to the same company.
            // With no groups, a different-company mix or a failed company lookup, it sets
            // `e.Handled` instead.
            if (CurrentEntity.IEAssociations.RecoLaboratories == null)
            {
                // An empty result is created first so the violation check below is valid even when
                // no query ran.
                BusinessResult<IEnumerable<LookupExternalThird>> reslt = new BusinessResult<IEnumerable<LookupExternalThird>>();
                CurrentEntity.IEAssociations.RecoLaboratories = (List<LaboratoryRecognition>)_importVisualCommunication.GetIEAssociation(Concept.LABORATORY);
                //Se limiter à l'organisation si 1 laboratory
                if (_defaultFilter.FarmGroupIds.Count == 1)
                {
                    reslt = this.InstanceFor<LookupExternalThirdDataProvider>().GetEntities(new LookupExternalThirdFilter { LoadingLevel = LoadingLevel.Minimal, FarmGroupId = _defaultFilter.FarmGroupIds[0], ThirdKinds = ThirdKinds.Laboratory });
                }
                else if (_defaultFilter.FarmGroupIds.Count > 1)
                {
                    // si on sélectionné plusieurs organisations
                    //chargement du laboratory sur la société des organisations si elles sont sur la meme société
                    BusinessResult<Dictionary<Guid, Guid>> resCompanyFromFg = GetFarmGroupsCompanyIds(_defaultFilter.FarmGroupIds);
                    // Example: F1→C1 and F2→C1 give one distinct company, so C1's laboratories are
                    // loaded. F1→C1 and F2→C2 give two, so the event is marked handled.
                    if (!resCompanyFromFg.HasViolations() && resCompanyFromFg.Value != null && resCompanyFromFg.Value.Values.Distinct().Count() == 1)
                    {
                        reslt = this.InstanceFor<LookupExternalThirdDataProvider>().GetEntities(new LookupExternalThirdFilter { LoadingLevel = LoadingLevel.Minimal, CompanyId = resCompanyFromFg.Value.Values.First(), ThirdKinds = ThirdKinds.Laboratory });
                    }
                    else
                    {
                        e.Handled = true;
                    }
                }
                else
                {
                    e.Handled = true;
                }

                // A query that reports violations also marks the event handled.
                if (reslt.HasViolations())
                {
                    e.Handled = true;
                }
                
                // The sort is added whatever branch ran, including when the event was marked
                // handled.
                CurrentItem.IEAssociations.RecoLaboratories.SortDescriptions.Add(new SortDescription(LaboratoryRecognitionView.BusinessIdProperty.Name, ListSortDirection.Ascending));
            }
        }
        #endregion
    }
}
