/*
 * Handles the editing events of the import-parameters module: it fills defaults for a new import
 * definition and its variables, validates a definition before it is saved, reloads lookup data
 * when the selected definition changes, and keeps recognition associations in step when variables
 * are removed or unassociated. Default setup fetches role rights from the import service, picks a
 * launching user among admin users and makes sure every recognition list exists. Validation clears
 * the module's earlier result, then merges several BORule checks into the event's business result.
 * Deleting a variable and toggling its association both invalidate the associable-concept lookup
 * queries before recognitions are cleared through ClearDeletedReco.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lanlavik.Data;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.Rules;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Third.CompanyLabor;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Third.CompanyLabor;
using Lanlavik.PV.Core.Import;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Contracts.Core.Import;
using Lanlavik.PV.Common.Export;

namespace Lanlavik.PV.Core.Import
{
    public partial class InputBOImportModule : PVModule<ImportParameters, ImportParametersView>
    {
        /// <summary>
        /// Runs when a new import definition is created: rights first, then BORule defaults, the
        /// launching user, the schedule text, and finally the recognition lists.
        /// </summary>
        private void ImportParametersViewInstance_SetDefaultValues(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertySetDefaultValuesEventArgs<ImportParameters, ImportParametersView> e)
        {
            #region Rights
            // Rights are assigned only when the service call succeeds; on failure
            // RoleInstanceRights keeps whatever value it already had.
            var result = ServiceProviderHelper<IInputBOImportService>.Instance.InitializeRoleInstanceRights();
            if (result.IsSuccess)
                e.EntityView.Entity.RoleInstanceRights = result.Value;
            #endregion
            #region View properties
            BORule.InitializeBOImportDefaultValues(e.NewEntity, FunctionManager.Instance.GetFunction("13"));
            LookupCompanyLaborFilter lookupCompanyLaborFilter = new LookupCompanyLaborFilter() { UsersOnly = true };
            BusinessResult businessResult = new BusinessResult();
            // The out business result is not inspected here; a null list just leaves
            // LaunchingThirdId at its default.
            IEnumerable<LookupCompanyLabor> lookups = InstanceFor<LookupCompanyLaborDataProvider>(LookupCompanyLaborDataProvider.ContextDescription).GetEntities(lookupCompanyLaborFilter, out businessResult);
            if (lookups != null)
            {
                // Only admin users can become the launching user, and with several admins the
                // first one in provider order wins; with none, LaunchingThirdId is left unchanged.
                if (lookups.Any(lookupCompanyLabor => lookupCompanyLabor.IsAdmin))
                {
                    lookups = lookups.Where(lookupCompanyLabor => lookupCompanyLabor.IsAdmin);
                    if (lookups.Any())
                        e.NewEntity.IESettings.LaunchingThirdId = lookups.First().Id;
                }
            }

            // The hour is stored as a culture-formatted short time string, e.g. 14:30 becomes
            // "14:30" or "2:30 PM" depending on the current culture.
            e.EntityView.ScheduledImportTime = e.NewEntity.ScheduleTaskSettingHour.ToShortTimeString();
            #endregion

            #region Initialize RecoDatas
            // The chained assignment stores one new IEAssociations on the entity and in the local
            // variable, so the list fixes below land on the entity.
            IEAssociations ieAssociations = e.EntityView.Entity.IEAssociations;
            if (ieAssociations == null)
                ieAssociations = e.EntityView.Entity.IEAssociations = new IEAssociations();
            // IsNullOrEmpty also replaces an existing empty list with a fresh one, while non-empty
            // lists are kept; afterwards none of the recognition lists is null.
            if (ieAssociations.RecoCrops.IsNullOrEmpty())
                ieAssociations.RecoCrops = new List<CropRecognition>();
            if (ieAssociations.RecoDestructionModes.IsNullOrEmpty())
                ieAssociations.RecoDestructionModes = new List<DestructionModeRecognition>();
            if (ieAssociations.RecoFarmingKinds.IsNullOrEmpty())
                ieAssociations.RecoFarmingKinds = new List<FarmingKindRecognition>();
            if (ieAssociations.RecoFarmLaborKind.IsNullOrEmpty())
                ieAssociations.RecoFarmLaborKind = new List<FarmLaborKindRecognition>();
            if (ieAssociations.RecoJuridicalStatus.IsNullOrEmpty())
                ieAssociations.RecoJuridicalStatus = new List<JuridicalStatusRecognition>();
            if (ieAssociations.RecoOperations.IsNullOrEmpty())
                ieAssociations.RecoOperations = new List<OperationRecognition>();
            if (ieAssociations.RecoResidues.IsNullOrEmpty())
                ieAssociations.RecoResidues = new List<ResidueRecognition>();
            if (ieAssociations.RecoSupplies.IsNullOrEmpty())
                ieAssociations.RecoSupplies = new List<SupplyRecognition>();
            if (ieAssociations.RecoTargets.IsNullOrEmpty())
                ieAssociations.RecoTargets = new List<TargetRecognition>();
            if (ieAssociations.RecoUnits.IsNullOrEmpty())
                ieAssociations.RecoUnits = new List<UnitRecognition>();
            if (ieAssociations.RecoAnimalCategories.IsNullOrEmpty())
                ieAssociations.RecoAnimalCategories = new List<AnimalCategoryRecognition>();
            #endregion
        }

        /// <summary>
        /// Numbers a new variable from the size of the current concept's variable list: a count of
        /// 3 gives column 2, while a count of 0 or 1 gives column 0.
        /// </summary>
        private void ImportVariableViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<ImportVariable, ImportVariableView> e)
        {
            var count = CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.Count;
            if (count > 1)
                e.NewEntity.ColumnNumber = count - 1;
            else
                e.NewEntity.ColumnNumber = 0;
        }

        private void ImportParametersViewInstance_Validating(object sender, Lanlavik.Windows.Data.PropertyDescription.EntityInstancePropertyValidatingEventArgs<ImportParameters, ImportParametersView> e)
        {
            // Clears the module's previous business result so messages from an earlier validation
            // do not mix with this run's results.
            ClearBusinessResult();
            #region Field Validation
            var businessResult = BORule.CheckRequiredFieldsBOImportDescription(e.EntityView.UpdatingEntity);
            e.BusinessResult.Merge(businessResult);

            var businessResult2 = BORule.CheckRequiredFieldsBOImportAssociation(e.EntityView.UpdatingEntity);
            e.BusinessResult.Merge(businessResult2);

            // A null IsAutoLaunch counts as false, so planning fields are required only when
            // auto-launch is explicitly on.
            if (e.EntityView.IsAutoLaunch.GetValueOrDefault())
            {
                var businessResult3 = BORule.CheckRequiredFieldsBOImportPlanification(e.EntityView.UpdatingEntity);
                e.BusinessResult.Merge(businessResult3);
            }

            // Variable enrichment and the pivot data check run only when at least one concept
            // exists, and only the first concept's variables are enriched.
            if (e.EntityView.UpdatingEntity.ImportConcepts != null && e.EntityView.UpdatingEntity.ImportConcepts.Any())
            {

                #region Load additional properties
                foreach (ImportVariable importVariable in e.EntityView.UpdatingEntity.ImportConcepts[0].ImportVariables)
                {
                    // A variable is enriched only when it has both a non-empty PV id and a concept
                    // id; a null lookup leaves TypeKind and NeedsUnit unchanged.
                    if (!importVariable.VariablePVId.IsNullOrEmpty() && importVariable.VariableConceptId != null)
                    {
                        LookupIEVariable lookupIEVariable = InstanceFor<LookupIEVariableDataProvider>(LookupIEVariableDataProvider.ContextDescription).GetEntity(importVariable.VariableConceptId);

                        if (lookupIEVariable != null)
                        {
                            // These values are written onto UpdatingEntity before
                            // CheckRequiredFieldsBOImportDatas receives the same entity below.
                            importVariable.TypeKind = lookupIEVariable.TypeKind;
                            importVariable.NeedsUnit = lookupIEVariable.NeedsUnit;
                        }
                    }
                }
                #endregion

                #region check pivot column (= Pivot Data)
                bool isAdmin = false;
                // Users of the Lanlavik domain are checked as administrators by the pivot data
                // rule; everyone else gets the stricter non-admin check.
                if (PVContextManager.AuthenticatedUser.Domain.Id == PVContextManager.GetLanlavikDomain())
                {
                    isAdmin = true;
                }
                var businessResult5 = BORule.CheckRequiredFieldsBOImportDatas(e.EntityView.UpdatingEntity, isAdmin);
                e.BusinessResult.Merge(businessResult5);
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Invalidating the associable-concept queries makes that lookup reload; recognitions are
        /// cleared only when IsAssociated is true, and a null or false value leaves the
        /// associations untouched.
        /// </summary>
        private void ImportVariableViewInstance_Delete(object sender, EntityInstancePropertyBaseEventArgs<ImportVariable, ImportVariableView> e)
        {
            InstanceFor<LookupAssociableConceptDataProvider>(LookupAssociableConceptDataProvider.ContextDescription).InvalidateAllQueries();
            var ieAssociations = CurrentItems.CurrentItem.IEAssociations;
            if (e.EntityView.IsAssociated.HasValue)
            {
                if (e.EntityView.IsAssociated.Value)
                {
                    ClearDeletedReco(ieAssociations, e.EntityView);
                }
            }
        }
        #region CurrentItemsProperty Events
        private void CurrentItemsProperty_CurrentItemChange(object sender, Lanlavik.Windows.Data.PropertyDescription.CurrentItemChangeEventArgs<ImportParametersView> e)
        {
            // When the selection becomes null nothing is reloaded and the visibilities keep their
            // previous values.
            if (e.NewCurrentItem != null)
            {
                LoadAssociableConcept(e.NewCurrentItem);

                // Both lookup providers are cleared before reloading so entries from the
                // previously selected definition do not remain.
                InstanceFor<LookupConceptKeyDataProvider>(LookupConceptKeyDataProvider.ContextDescription).Clear();
                InstanceFor<LookupIEVariableDataProvider>(LookupIEVariableDataProvider.ContextDescription).Clear();

                // Lookups load only when there are concepts and the current concept is not
                // Concept.Noone.
                if (!e.NewCurrentItem.ImportConcepts.IsNullOrEmpty() && e.NewCurrentItem.ImportConcepts.Any() && e.NewCurrentItem.ImportConcepts.CurrentItem.Concept != Concept.Noone)
                {
                    #region Load Lookups

                    var conceptKeyIdsToLoad = new HashSet<Guid>();
                    var unitIdsToLoad = new HashSet<Guid>();

                    // The set removes duplicates, e.g. concepts with key ids A, A and B load just
                    // {A, B}.
                    conceptKeyIdsToLoad.UnionWith(e.NewCurrentItem.ImportConcepts.Where(importConcept => !conceptKeyIdsToLoad.Contains(importConcept.ConceptKeyId)).Select(importConcept => importConcept.ConceptKeyId));
                    var lookupConceptKeyFilter = new LookupConceptKeyFilter
                    {
                        LoadingLevel = LoadingLevel.NaturalKeyAndOtherProperties,
                        IdsToLoad = conceptKeyIdsToLoad
                    };

                    BusinessResult businessResult;
                    // The returned list is not kept here; only its business result is checked.
                    InstanceFor<LookupConceptKeyDataProvider>(LookupConceptKeyDataProvider.ContextDescription).GetEntities(lookupConceptKeyFilter, out businessResult);
                    CheckBusinessResult(businessResult);

                    CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Refresh();

                    foreach (var importConcept in e.NewCurrentItem.ImportConcepts)
                    {
                        if (importConcept.ImportVariables != null && importConcept.ImportVariables.Any())
                        {
                            unitIdsToLoad.UnionWith(importConcept.ImportVariables.Where(importVariable => importVariable.UnitId.HasValue && !unitIdsToLoad.Contains(importVariable.UnitId.Value)).Select(importVariable => importVariable.UnitId.Value));
                        }
                    }
                    // The filter is built from the module's current item and the current concept
                    // of its concept list.
                    var lookupIEVariableFilter = new LookupIEVariableFilter()
                    {
                        IEId = CurrentItems.CurrentItem.Id,
                        ConceptId = CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ConceptId
                    };

                    // Variable lookups load only when IsSpecific is explicitly false; a null or
                    // true value skips them.
                    if (e.NewCurrentItem.IsSpecific.HasValue)
                    {
                        if (!e.NewCurrentItem.IsSpecific.Value)
                        {
                            BusinessResult businessResult2;
                            InstanceFor<LookupIEVariableDataProvider>(LookupIEVariableDataProvider.ContextDescription).GetEntities(lookupIEVariableFilter, out businessResult2);
                            CheckBusinessResult(businessResult2);
                        }
                    }
                    #endregion
                }

                // The tab index is reset only when switching from another item, not on the first
                // selection where OldCurrentItem is null.
                if (e.OldCurrentItem != null && NeedChangeSelectedIndex(CurrentTabControlIndex, e.NewCurrentItem))
                {
                        CurrentTabControlIndex = 0;
                }
                #region Settings
                // Planning visibility changes only when settings exist and a transport kind is
                // set.
                if (e.NewCurrentItem.IESettings != null)
                {
                    if (e.NewCurrentItem.IESettings.TransportKindId.HasValue)
                    {
                        SetPlanificationControlVisibilityFromTransportKind(e);
                    }
                }
                
                #endregion
            }
        }

        /// <summary>
        /// Shows the FTP or SFTP planning control for the transport kind; any other kind shows SFTP
        /// and rewrites the kind to SFTP inside BeginEdit, which leaves the settings in an edit
        /// state.
        /// </summary>
        private void SetPlanificationControlVisibilityFromTransportKind(CurrentItemChangeEventArgs<ImportParametersView> e)
        {
            switch(e.NewCurrentItem.IESettings.TransportKindId.Value)
            {
                case (int)TransportKind.FTP:
                    FTPPlanificationControlVisibility = Visibility.Visible;
                    SFTPPlanificationControlVisibility = Visibility.Collapsed;
                    break;
                case (int)TransportKind.SFTP:
                    FTPPlanificationControlVisibility = Visibility.Collapsed;
                    SFTPPlanificationControlVisibility = Visibility.Visible;
                    break;
                default:
                    FTPPlanificationControlVisibility = Visibility.Collapsed;
                    SFTPPlanificationControlVisibility = Visibility.Visible;
                    e.NewCurrentItem.IESettings.BeginEdit();
                    e.NewCurrentItem.IESettings.TransportKindId = (int)TransportKind.SFTP;
                    break;
            }
        }

        /// <summary>
        /// The message is left unset when nothing is selected.
        /// </summary>
        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<ImportParametersView> e)
        {

            #region Delete items message specific
            if (CurrentItems != null && CurrentItems.SelectedItems != null && CurrentItems.SelectedItems.Count > 0)
            {
                // A null category becomes 0 through GetValueOrDefault and is then compared with
                // Client; any selected item that is not Client switches to the system-definition
                // message, e.g. two Client items give GetDeleteRequestMessage(false).
                var descrSystem = CurrentItems.SelectedItems.FirstOrDefault(item => item.CategoryId.GetValueOrDefault() != (int)ImportCategory.Client);
                if (descrSystem != null)
                {
                    e.Message = new BOImportDeleteManager(this).GetDeleteRequestMessage(true);
                }
                else
                {
                    e.Message = new BOImportDeleteManager(this).GetDeleteRequestMessage(false);
                }
            }
            #endregion
        }
        #endregion
        #region Association 
        /// <summary>
        /// Recognitions are cleared only when the new value is false, while UpdateAssociatedConcept
        /// runs for every value, including true and null.
        /// </summary>
        private void IsAssociatedProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<ImportVariable, ImportVariableView, bool?> e)
        {
            #region LookupAssociable invalidation
            InstanceFor<LookupAssociableConceptDataProvider>(LookupAssociableConceptDataProvider.ContextDescription).InvalidateAllQueries();
            #endregion
            IEAssociationsView ieAssociationsView = CurrentItems.CurrentItem.IEAssociations;
            if (e.CurrentValue.HasValue)
            {
                if (!e.CurrentValue.Value)
                {
                    ClearDeletedReco(ieAssociationsView, e.EntityView);
                }
            }
            UpdateAssociatedConcept(ieAssociationsView);

        }
        #endregion

    }
}
