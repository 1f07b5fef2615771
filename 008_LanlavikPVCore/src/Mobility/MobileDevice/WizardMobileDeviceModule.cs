/*
 * Runs a wizard that synchronises mobile devices through a removable drive, as a UI module editing
 * MobileDeviceParameters. The constructor wires three collaborators: WizardManager for buttons and
 * step display, WizardWaitManager for the progress wait, and a MobileDeviceManager that decides
 * which step comes next. Control moves in a loop: the manager raises GoToStep with a string id,
 * the module maps it to one of four step ids and shows that step, and then the Next button or the
 * end of a wait calls NextStep, which hands control back to ExecuteCurrentStep. The drive is
 * chosen through the DriveId lookup, whose Changed handler copies the drive into the manager's
 * parameters. On the Log step, business logs are turned into SyntheticReport, and a command prints
 * the detailed report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Import;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Mobility.MobileDevice;
using Lanlavik.PV.Common.Report;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.Wizard;
using Lanlavik.PV.Core.Mobility.MobileDevice.WizardMobileDevice;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.PV.Core.Import;

namespace Lanlavik.PV.Core.Mobility.MobileDevice
{
    /// <summary>
    /// Module de synchronisation des mobiles
    /// </summary>
    public class WizardMobileDeviceModule : UIItemModule<MobileDeviceParameters, MobileDeviceParametersView>
    {
        #region Propriétés

        /// <summary>
        /// Created once in the constructor; its MobileDeviceParameters are assigned as
        /// CurrentEntity. It also supplies the step changes, the sync treatment callback and the
        /// log ids that the report uses.
        /// </summary>
        private MobileDeviceManager _mobileDeviceManager;

        /// <summary>
        /// Wizard de synchronisation des esclaves
        /// </summary>
        public WizardManager WizardManager { get; set; }

        /// <summary>
        /// Gestion de l''attente de synchronisation
        /// </summary>
        public WizardWaitManager WizardWaitManager { get; set; }

        /// <summary>
        /// Etat synthétique du rapport général de synchronisation,
        /// conservé pour la sauvegarde de l'absence de clé USB sélectionnée
        /// le rapport est affiché si disponible en sortie de synchronisation
        /// </summary>
        public SyncSyntheticReport SyntheticReport
        {
            // Replaced only by ComputeSyntheticReport after the Log step loads its logs; if that
            // load fails, the property keeps whatever value it had before.
            get;
            set;
        }

        /// <summary>
        /// L'idendifiant de l'étape Welcome
        /// </summary>
        public static readonly WizardStepId Welcome = new WizardStepId("Welcome");

        /// <summary>
        /// L'idendifiant de l'étape ChooseDrive
        /// </summary>
        public static readonly WizardStepId ChooseDrive = new WizardStepId("ChooseDrive");

        /// <summary>
        /// L'idendifiant de l'étape WaitSync
        /// </summary>
        public static readonly WizardStepId WaitSync = new WizardStepId("WaitSync");

        /// <summary>
        /// L'idendifiant de l'étape Log
        /// </summary>
        public static readonly WizardStepId Log = new WizardStepId("Log");

        /// <summary>
        /// Valeurs des clés USB si il y en a non encore paramétrées par le SIC.
        /// </summary>
        public static readonly ViewValueProperty<WizardMobileDeviceModule, Rights.RightType> NoDrivesRightTypeProperty =
            new ViewValueProperty<WizardMobileDeviceModule, Rights.RightType>("NoDrivesRightType");

        /// <summary>
        /// Valeurs des clés USB si il y en a non encore paramétrées par le SIC.
        /// </summary>
        public RightType NoDrivesRightType
        {
            // ActualizeDrives sets this to NoRight when no eligible drive is found and to
            // FullAccess otherwise.
            get
            {
                return this.GetValue<RightType>(WizardMobileDeviceModule.NoDrivesRightTypeProperty);
            }

            set
            {
                this.SetValue<RightType>(WizardMobileDeviceModule.NoDrivesRightTypeProperty, value);
            }
        }

        #endregion

        #region Événements

        /// <summary>
        /// Fermeture des boites de dialogues de rapports
        /// </summary>
        public event EventHandler<EventArgs> ReportClosed;

        #endregion

        #region Méthodes

        /// <summary>
        /// Construit le thème de synchronisation des esclaves
        /// </summary>
        public WizardMobileDeviceModule()
            : base()
        {
            // Both wizard managers are created and subscribed before MobileDeviceManager is built
            // and executed, so any GoToStep or TreatmentCallbackChanged raised during that call
            // finds them ready.
            this.WizardManager = new WizardManager();
            this.WizardManager.AfterPrevious += WizardManager_AfterPrevious;
            this.WizardManager.CanCancelExecute += WizardManager_CanCancelExecute;
            this.WizardManager.CanFinishExecute += WizardManager_CanFinishExecute;
            this.WizardManager.CanNextExecute += WizardManager_CanNextExecute;
            this.WizardManager.CanPreviousExecute += WizardManager_CanPreviousExecute;
            this.WizardManager.FinishExecuted += WizardManager_FinishExecuted;
            this.WizardManager.NextExecuted += WizardManager_NextExecuted;
            this.WizardManager.PreviewCancelExecuted += WizardManager_PreviewCancelExecuted;
            this.WizardWaitManager = new WizardWaitManager();
            this.WizardWaitManager.TreatmentFinished += WizardWaitManager_TreatmentFinished;
            this._mobileDeviceManager = new MobileDeviceManager(true);
            this.CurrentEntity = this._mobileDeviceManager.MobileDeviceParameters;
            this._mobileDeviceManager.GoToStep += MobileDeviceManager_GoToStep;
            this._mobileDeviceManager.TreatmentCallbackChanged += MobileDeviceManager_SyncTreatmentCallbackChanged;
            // The result collected by this first Execute call is not read afterwards.
            this._mobileDeviceManager.Execute(null, null, new BusinessResult());

            // These two subscriptions are made on static members reached through the types, so
            // they are shared by every instance of this module rather than held per instance.
            UILookupModuleBase<LookupDriveInfoModule, LookupDriveInfo, LookupDriveInfoView, int, LookupDriveInfoFilter, EntityViewBase<LookupDriveInfoFilter>>.LookupEvents[MobileDeviceParametersView.DriveIdProperty].Initialize += WizardMobileDeviceModule_Initialize;
            MobileDeviceParametersView.DriveIdProperty.Changed += DriveIdProperty_Changed;
        }

        void WizardWaitManager_TreatmentFinished(object sender, EventArgs e)
        {
            // After a determinate wait or a cancelled one, pending Windows Forms messages are
            // processed and the thread pauses 500 ms before NextStep asks the manager to advance.
            if (!this.WizardWaitManager.IsWaitIndeterminate || this.WizardWaitManager.IsCanceled)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(500);
            }

            this.NextStep();
        }

        void MobileDeviceManager_GoToStep(object sender, Import.StepIdEventArgs e)
        {
            Data.WizardStepId target = null;
            // Maps the manager's string ids onto the four wizard steps; the three wait ids all
            // open the same WaitSync page.
            switch (e.StepId)
            {
                case "Welcome":
                    target = Welcome;
                    break;
                case "ChooseDrive":
                    // The drive list is refreshed before ChooseDrive is shown, so a drive that is
                    // no longer present is cleared from the selection.
                    this.ActualizeDrives();
                    target = ChooseDrive;
                    break;
                case "WaitSync":
                case "WaitFinalizeSync":
                case "WaitExportSetup":
                    {
                        target = WaitSync;
                        // Wait steps use determinate, automatic progress with no cancel button;
                        // the wait is started only after GotoStep has shown the page.
                        this.WizardWaitManager.IsWaitIndeterminate = false;
                        this.WizardWaitManager.IsAutomatic = true;
                        this.WizardWaitManager.IsPositionAuto = false;
                        this.WizardWaitManager.VisibilityButtonCancel = Visibility.Collapsed;
                        break;
                    }
                case "Log":
                    // The wait is stopped before the logs are loaded; they are read as
                    // TraceByTaskPV logs for the task ids the manager reports.
                    this.WizardWaitManager.Stop();
                    target = Log;
                    var logVisualInfos = this._mobileDeviceManager.GetLogVisualInfos();
                    var businessResult = ServiceProviderHelper<IBusinessLogService>.Instance.LoadBusinessLogs(LogKinds.TraceByTaskPV, logVisualInfos.TaskPVId);
                    if (!businessResult.IsSuccess)
                    {
                        // If the logs cannot be loaded the errors are shown and the Log step opens
                        // without a synthetic report.
                        UIBusinessResultHelper.ShowViolations(businessResult, false);
                        break;
                    }

                    this.ComputeSyntheticReport(businessResult.Value);
                    break;
            }

            // Start is called only for WaitSync, and only after the page is displayed.
            this.WizardManager.GotoStep(target);
            if (target == WaitSync)
            {
                this.WizardWaitManager.Start();
            }
        }

        /// <summary>
        /// Builds a new FlowDocument with one paragraph per log: the title is the text of the log's
        /// first line, followed by that line's child lines, each written as image plus text and
        /// ending with a line break. For example, two logs whose first lines have three and zero
        /// children give two paragraphs, the first with three rows. Lines.First() throws if a log
        /// has no lines.
        /// </summary>
        private void ComputeSyntheticReport(List<BusinessLog> businessLogs)
        {
            this.SyntheticReport = new SyncSyntheticReport();
            this.SyntheticReport.Description = new System.Windows.Documents.FlowDocument();
            foreach (var businessLog in businessLogs)
            {
                var paragraph = FlowDocumentHelper.CreateNewParagraph();
                var firstBusinessLine = businessLog.Lines.First();
                FlowDocumentHelper.AddParagraphTitle(paragraph, firstBusinessLine.Text);
                if (firstBusinessLine.Lines != null)
                {
                    foreach (var line in firstBusinessLine.Lines)
                    {
                        FlowDocumentHelper.AddImageAndTextToParagraph(paragraph, line.Image, line.Text);
                        paragraph.Inlines.Add(new System.Windows.Documents.LineBreak());
                    }
                }

                this.SyntheticReport.Description.Blocks.Add(paragraph);
            }
        }

        private void MobileDeviceManager_SyncTreatmentCallbackChanged(object sender, EventArgs e)
        {
            // The wait manager receives the current SyncDeviceHistory id as the callback argument,
            // together with the manager's TreatmentCallback.
            if (this.WizardWaitManager != null)
            {
                this.WizardWaitManager.ArgumentTreatmentCallback = this._mobileDeviceManager.SyncDeviceHistory.Id;
                this.WizardWaitManager.UniqueTreatmentCallback = this._mobileDeviceManager.TreatmentCallback;
            }
        }

        void WizardManager_AfterPrevious(object sender, EventArgs e)
        {
            // Going back to Welcome tells the manager the step it is now on and clears the chosen
            // drive, so a drive must be chosen again.
            if (this.WizardManager.CurrentStep != null && this.WizardManager.CurrentStep.Id != null && this.WizardManager.CurrentStep.Id == Welcome)
            {
                this._mobileDeviceManager.ComputePreviousStep("Welcome");
                this._mobileDeviceManager.MobileDeviceParameters.Drive = null;
            }
        }

        void WizardManager_CanCancelExecute(object sender, WizardCanExecuteEventArgs e)
        {
            // This handler only ever sets CanExecute to false: Cancel is blocked on every step
            // except Welcome and ChooseDrive. When no step is current, the value is left
            // unchanged.
            if (this.WizardManager.CurrentStep != null && this.WizardManager.CurrentStep.Id != null &&
                (this.WizardManager.CurrentStep.Id != Welcome && this.WizardManager.CurrentStep.Id != ChooseDrive))
            {
                e.CanExecute = false;
            }
        }

        void WizardManager_CanFinishExecute(object sender, WizardCanExecuteEventArgs e)
        {
            // Finish is enabled only on the Log step.
            if (this.WizardManager.CurrentStep != null && this.WizardManager.CurrentStep.Id != null && this.WizardManager.CurrentStep.Id != Log)
            {
                e.CanExecute = false;
            }
        }

        void WizardManager_CanNextExecute(object sender, WizardCanExecuteEventArgs e)
        {
            if (this.WizardManager.CurrentStep != null && this.WizardManager.CurrentStep.Id != null)
            {
                // Because && binds tighter than ||, this reads as (ChooseDrive with no drive or
                // drive id 0) or Log or WaitSync. On ChooseDrive, Next therefore waits for a real
                // drive selection.
                if (this.WizardManager.CurrentStep.Id == ChooseDrive && (this.CurrentItem.Drive == null || this.CurrentItem.Drive.Id == 0) ||
                    this.WizardManager.CurrentStep.Id == Log || this.WizardManager.CurrentStep.Id == WaitSync)
                {
                    e.CanExecute = false;
                }
            }
        }

        void WizardManager_CanPreviousExecute(object sender, WizardCanExecuteEventArgs e)
        {
            // Previous is allowed only from ChooseDrive, which leads back to Welcome.
            if (this.WizardManager.CurrentStep != null && this.WizardManager.CurrentStep.Id != null && this.WizardManager.CurrentStep.Id != ChooseDrive)
            {
                e.CanExecute = false;
            }
        }

        void WizardManager_FinishExecuted(object sender, WizardFinishEventArgs e)
        {
            this.WizardManager.Stop();
        }

        void WizardManager_NextExecuted(object sender, EventArgs e)
        {
            // Defaults are saved first; after that the manager, not WizardManager, decides which
            // step follows.
            this.Manager.SaveExecutedDefault(this);
            this.NextStep();
        }

        void WizardManager_PreviewCancelExecuted(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Defaults are saved before any answer is known. On Welcome and ChooseDrive the wizard
            // cancels without asking. On later steps a confirmation is shown: Yes or OK cancels
            // and reverts edits, and any other answer keeps the wizard open.
            this.Manager.SaveExecutedDefault(this);
            if (this.WizardManager.CurrentStep.Id != Welcome && this.WizardManager.CurrentStep.Id != ChooseDrive)
            {
                var result = DialogBox.ShowCancelingWarning(ApplicationResources.Instance.GetString("Core.Mobility.MobileDevice.Message.CancelConfirmation"));
                if (result == MessageBoxResult.Yes || result == MessageBoxResult.OK)
                {
                    e.Cancel = false;
                    this.CancelEdit();
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else
            {
                e.Cancel = false;
                this.CancelEdit();
            }
        }

        void WizardMobileDeviceModule_Initialize(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<LookupDriveInfoFilter> e)
        {
            // The lookup offers only ready, removable drives with at least 2097152 total space,
            // the same criteria that ActualizeDrives uses.
            e.Params.DriveType = DriveType.Removable;
            e.Params.MinimumTotalSpace = 2097152;
            e.Params.IsReadyDrive = true;

            // When the user types a filter, a list is loaded and matched against the criteria
            // text; on the initial Load trigger, only the currently selected entry is loaded.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.List;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else if (e.CurrentTrigger == InitializeTrigger.Load)
            {
                e.Params.LoadingLevel = LoadingLevel.SelectedCurrent;
            }
        }

        void DriveIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<MobileDeviceParameters, MobileDeviceParametersView, int?> e)
        {
            LookupDriveInfo drive = null;
            // A null or 0 id leaves the parameters untouched. Otherwise the drive is loaded and
            // its Drive, DriveId and Letter are copied into the manager's parameters.
            if (e.CurrentValue.HasValue && e.CurrentValue != 0)
            {
                var provider = this.InstanceFor<LookupDriveInfoDataProvider>();
                drive = provider.GetEntity(e.CurrentValue.Value);

                var parameters = this._mobileDeviceManager.MobileDeviceParameters;
                parameters.Drive = drive;
                parameters.DriveId = drive.Id;
                parameters.Letter = drive.Letter;
                // MandatoryInitDevice is set to IsPrepared in both branches; only InitNewDevice
                // changes. It becomes NotPrepared when pending sync files exist, for example a
                // matching zip in E:\BellatroPVSync\ToPC for drive E.
                if (!this.HasSyncFiles(drive))
                {
                    this.CurrentItem.InitNewDevice = (short)DriveHasSoftwarePrepared.IsPrepared;
                    this.CurrentItem.MandatoryInitDevice = (short)DriveHasSoftwarePrepared.IsPrepared;
                }
                else
                {
                    this.CurrentItem.InitNewDevice = (short)DriveHasSoftwarePrepared.NotPrepared;
                    this.CurrentItem.MandatoryInitDevice = (short)DriveHasSoftwarePrepared.IsPrepared;
                }
            }
        }

        /// <summary>
        /// Returns true only when the drive's BellatroPVSync\ToPC folder exists and holds at least
        /// one zip whose name starts with the chosen farm group id.
        /// </summary>
        private bool HasSyncFiles(LookupDriveInfo drive)
        {
            var farmGroupId = Guid.Empty;
            var result = false;
            // Pending files are looked for in <letter>:\BellatroPVSync\ToPC; for letter E this gives
            // E:\BellatroPVSync\ToPC.
            var syncPath = Path.Combine(drive.Letter + ":\\", "BellatroPVSync", "ToPC");
            if (Directory.Exists(syncPath))
            {
                // The farm groups from the default filter settings are loaded only to check that
                // the load succeeds and returns something; the id used afterwards is the first one
                // in the settings, not the first one loaded.
                var settings = PVContextManager.DefaultFilterSettings;
                var filter = new LookupFarmGroupFilter
                {
                    FarmGroupIds = settings.FarmGroupIds,
                    IdsToLoad = new HashSet<Guid>(settings.FarmGroupIds),
                    LoadingLevel = LoadingLevel.QuickList,
                    RespectThreshold = false
                };
                BusinessResult businessResult;
                var farmGroups = ServiceProviderHelper<ILoadThirdService>.Instance.LoadFarmGroups(filter, out businessResult);
                if (!businessResult.HasViolations() && farmGroups.Any())
                {
                    // If loading reports violations or returns no groups, farmGroupId stays
                    // Guid.Empty and the search runs with that value.
                    farmGroupId = settings.FarmGroupIds.First();
                }

                // The "N" format writes the Guid as 32 hex digits with no hyphens, so the pattern
                // is those digits followed by *.zip.
                var fileSystemEntries = farmGroupId.ToString("N") + "*.zip";
                result = PVFileHelper.GetFiles(syncPath, fileSystemEntries).Any();
            }

            return result;
        }

        /// <summary>
        /// Bound command that refreshes the eligible drive list on demand through ActualizeDrives.
        /// </summary>
        public ViewCommand ActualizeDriveCommand
        {
            get { return this.GetValue<ViewCommand>(ActualizeDriveCommandProperty); }
        }

        public static readonly ViewCommandProperty<WizardMobileDeviceModule> ActualizeDriveCommandProperty =
                            new ViewCommandProperty<WizardMobileDeviceModule>("ActualizeDriveCommand",
                                ActualizeDriveCommandProperty_Execute);

        private static void ActualizeDriveCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<WizardMobileDeviceModule> e)
        {
            e.EntityView.ActualizeDrives();
        }

        /// <summary>
        /// Bound command that prints the detailed trace report for the task ids of the last
        /// synchronisation.
        /// </summary>
        public ViewCommand ShowDetailedReportCommand
        {
            get { return this.GetValue<ViewCommand>(ShowDetailedReportCommandProperty); }
        }

        public static readonly ViewCommandProperty<WizardMobileDeviceModule> ShowDetailedReportCommandProperty =
                            new ViewCommandProperty<WizardMobileDeviceModule>("ShowDetailedReportCommand",
                                ShowDetailedReportCommandProperty_Execute, ShowDetailedReportCommandProperty_CanExecute);

        private static void ShowDetailedReportCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<WizardMobileDeviceModule> e)
        {
            var logVisualInfos = e.EntityView._mobileDeviceManager.GetLogVisualInfos();
            // Nothing happens, and ReportClosed is not raised, when the manager reports no task
            // id.
            if (logVisualInfos.TaskPVId.Any())
            {
                short pageNumberDisplayed = 0;
                // SetSystemDateTime is sent as 1 when any command-line argument equals
                // "/R:SetSystemDateTime" exactly, and as 0 otherwise.
                var args = Environment.GetCommandLineArgs();
                if (args != null)
                {
                    foreach (var arg in args)
                    {
                        if (arg == "/R:SetSystemDateTime")
                        {
                            pageNumberDisplayed = 1;
                        }
                    }
                }

                var businessResult = SyncUIHelper.ShowReport(logVisualInfos.TaskPVId, new UniqueFieldsParameters
                          {
                              UserFullName = string.Format(
                                  CultureInfo.InvariantCulture,
                                  "{0} {1}",
                                  PVContextManager.AuthenticatedUser.FirstName,
                                  PVContextManager.AuthenticatedUser.LastName),
                              SetSystemDateTime = pageNumberDisplayed,
                              PageNumberDisplayed = (short)PVPageNumberDisplayed.ShowPageInfo
                          }, Common.Printing.DocumentCodes.SyncTraceReport, Common.Printing.ReportConceptKinds.SyncTraceReport);

                // On violations the command is marked handled and the errors are shown.
                // ReportClosed is raised in every case once ShowReport returns.
                if (businessResult.HasViolations())
                {
                    e.Handled = true;
                    UIBusinessResultHelper.ShowViolations(businessResult, false);
                }

                e.EntityView.OnReportClosed();
            }
        }

        private static void ShowDetailedReportCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<WizardMobileDeviceModule> e)
        {
            // Enabled only when task ids exist and the manager's log info allows the report to be
            // displayed.
            var logVisualInfos = e.EntityView._mobileDeviceManager.GetLogVisualInfos();
            if (logVisualInfos.TaskPVId.Any())
            {
                e.CanExecute = logVisualInfos.CanDisplayReport;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        /// <summary>
        /// Exécute l'étape en cours du manager de synchronisation
        /// </summary>
        internal void NextStep()
        {
            // Steps are chosen by the manager: it executes its current step, which can raise
            // GoToStep again.
            this._mobileDeviceManager.ExecuteCurrentStep();
        }

        /// <summary>
        /// Actualise la liste des clés USB éligibles
        /// </summary>
        private void ActualizeDrives()
        {
            // The provider cache is cleared first, so drives plugged in since the last query
            // appear in the list.
            this.InstanceFor<LookupDriveInfoDataProvider>().ClearCache();
            var dataProvider = this.InstanceFor<LookupDriveInfoDataProvider>();
            var filter = new LookupDriveInfoFilter() { DriveType = DriveType.Removable };
            filter.LoadingLevel = LoadingLevel.List;
            filter.MinimumTotalSpace = 2097152;
            filter.IsReadyDrive = true;
            var items = new LookupDriveInfoCollection(dataProvider.GetEntities(filter).Value);

            // With no eligible drive, the selection is reset to 0 inside an edit and the drive
            // controls get NoRight.
            if (items.IsNullOrEmpty())
            {
                if (this.CurrentItem != null)
                {
                    this.CurrentItem.BeginEdit();
                    this.CurrentItem.DriveId = 0;
                }

                this.NoDrivesRightType = RightType.NoRight;
            }
            else
            {
                // The current selection is kept only if a listed drive matches both its id and its
                // letter. For example, id 3 on F kept after a refresh that lists id 3 on G is
                // reset to 0.
                if (items.FirstOrDefault(item => item.Id == this.CurrentItem.DriveId && item.Letter == this.CurrentItem.Letter) == null)
                {
                    this.CurrentItem.BeginEdit();
                    this.CurrentItem.DriveId = 0;
                }

                this.NoDrivesRightType = RightType.FullAccess;
            }
        }

        /// <summary>
        /// Déclenche l'événement ReportClosed
        /// </summary>
        private void OnReportClosed()
        {
            // The handler is copied to a local first, so an unsubscription between the null check
            // and the call cannot leave it null.
            var handler = this.ReportClosed;
            if (handler != null)
            {
                var args = new EventArgs();
                handler(this, args);
            }
        }
        #endregion
    }
}
