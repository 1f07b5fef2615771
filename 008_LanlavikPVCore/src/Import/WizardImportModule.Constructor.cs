/*
 * Part of the import wizard module. The constructor wires the module to an import channel, copies
 * the active sheet's settings, fetches the current import parameters and attaches the wait manager
 * that runs the import treatment. DataChoiceDisplay and FileChoiceDisplay prepare the current
 * parameters for the data-choice and file-choice steps. FileChoiceDisplay also loads the
 * farm-level import defaults into _importDefaultSettings, which the file dialog command reuses or
 * loads itself if they are still null. Commands browse for the import file, print the import
 * report and blank plot recognitions marked as imported. Footer notifier handlers let list footers
 * read and set the recognitions currently being edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Documents;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Import.WizardImport;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using Lanlavik.PV.Core.Third;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Wizard;
using TargetFooterNotifierEventArgs = Lanlavik.PV.Core.List.TargetFooterNotifierEventArgs;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Equipment;
using Lanlavik.Progiciel.Windows;

namespace Lanlavik.PV.Core.Import
{
    public partial class WizardImportModule : UIItemModule<ImportParameters, ImportParametersView>
    {
        #region ProceduresImbriquees

        /// <summary>
        /// Prepares the data-choice step. It sets the islet kind to Deleted, then, for every import
        /// concept except StatsProject, opens an edit and turns off save-only-trace. StatsProject
        /// entries are left untouched. The cast to OwnedEditableObjectBase reaches BeginEdit, so
        /// each change is made inside an open edit.
        /// </summary>
        private void DataChoiceDisplay()
        {
            base.CurrentItem.IESettings.IsIsletKind = PVIsletKinds.Deleted;

            for (int i = 0; i < base.CurrentItem.ImportConcepts.Count; i++)
            {
                if (base.CurrentItem.ImportConcepts[i].Concept != Concept.StatsProject)
                {
                    ((OwnedEditableObjectBase)base.CurrentItem.ImportConcepts[i]).BeginEdit();
                    base.CurrentItem.ImportConcepts[i].IsSaveOnlyTrace = new bool?(false);
                }
            }
        }

        /// <summary>
        /// Prepares the file-choice step. It loads every import format registered for ConceptId
        /// and, only when that load succeeds, picks a default import for an item with no Id, or
        /// resolves the import name for an item that already has one.
        /// </summary>
        private void FileChoiceDisplay()
        {

            LookupImportFilter lookupImportFilter = new LookupImportFilter();
            lookupImportFilter.ConceptId = this.ConceptId;
            lookupImportFilter.LoadingLevel = LoadingLevel.All;
            BusinessResult businessResult;
            IEnumerable<LookupImport> entities = base.InstanceFor<LookupImportDataProvider>(LookupImportDataProvider.ContextDescription).GetEntities(lookupImportFilter, out businessResult);
            if (businessResult.IsSuccess && entities != null)
            {
                // These defaults are stored on the module, so the file dialog command can reuse
                // them instead of loading them again.
                this._importDefaultSettings = (ServiceProviderHelper<ISettingsService>.Instance.LoadIEConceptSettings(PVContextLevel.Farm, this.ConceptId)).Value;
                if (base.CurrentItem.Id.IsNullOrEmpty())
                {
                    // Guid.Empty marks that no candidate was found. For example, an empty
                    // LastLaunchId and formats [A, B] give Id = A. An empty format list leaves the
                    // marker unchanged, so Id is not touched.
                    Guid empty = Guid.Empty;
                    if (!this._importDefaultSettings.LastLaunchId.IsNullOrEmpty())
                    {
                        // BeginEdit comes before the assignment, so the change of Id is made
                        // inside an open edit on the item.
                        base.CurrentItem.BeginEdit();
                        base.CurrentItem.Id = this._importDefaultSettings.LastLaunchId;
                    }
                    else
                    {
                        if (entities.Any<LookupImport>())
                        {
                            empty = entities.First<LookupImport>().Id;
                        }
                        if (empty != Guid.Empty)
                        {
                            base.CurrentItem.BeginEdit();
                            base.CurrentItem.Id = empty;
                        }
                    }
                }
                else if (string.IsNullOrEmpty(this._importName))
                {
                    // Runs only while _importName is empty, so the name is looked up once per
                    // module. An Id that matches no loaded format leaves the name empty, and the
                    // lookup runs again next time.
                    LookupImport lookupImport = entities.FirstOrDefault((LookupImport import) => import.Id == base.CurrentItem.Id);
                    if (lookupImport != null)
                    {
                        _importName = lookupImport.Name;
                    }
                }
            }
            // Runs whether or not the load succeeded, so a failure reaches the business result
            // handling even though the selection steps above were skipped.
            base.CheckBusinessResult(businessResult);
        }

        #endregion

        #region EvenementsPublics

        public event EventHandler<EventArgs> NeedWizardStart;
        #endregion

        #region ProprietesPubliquesDependance

        public ViewCommand ShowDialogCommand
        {
            get
            {
                return base.GetValue(WizardImportModule.ShowDialogCommandProperty);
            }
        }

        /// <summary>
        /// Lets the user pick the import file. The current Id must match an import format,
        /// otherwise no dialog opens. The filter pairs the format name with its extension: a name
        /// "Text files" with extension "csv" gives "Text files|*.csv".
        /// </summary>
        private static void ShowDialogCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<WizardImportModule> e)
        {
            string filter = string.Empty;
            LookupImport entity = e.EntityView.InstanceFor<LookupImportDataProvider>(LookupImportDataProvider.ContextDescription).GetEntity(e.EntityView.CurrentItem.Id);
            if (entity == null)
            {
                return;
            }
            filter = entity.FormatName + "|*." + entity.Extension;
            string filePath = string.Empty;
            // With no file chosen yet, the dialog starts in the default import folder. The
            // settings are loaded here if FileChoiceDisplay has not already loaded them.
            if (string.IsNullOrEmpty(e.EntityView.CurrentItem.IESettings.FileTransportParameters.FilePath))
            {
                if (e.EntityView._importDefaultSettings == null)
                {
                    e.EntityView._importDefaultSettings = (ServiceProviderHelper<ISettingsService>.Instance.LoadIEConceptSettings(PVContextLevel.Farm, e.EntityView.ConceptId)).Value;
                }
                if (e.EntityView._importDefaultSettings != null)
                {
                    filePath = e.EntityView._importDefaultSettings.Path;
                }
                // Directory.Exists is false for a null or empty path as well as for a missing
                // folder, so every such case ends with a null starting folder.
                if (!Directory.Exists(filePath))
                {
                    filePath = null;
                }
            }
            else
            {
                // With a file already chosen, its full path is passed as the dialog's start
                // location.
                filePath = e.EntityView.CurrentItem.IESettings.FileTransportParameters.FilePath;
            }

            System.Windows.Forms.OpenFileDialog openFileDialog = OpenDialogHelper.GetOpenFileDialog(false, filter, filePath);
            // Only a confirmed dialog with a non-empty file name changes the settings. Cancelling
            // keeps the previous path.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(openFileDialog.FileName))
            {
                e.EntityView.CurrentItem.IESettings.FileTransportParameters.BeginEdit();
                e.EntityView.CurrentItem.IESettings.FileTransportParameters.FilePath = openFileDialog.FileName;
            }

        }

        public ViewCommand ReportButtonCommand
        {
            get
            {
                return base.GetValue(WizardImportModule.ReportButtonCommandProperty);
            }
        }

        /// <summary>
        /// Prints the report for the current import. It builds document parameters that select only
        /// the current import Id under the Import report kind, fills the report's header fields,
        /// and launches the Import print document as an export-kind grid task.
        /// </summary>
        private static void ReportButtonCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<WizardImportModule> e)
        {
            BusinessResult businessResult;
            DocumentParametersBase documentParametersBase = new DocumentParametersBase();
            SelectedConceptParameters selectedConceptParameters = new SelectedConceptParameters
            {
                ReportConceptKind = ReportConceptKinds.Import,
                SelectedIds = new List<Guid>
                    {
                        e.EntityView.CurrentItem.Id
                    },
                SortedColumns = null
            };
            documentParametersBase.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            documentParametersBase.SelectedConceptDictionary.Add(selectedConceptParameters.ReportConceptKind, selectedConceptParameters);
            // DataContext stays null, so the report is driven by the selected Ids and unique
            // fields set here.
            documentParametersBase.DataContext = null;
            UniqueFieldsParameters uniqueFieldsParameters = new UniqueFieldsParameters();
            string text = e.EntityView.CurrentItem.IESettings.FileTransportParameters.FilePath;
            // Only the file name is printed: "C:\in\data.csv" gives "data.csv".
            uniqueFieldsParameters.ImportFileName = Path.GetFileName(text);
            // A TextRange spanning ContentStart to ContentEnd yields the plain text of the whole
            // report document, which is printed as the import status.
            uniqueFieldsParameters.ImportStatut = new TextRange(e.EntityView.CurrentItem.ReportDocument.ContentStart, e.EntityView.CurrentItem.ReportDocument.ContentEnd).Text;
            uniqueFieldsParameters.ImportName = e.EntityView.ImportName;
            uniqueFieldsParameters.PageNumberDisplayed = 1;
            Version applicationVersion = ((ApplicationBase)Lanlavik.Progiciel.Windows.Application.Current).ApplicationVersion;
            uniqueFieldsParameters.ApplicationVersion = applicationVersion.Major.ToString(CultureInfo.CurrentCulture) + "." + applicationVersion.Minor.ToString(CultureInfo.CurrentCulture);

            // The SetSystemDateTime flag is set to 1 only when "/R:SetSystemDateTime" appears
            // exactly among the process's command-line arguments. Otherwise it keeps its default.
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            if (commandLineArgs != null)
            {
                string[] array = commandLineArgs;
                for (int i = 0; i < array.Length; i++)
                {
                    string text2 = array[i];
                    if (text2 == "/R:SetSystemDateTime")
                    {
                        uniqueFieldsParameters.SetSystemDateTime = 1;
                    }
                }
            }
            documentParametersBase.UniqueFieldsParameters = uniqueFieldsParameters;
            PrintingTaskPVParameters prm = new PrintingTaskPVParameters();
            // The Import document code is resolved to its key. When that produces violations, no
            // task is launched and OnReportClosed is not called.
            Guid taskPVId = e.EntityView.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).CodeToKey(DocumentCodes.Import.StringValueOf(), out businessResult);
            if (!businessResult.HasViolations())
            {
                string documentName = e.EntityView.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(taskPVId).Name;
                documentParametersBase.DocumentIds = new List<Guid>
                    {
                        taskPVId
                    };
                prm.DocumentParameters = documentParametersBase;
                prm.TaskPVId = taskPVId;
                prm.DocumentName = documentName;
                prm.PrintingKind = PrintingKinds.Export;
                prm.DocumentKind = DocumentKinds.Grid;
                // OnReportClosed runs after ExecuteTaskPV returns, on the module passed as the
                // command sender.
                TaskPVLauncherManager.ExecuteTaskPV(prm.TaskPVId, prm);

                (sender as WizardImportModule).OnReportClosed();

            }
        }
        #endregion

        #region ProceduresPubliquesDependance

        public DelegateCommand ReplaceCreateToEmptyItemCommand
        {
            get
            {
                // Created on first access and cached in the field, so each read returns the same
                // command instance.
                if (_replaceCreateToEmptyItemCommand == null)
                {
                    _replaceCreateToEmptyItemCommand = new DelegateCommand("ReplaceCreateToEmptyItemCommand", typeof(WizardImportModule), ReplaceCreateToEmptyItemCommand_Execute);
                }
                return _replaceCreateToEmptyItemCommand;
            }
        }
        /// <summary>
        /// Ends the pending edit first, then finds plot recognitions whose PlotId equals the Guid
        /// built from RecoImported.Imported's string value. Each match has its PlotId cleared and
        /// its state set to Substituted. SetValueWithoutEdit makes these changes without opening a
        /// new edit on the recognitions.
        /// </summary>
        private void ReplaceCreateToEmptyItemCommand_Execute(object parameter)
        {
            base.EndEdit();
            foreach (PlotRecognitionView current in (from item in CurrentItem.IEAssociations.RecoPlots
                                                     where item.PlotId == (new Guid(RecoImported.Imported.StringValueOf()))
                                                     select item))
            {
                (current as ViewBase<PlotRecognition>).SetValueWithoutEdit(PlotRecognitionView.PlotIdProperty, null);
                (current as ViewBase<PlotRecognition>).SetValueWithoutEdit(RecognitionBaseView<PlotRecognition>.StateProperty, RecognitionState.Substituted);
            }
        }

        public static RightType ReplaceCreateToEmptyItemButtonRightType
        {
            get
            {
                // Modification right on function "4" enables the button. Any other right level
                // gives NoAccess.
                if (FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "4", RightKind.Modification))
                {
                    return RightType.Modification;
                }
                return RightType.NoAccess;
            }
        }

        #endregion

        #region	Constructeurs

        /// <summary>
        /// The order matters. Handlers for the channel's callback, save-level and active-sheet
        /// events are attached before the current entity is read from it. That entity then gets a
        /// fresh IEAssociations. The wait manager's event handlers are attached before associations
        /// are lazily loaded, and the treatment callback is assigned last.
        /// </summary>
        public WizardImportModule(IEVisualCommunication importVisualCommunication, Concept conceptId, DefaultFilterSettings filter, LookupSheet lookupActiveSheet)
        {
            _importVisualCommunication = importVisualCommunication;



            // Without an active sheet the sheet kind, link level, sheet Id and managed geometry
            // list keep their default values.
            if (lookupActiveSheet != null)
            {
                _sheetBusinessKindId = lookupActiveSheet.SheetBusinessKind.Id;
                _levelSaveObjetSecondary = lookupActiveSheet.RightLinkLevel;
                _activeSheetId = lookupActiveSheet.Id;
                // Lists the geometry type of each object business kind on the sheet. Duplicates
                // are kept.
                _sheetGeometryManaged = lookupActiveSheet.SheetBusinessKind.ObjectBusinessKinds.Select(item => item.GeometryType).ToList();
            }

            _importVisualCommunication.IETreatmentCallbackChanged += new EventHandler(ImportVisualCommunication_ImportTreatmentCallbackChanged);
            _importVisualCommunication.NeedSaveLevelSecondaryObject += new EventHandler<NeedSaveLevelSecondaryObjectEventArgs>(ImportVisualCommunication_NeedSaveLevelSecondaryObject);
            _importVisualCommunication.NeedActiveSheetId += new EventHandler<NeedActiveSheetIdEventArgs>(ImportVisualCommunication_NeedActiveSheetId);

            _defaultFilter = filter;
            ConceptId = conceptId;
            WizardFormTitle = ApplicationResources.Instance.GetString("Core.Import.WizardImportForm.FormTitle");

            InitWizardManager();
            InitLookup();
            InitListFooters();
            InitiPropertyChanged();

            if (_importVisualCommunication != null)
            {
                _importVisualCommunication.NeedWizardStart += ImportVisualCommunication_NeedWizardStart;
                _importVisualCommunication.NeedDisplayStep += ImportVisualCommunication_NeedDisplayStep;

                this.CurrentEntity = _importVisualCommunication.GetImportParameters();

                CurrentEntity.IEAssociations = new IEAssociations();
            }
            WizardWaitManager = new WizardWaitManager();
            WizardWaitManager.TreatmentFinished += new EventHandler<EventArgs>(this.WizardWaitManager_TreatmentFinished);
            WizardWaitManager.IsCancelledChanged += new EventHandler<EventArgs>(this.WizardWaitManager_IsCancelledChanged);

            IEAssociationLazyLoading();

            WizardWaitManager.UniqueTreatmentCallback = this.ImportTreatmentCallback;

        }

        /// <summary>
        /// Prepares the supply lookup. Cached queries are invalidated first, so the load below runs
        /// afresh. A filter passed in e.Params is reused as the same object, so the fields below
        /// are overwritten on the caller's filter. The load is restricted to input supplies for the
        /// default farm groups and harvest year, with soil analysis data at full loading level.
        /// </summary>
        private void Initialize_LookupSupply(object sender, InitializeLookupModuleEventArgs<LookupSupplyFilter> e)
        {
            InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).InvalidateAllQueries();
            LookupSupplyFilter lookupSupplyFilter = new LookupSupplyFilter();
            if (e.Params != null)
            {
                lookupSupplyFilter = e.Params;
            }
            lookupSupplyFilter.SupplyCategories = SupplyCategories.Input;
            lookupSupplyFilter.FarmGroupIds = this._defaultFilter.FarmGroupIds;
            lookupSupplyFilter.CurrentHarvestYearId = this._defaultFilter.HarvestYearId;
            lookupSupplyFilter.IsOpenFromImport = false;
            lookupSupplyFilter.UsedActionOnly = false;
            lookupSupplyFilter.LoadingLevel = LoadingLevel.All;
            lookupSupplyFilter.DataKinds = DataKinds.SoilAnalysis;
            CheckBusinessResult(InstanceFor<LookupSupplyDataProvider>(LookupSupplyDataProvider.Description).GetEntities(lookupSupplyFilter));
        }



        #endregion

        #region MethodesPubliquesDependance
        /// <summary>
        /// Subscribes one handler to each of the eight list-footer notifiers: crop, external third,
        /// supply, operation, target, animal category, equipment and farm labor. This lets each
        /// footer ask the module for permission, context and newly added entities.
        /// </summary>
        private void InitListFooters()
        {
            InstanceFor<UINotifier<CropFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.CropFooterNotifierDescription).Notified += UINotifier_CropNotified;
            InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += UINotifier_ExternalThirdNotified;
            InstanceFor<UINotifier<SupplyFooterNotifierEventArgs>>(SupplyFooterNotifierDescriptions.SupplyFooterNotifierDescription).Notified += UINotifier_SupplyNotified;
            InstanceFor<UINotifier<OperationFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.OperationFooterNotifierDescription).Notified += UINotifier_OperationNotified;
            InstanceFor<UINotifier<TargetFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.TargetFooterNotifierDescription).Notified += UINotifier_TargetNotified;
            InstanceFor<UINotifier<AnimalCategoryFooterNotifierEventArgs>>(ListFooterNotifierDescriptions.AnimalCategoryFooterNotifierDescription).Notified += UINotifier_AnimalCategoryNotified;
            InstanceFor<UINotifier<EquipmentFooterNotifierEventArgs>>(EquipmentFooterNotifierDescriptions.EquipmentFooterNotifierDescription).Notified += UINotifier_EquipmentFooterNotified;
            InstanceFor<UINotifier<FarmLaborFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.FarmLaborFooterNotifierDescription).Notified += UINotifier_FarmLaborNotified;
        }

        /// <summary>
        /// Handles the farm labor footer. A null event or level None is ignored. CanExecute always
        /// allows. OpenFooter passes the farm group of the farm labor recognition being edited and
        /// locks it. OpenAdd links the newly created entity. Other levels do nothing.
        /// </summary>
        private void UINotifier_FarmLaborNotified(object sender, FarmLaborFooterNotifierEventArgs e)
        {
            if (e == null || e.NotifierLevel == FooterNotifierLevel.None)
            {
                return;
            }
            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.CanExecute:
                    e.CanExecute = true;
                    break;
                case FooterNotifierLevel.OpenFooter:
                    e.FarmGroupId = base.CurrentItem.IEAssociations.RecoFarmLabors.CurrentItem.FarmGroupId;
                    e.LockFarmGroup = true;
                    break;
                case FooterNotifierLevel.OpenAdd:
                    AddFarmLabor(e.AddedEntityId);
                    break;
            }
        }

        /// <summary>
        /// Links a newly created farm labor to the current farm labor recognition. The third-party
        /// lookup's queries are invalidated, and the new Id is requested alone at Master level
        /// under the FarmLabor category, with the result only checked for errors. Then BusinessId
        /// is set inside an open edit.
        /// </summary>
        private void AddFarmLabor(Guid farmLaborId)
        {
            InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).InvalidateAllQueries();
            BusinessResult businessResult;
            LookupThirdFilter arg = new LookupThirdFilter
            {
                IdsToLoad = new HashSet<Guid>
                {
                    farmLaborId
                },
                LoadingLevel = LoadingLevel.Master,
                ThirdCategories = ThirdCategories.FarmLabor
            };

            (InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description)).GetEntities(arg, out businessResult);
            CheckBusinessResult(businessResult);

            base.CurrentItem.IEAssociations.RecoFarmLabors.CurrentItem.BeginEdit();
            base.CurrentItem.IEAssociations.RecoFarmLabors.CurrentItem.BusinessId = farmLaborId;
        }


        /// <summary>
        /// Handles the equipment footer. A null event or level None is ignored. CanExecute always
        /// allows. OpenFooter also allows execution, passes the module's default filter and the
        /// farm group of the equipment recognition being edited, and locks that group. OpenAdd
        /// passes the new entity's Id to AddEquipment.
        /// </summary>
        private void UINotifier_EquipmentFooterNotified(object sender, EquipmentFooterNotifierEventArgs e)
        {
            if (e == null || e.NotifierLevel == FooterNotifierLevel.None)
            {
                return;
            }
            switch (e.NotifierLevel)
            {
                case FooterNotifierLevel.CanExecute:
                    e.CanExecute = true;
                    break;
                case FooterNotifierLevel.OpenFooter:
                    e.CanExecute = true;
                    e.DefaultFilter = this._defaultFilter;
                    e.CurrentFarmGroupId = this.CurrentItem.IEAssociations.RecoEquipments.CurrentItem.FarmGroupId;
                    e.LockFarmGroup = true;
                    break;
                case FooterNotifierLevel.OpenAdd:

                    AddEquipment(e.AddedEntityId);

                    break;
            }
        }


        #endregion
    }
}
