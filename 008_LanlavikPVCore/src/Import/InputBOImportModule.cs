/*
 * Supports editing of import definitions. The constructor sets length and range limits on view
 * properties, then attaches handlers for saving, command checks, deletion, default values,
 * validation, selection changes, property changes and footer notifications. The handlers and
 * helpers here toggle the FTP and SFTP planification controls, refresh the required and naming
 * flags of import variables from a PV variable lookup, decide whether a tab selection must move,
 * and recompute the associated concept of the current import. Most of them read
 * CurrentItems.CurrentItem and its current ImportConcepts entry, so both must be set before they
 * run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Document;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using LookupIEVariable = Lanlavik.PV.Common.Import.LookupIEVariable;
using TargetFooterNotifierEventArgs = Lanlavik.PV.Core.List.TargetFooterNotifierEventArgs;

namespace Lanlavik.PV.Core.Import
{
    public partial class InputBOImportModule : PVModule<ImportParameters, ImportParametersView>
    {
        /// <summary>
        /// Holds the FTP planification control's visibility. It is paired with the SFTP field
        /// below, and TransportKindIdProperty_Changed always sets the two to opposite values.
        /// </summary>
        private Visibility _fTPPlanificationControlVisibility;

        private Visibility _sFTPPlanificationControlVisibility;

        public InputBOImportModule()
            : base(UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable)
        {
            // These limits are set on the view property descriptors when the module is built,
            // before any item is edited.
            ImportParametersView.NameProperty.MaxLength = 35;
            ImportParametersView.CommentProperty.MaxLength = 500;
            FileTransportParametersView.FileNameProperty.MaxLength = 200;
            FileTransportParametersView.FilePathProperty.MaxLength = 200;
            // The port is bounded to the full 0 to 65535 TCP range.
            FTPTransportParametersView.PortProperty.MaxValue = 65535;
            FTPTransportParametersView.PortProperty.MinValue = 0;
            FTPTransportParametersView.ServerAdressProperty.MaxLength = 253;
            FTPTransportParametersView.LoginProperty.MaxLength = 200;
            FTPTransportParametersView.PasswordProperty.MaxLength = 200;
            // This applies the same 0 to 65535 bound to the SFTP port as to the FTP port.
            SFTPTransportParametersView.PortProperty.MaxValue = 65535;
            SFTPTransportParametersView.PortProperty.MinValue = 0;
            SFTPTransportParametersView.HostProperty.MaxLength = 253;
            SFTPTransportParametersView.LoginProperty.MaxLength = 200;
            SFTPTransportParametersView.PasswordProperty.MaxLength = 200;
            IESettingsView.RecipientLogErrorProperty.MaxLength = 500;
            IESettingsView.RecipientLogSuccessProperty.MaxLength = 500;
            ImportVariableView.ColumnNameProperty.MaxLength = 40;

            // Handlers are attached once, in the constructor. LookupInitializeEvents is called
            // only after all of them are registered.
            Manager.SaveExecuted += Manager_SaveExecuted;
            Manager.PreviewCommandCanExecute += Manager_PreviewCommandCanExecute;
            CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
            ImportParametersView.ImportParametersViewInstance.SetDefaultValues += ImportParametersViewInstance_SetDefaultValues;
            ImportVariableView.ImportVariableViewInstance.SetDefaultValues += ImportVariableViewInstance_SetDefaultValues;
            ImportParametersView.ImportParametersViewInstance.Validating += ImportParametersViewInstance_Validating;
            CurrentItemsProperty.CurrentItemChange += CurrentItemsProperty_CurrentItemChange;
            
            ImportParametersView.FormatIdProperty.Changed += FormatIdProperty_Changed;
            ImportConceptView.ConceptIdProperty.Changing += ConceptIdProperty_Changing;
            ImportConceptView.ConceptIdProperty.Changed += ConceptIdProperty_Changed;
            ImportConceptView.ConceptKeyIdProperty.Changed += ConceptKeyIdProperty_Changed;
            ImportVariableView.VariableConceptIdProperty.Changed += VariableConceptIdProperty_Changed;
            ImportVariableView.IsAssociatedProperty.Changed += IsAssociatedProperty_Changed;
            InstanceFor<UINotifier<CropFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notified += CropFooter_Notified;
            InstanceFor<UINotifier<SupplyFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.SupplyFooterNotifierDescription).Notified += SupplyFooter_Notified;
            InstanceFor<UINotifier<OperationFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.OperationFooterNotifierDescription).Notified += OperationFooter_Notified;
            InstanceFor<UINotifier<TargetFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.TargetFooterNotifierDescription).Notified += TargetFooter_Notified;
            InstanceFor<UINotifier<AnimalCategoryFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.AnimalCategoryFooterNotifierDescription).Notified += AnimalCategoryFooter_Notified;

            ImportVariableView.ImportVariableViewInstance.Delete += ImportVariableViewInstance_Delete;
            IESettingsView.TransportKindIdProperty.Changed += TransportKindIdProperty_Changed;
            LookupInitializeEvents();
        }

        #region Events

        internal bool IsSavMode;
        /// <summary>
        /// A null transport kind leaves both visibilities as they were. The value 2 shows the FTP
        /// control. Any other value, for example 3, shows the SFTP control and hides the FTP one.
        /// </summary>
        private void TransportKindIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<IESettings, IESettingsView, int?> e)
        {
            if (e.CurrentValue.HasValue == true)
            {
                if (e.CurrentValue.Value == 2)
                {
                    FTPPlanificationControlVisibility = Visibility.Visible;
                    SFTPPlanificationControlVisibility = Visibility.Collapsed;
                }
                else
                {
                    FTPPlanificationControlVisibility = Visibility.Collapsed;
                    SFTPPlanificationControlVisibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Filters by the current concept's Concept, cast to int, and by its ConceptKeyId. It asks
        /// for complete loading of PV data. If there is no current import or no current concept,
        /// the reads fail.
        /// </summary>
        private List<LookupIEVariable> LoadLookupVariables()
        {
            LookupIEVariableFilter filter = new LookupIEVariableFilter();
            filter.ConceptId = (int)CurrentItems.CurrentItem.ImportConcepts.CurrentItem.Concept;
            filter.ConceptKeyId = CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ConceptKeyId;
            filter.LoadingLevel = LoadingLevel.Complete;
            filter.DataKinds = DataKinds.PV;
            return InstanceFor<LookupIEVariableDataProvider>().GetEntities(filter).Value.ToList();
        }

        /// <summary>
        /// Copies IsRequired and IsNaming from the lookup entry that matches the variable. If no
        /// entry matches, each flag gets the default value of its type.
        /// </summary>
        private static void UpdateNamingRequiredVariable(List<LookupIEVariable> variables, ImportVariableView variable)
        {
            variable.BeginEdit();

            // A lookup entry matches when its Id equals VariablePVId and its VariableConceptId
            // equals the variable's Concept cast to int. Both flags use this same test.
            variable.IsRequired = variables.Where(variab => variab.Id == variable.VariablePVId && variab.VariableConceptId == (int)variable.Concept)
                                                                   .Select(item => item.IsRequired)
                                                                   .FirstOrDefault();

            variable.IsNaming = variables.Where(variab => variab.Id == variable.VariablePVId && variab.VariableConceptId == (int)variable.Concept)
                                                                   .Select(item => item.IsNaming)
                                                                   .FirstOrDefault();
        }



        #endregion

        #region Hepers


        /// <summary>
        /// Returns true only when the previously selected tab is one of the four BO tabs and the
        /// new item lacks WriteAndCreate rights on that same tab. Because &amp;&amp; binds tighter
        /// than ||, each tab index is tested together with its own right. For example, if the old
        /// index is BORights and the new item has any right other than WriteAndCreate there, the
        /// result is true. Any other tab index gives false.
        /// </summary>
        private static bool NeedChangeSelectedIndex(int oldCurrentTabControlIndex, ImportParametersView newCurrentItem)
        {
            if (oldCurrentTabControlIndex == (int)ImportParametersTabItemPosition.BOImportedData && newCurrentItem.BOImportedDataTabItemRightType != RightType.WriteAndCreate ||
                oldCurrentTabControlIndex == (int)ImportParametersTabItemPosition.BORights && newCurrentItem.BORightsTabItemRightType != RightType.WriteAndCreate ||
                oldCurrentTabControlIndex == (int)ImportParametersTabItemPosition.BOPlanification && newCurrentItem.BOPlanificationTabItemRightType != RightType.WriteAndCreate ||
                oldCurrentTabControlIndex == (int)ImportParametersTabItemPosition.BOAssociations && newCurrentItem.BOAssociationsTabItemRightType != RightType.WriteAndCreate)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Sets AssociatedConceptId to the id of the first associable concept found, or to 0 when
        /// none is found. InitReco runs on every path.
        /// </summary>
        private void UpdateAssociatedConcept(IEAssociationsView ieAssociation)
        {

            // If the current concept has no variable collection, AssociatedConceptId is reset to 0
            // without any lookup.
            if (CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables != null)
            {
                // Clears cached associable-concept queries so the lookup below reflects the
                // current state of the variables.
                InstanceFor<LookupAssociableConceptDataProvider>().InvalidateAllQueries();

                // Collects the PV ids of variables whose IsAssociated is true. The explicit ==
                // true comparison treats a null flag as false. The HashSet removes duplicate ids.
                HashSet<Guid> variableIdsToLoad = new HashSet<Guid>(CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ImportVariables.Where(importVariable => importVariable.IsAssociated == true)
                                                                                     .Select(importVariable => importVariable.VariablePVId));
                if (variableIdsToLoad.Any())
                {
                    LookupIEVariableFilter lookupIEVariableFilter = new LookupIEVariableFilter()
                    {
                        ConceptId = CurrentItems.CurrentItem.ImportConcepts.CurrentItem.ConceptId
                    };

                    // Loads every lookup variable of the current concept. This filter sets only
                    // ConceptId, unlike LoadLookupVariables, which also sets a key, a loading
                    // level and data kinds.
                    var data = InstanceFor<LookupIEVariableDataProvider>().GetEntities(lookupIEVariableFilter, out BusinessResult result);
                    CheckBusinessResult(result);
                    // idsToLoad holds the concept ids of all loaded variables. idsToDisplay holds
                    // only those belonging to associated variables. For example, if variable A has
                    // concept 3, variable B has concept 5, and only B is associated, then
                    // idsToLoad is {3, 5} and idsToDisplay is {5}.
                    HashSet<int> idsToLoad = new HashSet<int>(data.Select(itemConcept => itemConcept.ConceptId));

                    HashSet<int> idsToDisplay = new HashSet<int>(data.Where(item => variableIdsToLoad.Contains(item.Id))
                                                                     .Select(item => item.ConceptId));

                    LookupAssociableConceptFilter filter = new LookupAssociableConceptFilter()
                    {
                        ImportId = CurrentItems.CurrentItem.Id,
                        IdsToLoad = idsToLoad,
                        IdsToDisplay = idsToDisplay,
                        LoadingLevel = LoadingLevel.FirstConsultation,
                    };

                    BusinessResult<IEnumerable<LookupAssociableConcept>> businessResult = InstanceFor<LookupAssociableConceptDataProvider>().GetEntities(filter);

                    // Any is evaluated only when the result check passes. A failed check or an
                    // empty result both lead to 0.
                    if (CheckBusinessResult(businessResult) && businessResult.Value.Any())
                    {
                        CurrentItems.CurrentItem.AssociatedConceptId = businessResult.Value.First().Id;
                    }
                    else
                    {
                        CurrentItems.CurrentItem.AssociatedConceptId = 0;
                    }
                }
                else
                {
                    CurrentItems.CurrentItem.AssociatedConceptId = 0;
                }
            }
            else
            {
                CurrentItems.CurrentItem.AssociatedConceptId = 0;
            }

            // Runs after AssociatedConceptId has been updated, on every path through the method.
            InitReco(ieAssociation);
        }

        #endregion

    }
}
