/*
 * Drives a raster import wizard with three steps: choosing the rasters, importing them and showing
 * a log. The constructor builds an ImportRasterManager from the map engine, the sheet and the
 * connection string of the sheet's data source, then subscribes to the events of the wizard
 * manager, the wait manager and the import manager. The wizard buttons are enabled according to
 * the current step id. Next either starts the import task or asks the import manager for the next
 * step. The import manager then raises StepChanged, which the module maps back to a wizard step,
 * and it also reports progress and business errors. Two view commands choose the raster files
 * through an open-file dialog and preview a printed import report built from the current item.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Windows.Documents;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import.Raster;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Config.SRS;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Wizard;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Config.Sheet;
using Lanlavik.PV.Core.Map.Config.SRS;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Resources;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;
using ProgicielApplication = Lanlavik.Progiciel.Windows.Application;

namespace Lanlavik.PV.Core.Import.Raster
{
    /// <summary>
    /// Ce module correspond à l'interface de l'assistant "Import d'images"
    /// </summary>
    public class WizardImportRasterModule : UIItemModule<ImportRasterParameter, ImportRasterParameterView>
    {
        #region Cste

        /// <summary>
        /// Identifiers of the three wizard steps. StepChanged compares the import manager's step id
        /// to each field's Id, and the Can*Execute handlers compare WizardManager.CurrentStep.Id to
        /// these instances.
        /// </summary>
        public static WizardStepId StepRasterChoiceId = new WizardStepId("RasterChoice");
        public static WizardStepId StepImportId = new WizardStepId("Import");
        public static WizardStepId StepLogId = new WizardStepId("Log");
        #endregion

        #region Fields

        /// <summary>
        /// Le manager associé au module
        /// </summary>
        private ImportRasterManager _importRasterManager;
        #endregion

        #region Properties

        /// <summary>
        /// Le manager de l'assistant
        /// </summary>
        public WizardManager WizardManager { get; set; }

        /// <summary>
        /// Le manager d'attente de l'assistant
        /// </summary>
        public WizardWaitManager WizardWaitManager { get; set; }

        /// <summary>
        /// Le concept associé au module
        /// </summary>
        public Concept ConceptId { get; set; }
        #endregion

        #region Public methods

        #region ReportButtonCommand

        #region Command

        /// <summary>
        /// Cette commande correspond à l'impression du rapport d'images.
        /// </summary>
        public static readonly ViewCommandProperty<WizardImportRasterModule> ReportButtonCommandProperty = new ViewCommandProperty<WizardImportRasterModule>("ReportButtonCommand", ReportButtonCommandProperty_Execute, ReportButtonCommandProperty_CanExecute);
        /// <summary>
        /// Gets the item of entity ViewCommand.
        /// </summary>
        public ViewCommand ReportButtonCommand
        {
            get
            {
                return GetValue(ReportButtonCommandProperty);
            }
        }

        /// <summary>
        /// Indique si ReportButtonCommand peut être exécuté
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Paramétre événement</param>
        private static void ReportButtonCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<WizardImportRasterModule> e)
        {
            WizardImportRasterModule module = sender as WizardImportRasterModule;
            // The report button stays enabled only while the import log does not report
            // ImportCompleted; once that flag is set the command is disabled.
            e.CanExecute = !module._importRasterManager.LogDataRaster.ImportCompleted;
        }

        /// <summary>
        /// Quand ReportButtonCommand est exécuté
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Paramétre événement</param>
        private static void ReportButtonCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<WizardImportRasterModule> e)
        {
            BusinessResult businessResult;

            // Builds the parameters of a report preview restricted to one selected entity, the
            // current item's Id, under the ImportRaster concept kind, with no sort columns and no
            // data context.
            DocumentParametersBase documentParametersBase = new DocumentParametersBase();
            documentParametersBase.UniqueFieldsParameters = new UniqueFieldsParameters();
            SelectedConceptParameters selectedConceptParameters = new SelectedConceptParameters() { ReportConceptKind = ReportConceptKinds.ImportRaster, SelectedIds = new List<Guid>() { e.EntityView.CurrentItem.Id }, SortedColumns = null };
            documentParametersBase.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
            documentParametersBase.SelectedConceptDictionary.Add(ReportConceptKinds.ImportRaster, selectedConceptParameters);
            documentParametersBase.DataContext = null;

            // Values printed in the report header. ImportFileName receives the number of selected
            // files as text, so three files give "3". ImportStatut receives the plain text of the
            // whole ReportDocument, read from ContentStart to ContentEnd. That document is filled
            // by ComputeReportInfos when the log step is reached.
            UniqueFieldsParameters uniqueFieldsParameters = new UniqueFieldsParameters
            {
                IsImportMultiSelectedFiles = 1,
                ImportFileName = e.EntityView.CurrentItem.SelectedFiles.Count.ToString(),
                ImportStatut = new TextRange(e.EntityView.CurrentItem.ReportDocument.ContentStart, e.EntityView.CurrentItem.ReportDocument.ContentEnd).Text,
                ImportName = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.Images"),
            };

            // Gestion du changement de la date sur les rapports
            string[] parameters = Environment.GetCommandLineArgs();
            if (parameters != null)
            {
                foreach (string parameter in parameters)
                {
                    // The comparison is exact and case-sensitive, and only this exact argument
                    // sets the flag. A repeated argument just sets it to 1 again, and without the
                    // argument the flag keeps its default.
                    if (parameter == "/R:SetSystemDateTime")
                    {
                        uniqueFieldsParameters.SetSystemDateTime = 1;
                    }
                }
            }

            Version appVersion = ((ApplicationBase)ProgicielApplication.Current).ApplicationVersion;
            uniqueFieldsParameters.ApplicationVersion = appVersion.Major.ToString(CultureInfo.CurrentCulture) + "." + appVersion.Minor.ToString(CultureInfo.CurrentCulture);
            uniqueFieldsParameters.PageNumberDisplayed = 1;
            documentParametersBase.UniqueFieldsParameters = uniqueFieldsParameters;

            PrintingTaskPVParameters printingTaskPVParameters = new PrintingTaskPVParameters();

            Guid tacheId;
            // Resolves the code of the import reporting document to its Guid through the document
            // lookup. That Guid is used both as the document id and as the task id of the print
            // task.
            tacheId = e.EntityView.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).CodeToKey(EnumHelperPV.StringValueOf(DocumentCodes.DocumentReportingImport), out businessResult);

            // The preview is launched only when the lookup raised no violation. Otherwise the
            // command ends without printing anything.
            if (!businessResult.HasViolations())
            {
                // The document name is read from the same lookup entity that was found by its
                // code.
                string documentName = e.EntityView.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(tacheId).Name;
                documentParametersBase.DocumentIds = new List<Guid>() { tacheId };

                printingTaskPVParameters.DocumentParameters = documentParametersBase;
                printingTaskPVParameters.TaskPVId = tacheId;
                printingTaskPVParameters.DocumentName = documentName;
                printingTaskPVParameters.PrintingKind = PrintingKinds.Preview;
                printingTaskPVParameters.DocumentKind = DocumentKinds.Report;

                // Runs the print task identified by the document Guid as a preview of a report.
                businessResult = TaskPVLauncherManager.ExecuteTaskPV(printingTaskPVParameters.TaskPVId, printingTaskPVParameters);
            }
        }
        #endregion

        #endregion

        #region ShowDialogCommand
        #region Command

        /// <summary>
        /// Cette commande correspond à l'affichage d'une boîte de dialogue.
        /// </summary>
        public static readonly ViewCommandProperty<WizardImportRasterModule> ShowDialogCommandProperty = new ViewCommandProperty<WizardImportRasterModule>("ShowDialogCommand", ShowDialogCommandProperty_Execute);

        /// <summary>
        /// Gets the item of entity ViewCommand.
        /// </summary>
        public ViewCommand ShowDialogCommand
        {
            get
            {
                return GetValue(ShowDialogCommandProperty);
            }
        }

        /// <summary>
        /// Quand ShowDialogCommand est exécuté
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Paramétre événement</param>
        private static void ShowDialogCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<WizardImportRasterModule> e)
        {
            string rasterFilter;
            // Chooses the dialog filter from the selected raster format. Ecw, and any other value
            // such as Ua, falls through to the ECW filter. The JPEG2000 filter accepts six
            // extensions.
            switch (e.EntityView.CurrentItem.RasterSettings.RasterExtension)
            {
                case RasterFileFormat.Jp2:
                    rasterFilter = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.Image") + " JPEG2000|*.jp2;*.j2k;*.jpf;*.jpx;*.jpm;*.mj2";
                    break;
                case RasterFileFormat.Tif:
                    rasterFilter = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.Image") + " TIFF |*.tif";
                    break;
                case RasterFileFormat.Ecw:
                default:
                    rasterFilter = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.Image") + " ECW |*.ecw";
                    break;
            }

            // When no folder has been remembered yet, the dialog opens in the user's Personal
            // (Documents) folder. BeginEdit is called first so that the change is made inside an
            // edit of the settings.
            if (string.IsNullOrEmpty(e.EntityView.CurrentItem.RasterSettings.DirectoryPath))
            {
                e.EntityView.CurrentItem.RasterSettings.BeginEdit();
                e.EntityView.CurrentItem.RasterSettings.DirectoryPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }

            // The starting folder is the remembered DirectoryPath. The name of the format enum
            // value and the filter built above are also passed to the dialog helper.
            System.Windows.Forms.OpenFileDialog openFileDialog = OpenDialogHelper.GetOpenFileDialog(ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.OpenFileDialogTitle"), true, e.EntityView.CurrentItem.RasterSettings.RasterExtension.ToString(), rasterFilter, e.EntityView.CurrentItem.RasterSettings.DirectoryPath, string.Empty);

            // If the dialog is closed without OK, the path, the file list and the remembered
            // folder are all left unchanged.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // A single file shows its full path in normal text. Several files show a localized
                // count in italics, so four files pass "4" to the SelectedImages resource.
                if (openFileDialog.FileNames.Length == 1)
                {
                    e.EntityView.CurrentItem.PathToDisplay = openFileDialog.FileName;
                    e.EntityView.CurrentItem.IsPathToDisplayInItalic = false;
                }
                else
                {
                    e.EntityView.CurrentItem.PathToDisplay = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.SelectedImages", openFileDialog.FileNames.Length.ToString(CultureInfo.CurrentCulture));
                    e.EntityView.CurrentItem.IsPathToDisplayInItalic = true;
                }

                // The new selection replaces any earlier one instead of being added to it.
                e.EntityView.CurrentItem.SelectedFiles.Clear();
                foreach (string selectedFile in openFileDialog.FileNames)
                {
                    e.EntityView.CurrentItem.SelectedFiles.Add(selectedFile);
                }

                e.EntityView.CurrentItem.RasterSettings.BeginEdit();
                // FileName is the first selected file, and its folder is remembered as the
                // starting folder for the next opening of the dialog.
                e.EntityView.CurrentItem.RasterSettings.DirectoryPath = Path.GetDirectoryName(openFileDialog.FileName);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Module de l'assistant "Import d'images " 
        /// </summary>
        /// <param name="mapEngine">Moteur de carte</param>
        /// <param name="lookupSheet">Document associé au résultat du wizard</param>
        public WizardImportRasterModule(PVMapEngine mapEngine, LookupSheet lookupSheet)
            : base()
        {
            // Both managers must exist before their events are subscribed below.
            WizardManager = new WizardManager();
            WizardWaitManager = new WizardWaitManager();

            // The sheet's data source is looked up only to obtain the connection string that the
            // import manager needs.
            LookupSheetDataSource lookupSheetDataSource = InstanceFor<LookupSheetDataSourceDataProvider>(LookupSheetDataSourceDataProvider.Description).GetEntity(lookupSheet.SheetDataSourceId);
            _importRasterManager = new ImportRasterManager(mapEngine, lookupSheet, lookupSheetDataSource.ConnectionString);

            this.WizardManager.CanCancelExecute += this.WizardManager_CanCancelExecute;
            this.WizardManager.CancelExecuted += this.WizardManager_CancelExecuted;
            this.WizardManager.CanFinishExecute += this.WizardManager_CanFinishExecute;
            this.WizardManager.CanNextExecute += this.WizardManager_CanNextExecute;
            this.WizardManager.CanPreviousExecute += this.WizardManager_CanPreviousExecute;
            this.WizardManager.NextExecuted += this.WizardManager_NextExecuted;
            this.WizardManager.FinishExecuted += this.WizardManager_FinishExecuted;
            this.WizardManager.PreviewCancelExecuted += this.WizardManager_PreviewCancelExecuted;

            WizardWaitManager.IsCancelledChanged += this.WizardWaitManager_IsCancelledChanged;
            this._importRasterManager.StepChanged += this.ImportRasterManager_StepChanged;
            this._importRasterManager.ProgressBarChanged += this.ImportRasterManager_ProgressBarChanged;
            this._importRasterManager.BusinessErrorCatched += ImportRasterManager_BusinessErrorCatched;

            // Gestion du changement d'extension de raster
            RasterSettingsView.RasterExtensionProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<RasterSettings, RasterSettingsView, RasterFileFormat>>(this.RasterExtensionProperty_Changed);

            // Appliquer le countryId des fonctions métiers sur le lookup des projections
            LookupSrsModule.LookupEvents[ImportRasterParameterView.SpatialRefSystemIdProperty].Initialize += WizardImportRasterModule_Initialize;

            // CurrentEntity must be loaded here, before the SRS preload below reads its
            // SpatialRefSystemId.
            this.CurrentEntity = this._importRasterManager.LoadRasterParameters();

            // Gestion des concepts 
            if (lookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.FromTrigramme)
            {
                // The concept follows the sheet business kind: FromTrigramme gives Census,
                // Inventory gives InventoryContactMap, PostInventory gives
                // PostInventoryContactMap, and every other kind gives MapFromCacheForSheetPlan.
                ConceptId = Concept.Census;
            }
            else if (lookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Inventory)
            {
                ConceptId = Concept.InventoryContactMap;
            }
            else if (lookupSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.PostInventory)
            {
                ConceptId = Concept.PostInventoryContactMap;
            }
            else
            {
                ConceptId = Concept.MapFromCacheForSheetPlan;
            }

            // Preloads, at Code level, the single spatial reference system that the loaded
            // parameters use. The returned entities are not kept; only the business result is
            // passed to CheckBusinessResult.
            LookupSrsFilter srsFilter = new LookupSrsFilter();
            srsFilter.IdsToLoad = new HashSet<int>();
            srsFilter.LoadingLevel = LoadingLevel.Code;

            srsFilter.IdsToLoad.Add(this.CurrentEntity.SpatialRefSystemId);

            BusinessResult resultQuery;
            InstanceFor<LookupSrsDataProvider>(LookupSrsDataProvider.Description).GetEntities(srsFilter, out resultQuery);
            CheckBusinessResult(resultQuery);
        }

        /// <summary>
        /// Préview cancel
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Le cancel event args</param>
        private void WizardManager_PreviewCancelExecuted(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling is never blocked at this stage, and any pending edits of the module are
            // cancelled.
            e.Cancel = false;
            this.CancelEdit();
        }

        /// <summary>
        /// Quand catch une erreur de businessResult
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Le businessResult</param>
        private void ImportRasterManager_BusinessErrorCatched(object sender, BusinessErrorEventArgs e)
        {
            // Business errors raised by the import manager are passed to the module's
            // ThrowBusinessResult.
            this.ThrowBusinessResult(e.BusinessResult);
        }

        /// <summary>
        /// Quand le LookupSrs s'initialise
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Le FilterParams</param>
        private void WizardImportRasterModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSrsFilter> e)
        {
            // When the lookup is searched with criteria, it loads at Label level and filters on
            // the criteria text. When a value is set directly, it loads at Description level. In
            // both cases, and in any other case, the managed country is taken from the solution's
            // function manager.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Label;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.ValueDirectlySet)
            {
                e.Params.LoadingLevel = LoadingLevel.Description;
            }

            e.Params.ManagedCountry = (ManagedCountry)FunctionManagerClientHelper.GetSolutionManagedCountryId(FunctionManager.Instance);
        }

        #endregion

        #region Methods

        #region Manager

        /// <summary>
        /// Démarre le processus d'import .
        /// </summary>
        public void Start()
        {
            // Runs the import manager through its ITaskPVManager interface with null arguments. It
            // collects the errors in a fresh BusinessResult and then hands that result to
            // ThrowBusinessResult.
            BusinessResult result = new BusinessResult();

            ((ITaskPVManager)_importRasterManager).Execute(null, null, result);

            this.ThrowBusinessResult(result);
        }

        #endregion

        #region Handlers

        /// <summary>
        /// Quand l'extension du raster change.
        /// </summary>
        /// <param name="sender">Le sender.</param>
        /// <param name="e">Les arguments.</param>
        private void RasterExtensionProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<RasterSettings, RasterSettingsView, RasterFileFormat> e)
        {
            // A change of raster format clears PathToDisplay. For Ecw, Jp2 and Tif this disables
            // Next until files are chosen again, because WizardManager_CanNextExecute requires a
            // non-empty path for those formats.
            if (e.OldValue != e.CurrentValue)
            {
                this.CurrentItem.BeginEdit();
                this.CurrentItem.PathToDisplay = string.Empty;
            }
        }

        #region WizardManager
        /// <summary>
        /// Activation bouton Précédent
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Les argument</param>
        private void WizardManager_CanPreviousExecute(object sender, WizardCanExecuteEventArgs e)
        {
            // Going back is never allowed, on any step.
            e.CanExecute = false;
        }

        /// <summary>
        ///  Activation bouton Suivant
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Les argument</param>
        private void WizardManager_CanNextExecute(object sender, WizardCanExecuteEventArgs e)
        {
            bool canExecute = false;

            // Next can only be enabled on the raster choice step.
            if (WizardManager.CurrentStep != null && WizardManager.CurrentStep.Id != null && WizardManager.CurrentStep.Id == StepRasterChoiceId)
            {
                // For Ecw, Jp2 or Tif a displayed path is required, while Ua is accepted even with
                // an empty path. For example, Tif with no path keeps Next disabled, but Ua with no
                // path enables it.
                if ((!string.IsNullOrEmpty(this.CurrentItem.PathToDisplay) && (this.CurrentItem.RasterSettings.RasterExtension == RasterFileFormat.Ecw || this.CurrentItem.RasterSettings.RasterExtension == RasterFileFormat.Jp2 || this.CurrentItem.RasterSettings.RasterExtension == RasterFileFormat.Tif)) || this.CurrentItem.RasterSettings.RasterExtension == RasterFileFormat.Ua)
                {
                    canExecute = true;
                }
            }

            e.CanExecute = canExecute;
        }

        /// <summary>
        ///   Activation du bouton terminer
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Les argument</param>
        private void WizardManager_CanFinishExecute(object sender, WizardCanExecuteEventArgs e)
        {
            bool canExecute = false;

            // Finish is enabled only on the log step.
            if (WizardManager.CurrentStep != null && WizardManager.CurrentStep.Id != null && WizardManager.CurrentStep.Id == StepLogId)
            {
                canExecute = true;
            }

            e.CanExecute = canExecute;
        }

        /// <summary>
        ///    Activation du bouton Annuler
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Les argument</param>
        private void WizardManager_CanCancelExecute(object sender, WizardCanExecuteEventArgs e)
        {
            bool canExecute = true;

            // Cancel is allowed before any step is current and on the raster choice step. It is
            // disabled on the import and log steps.
            if (WizardManager.CurrentStep != null && WizardManager.CurrentStep.Id != null && WizardManager.CurrentStep.Id != StepRasterChoiceId)
            {
                canExecute = false;
            }

            e.CanExecute = canExecute;
        }

        /// <summary>
        /// Executer quand next est pressé
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Les argument</param>
        private void WizardManager_NextExecuted(object sender, EventArgs e)
        {
            // Sauvegarde les préférences
            ((UIModuleManager)Manager).SaveExecutedDefault(this);

            // A null current step means the wizard has not started yet, so Next launches the
            // import task. Otherwise the import manager computes the next step, and the wizard
            // follows when it raises StepChanged.
            if (WizardManager.CurrentStep == null)
            {
                // Start de la tâche
                Start();
            }
            else
            {
                this._importRasterManager.ComputeNextStep();
            }
        }

        /// <summary>
        /// Executer quand finish est pressé
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Les argument</param>
        private void WizardManager_FinishExecuted(object sender, WizardFinishEventArgs e)
        {
            // The import manager first moves past the log step and is stopped, and only then is
            // the wizard itself stopped.
            this._importRasterManager.ComputeNextStep();
            this._importRasterManager.Stop();
            this.WizardManager.Stop();
        }

        /// <summary>
        /// Executer quand Annuler est pressé
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Les argument</param>
        private void WizardManager_CancelExecuted(object sender, WizardFinishEventArgs e)
        {
            // Cancel stops only the wizard.
            this.WizardManager.Stop();
        }

        #endregion
        #region WizardWaitManager
        /// <summary>
        /// Quand l'utilisateur annule le process en cours de création des dalles
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Les argument</param>
        private void WizardWaitManager_IsCancelledChanged(object sender, EventArgs e)
        {
            // The event fires when the flag changes in either direction. Only a change to
            // cancelled aborts the tile generation.
            if (this.WizardWaitManager.IsCanceled)
            {
                this._importRasterManager.AbortTilesGeneration();
            }
        }

        #endregion

        #region ImportRasterManager
        /// <summary>
        /// Changement d'étape de l'import raster
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Les argument</param>
        private void ImportRasterManager_StepChanged(object sender, StepIdEventArgs e)
        {
            WizardStepId v_wizardStepId;

            // Maps the import manager's step id to a wizard step. Any id that is not recognised
            // falls back to the raster choice step.
            if (e.StepId == StepRasterChoiceId.Id)
            {
                v_wizardStepId = StepRasterChoiceId;
            }
            else if (e.StepId == StepImportId.Id)
            {
                // Before the import step is shown, the selected SpatialRefSystemId is resolved
                // through the SRS lookup to its SrsId, which the import manager needs.
                this._importRasterManager.SpatialReferenceSystemDescription = this.InstanceFor<LookupSrsDataProvider>(LookupSrsDataProvider.Description).GetEntity(this.CurrentItem.SpatialRefSystemId.Value).SrsId;
                v_wizardStepId = StepImportId;
            }
            else if (e.StepId == StepLogId.Id)
            {
                v_wizardStepId = StepLogId;
                // Entering the log step builds the report information from the import log. This
                // fills the ReportDocument that the report command later reads.
                this.CurrentItem.ComputeReportInfos(this._importRasterManager.LogDataRaster);
            }
            else
            {
                v_wizardStepId = StepRasterChoiceId;
            }

            // The wizard moves only through this handler, so the step shown always follows the
            // import manager.
            this.WizardManager.GotoStep(v_wizardStepId);
        }

        /// <summary>
        /// Changement de la position de la progressBar
        /// </summary>
        /// <param name="sender">Le sender</param>
        /// <param name="e">Les argument</param>
        private void ImportRasterManager_ProgressBarChanged(object sender, UpdateProgressBarEventArgs e)
        {            
            // The manager's position is multiplied by 100 for the wait manager, and the update is
            // skipped when that value is unchanged. For example, 0.4237 gives 42.37, formatted
            // with "#0.00" in the current UI culture, so 0.003 gives "0.30".
            if (this.WizardWaitManager.Position != e.Position * 100)
            {
                this.WizardWaitManager.Position = e.Position * 100;
                var formattedPositiOn = string.Format(CultureInfo.CurrentUICulture, "{0:#0.00}", e.Position * 100);
                this.WizardWaitManager.Label = ApplicationResources.Instance.GetString("Core.Import.Raster.WizardImportRasterForm.ProgressBarLabel", formattedPositiOn);
            }
        }
        #endregion

        #endregion

        #endregion
    }
}
