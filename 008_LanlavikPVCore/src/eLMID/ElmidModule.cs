/*
 * Runs a two-step wizard that signs the current user in to the eLMID API and then downloads
 * drawings. The constructor wires the wizard and wait managers and opens Identification, and
 * OnInitialized loads the stored login and decrypts its password. Next validates the fields,
 * configures and checks the API client, saves the login again encrypted, and moves to
 * DownloadingElmidTLGs. Entering that step starts the wait manager, whose background callback
 * fills an error flag and a download count. TreatmentFinished reads both to show a message or
 * publish the file path to the form, then stops both managers.
 */
using System;
using Lanlavik.PV.Common;
using System.Text;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.eLMID;
using Lanlavik.Data;
using System.Windows;
using Lanlavik.Windows;
using Lanlavik.PV.Common.Wizard;
using System.ComponentModel;
using Lanlavik.ComponentModel;
using Lanlavik.Progiciel.Windows;
using Lanlavik.PV.Engine.eLMID.Contracts;
using Lanlavik.PV.Engine.eLMID;
using Lanlavik.PV.Core.eLMID.InputElmidUser;

namespace Lanlavik.PV.Core.eLMID
{
    public class ElmidModule : UIItemModule<ElmidUser, ElmidUserView>
    {
        public static readonly WizardStepId Identification = new WizardStepId("Identification");
        public static readonly WizardStepId DownloadingElmidTLGs = new WizardStepId("DownloadingElmidTLGs");

        /// <summary>
        /// Defaults to true, and the value is passed to ConfigElmidApiClient when Next is run.
        /// </summary>
        public static readonly ViewValueProperty<ElmidModule, bool> IsDifferentialProperty =
                new ViewValueProperty<ElmidModule, bool>("IsDifferential", true);

        public ElmidModule()
        {
            this.InitWizardManager();
            this.InitWizardWaitManager();
            WizardManager.GotoStep(Identification);
        }

        #region Properties

        public bool IsDifferential
        {
            get { return GetValue(IsDifferentialProperty); }
            set { SetValue(IsDifferentialProperty, value); }
        }

        public WizardManager WizardManager { get; set; }

        public WizardWaitManager WizardWaitManager { get; set; }

        /// <summary>
        /// Each get builds a new delegate, and it is read once, in InitWizardWaitManager.
        /// </summary>
        public DoWorkEventHandler TreatmentCallback
        {
            get
            {
                return new DoWorkEventHandler(TreatmentCallbackMethod);
            }
        }

        /// <summary>
        /// One client serves the whole wizard, so the download uses the login and differential
        /// setting configured in the Next handler.
        /// </summary>
        internal IElmidManager _elmidManager = new ElmidManager(new ElmidAPIClient());
        /// <summary>
        /// Major.Minor of the running application, for example version 3.2 gives "3.2". It is empty
        /// when there is no current application and is sent along with the login.
        /// </summary>
        internal string _applicationVersion = Lanlavik.Progiciel.Windows.Application.Current != null ? Lanlavik.Progiciel.Windows.Application.Current.ApplicationVersion.Major.ToString() + "." + Lanlavik.Progiciel.Windows.Application.Current.ApplicationVersion.Minor.ToString() : "";

        /// <summary>
        /// The background callback writes these two fields and TreatmentFinished reads them after
        /// the work ends.
        /// </summary>
        private bool _hasErrorInDownload = false;
        private int _nbGSKDownload = 0;

        /// <summary>
        /// Creates the default rules on first use unless another implementation was assigned first.
        /// </summary>
        public IElmidModuleRules ElmidModuleRules
        {
            get
            {
                if (_elmidModuleRules == null)
                {
                    _elmidModuleRules = new ElmidModuleRules();
                }
                return _elmidModuleRules;
            }
            set
            {
                _elmidModuleRules = value;
            }
        }

        private IElmidModuleRules _elmidModuleRules;

        #endregion Properties

        #region Init

        private void InitWizardManager()
        {
            this.WizardManager = new WizardManager();
            this.WizardManager.CancelExecuted += new EventHandler<WizardFinishEventArgs>(WizardManager_CancelExecuted);
            this.WizardManager.CanNextExecute += new EventHandler<WizardCanExecuteEventArgs>(WizardManager_CanNextExecute);
            this.WizardManager.NextExecuted += new EventHandler(WizardManager_NextExecuted);
            this.WizardManager.StepChanged += new EventHandler<ValueChangedEventArgs>(WizardManager_StepChanged);
            this.WizardManager.CanPreviousExecute += new EventHandler<WizardCanExecuteEventArgs>(WizardManager_CanPreviousExecute);
            this.WizardManager.CanCancelExecute += new EventHandler<WizardCanExecuteEventArgs>(WizardManager_CanCancelExecute);
        }

        void WizardManager_CanCancelExecute(object sender, WizardCanExecuteEventArgs e)
        {
            e.CanExecute = true;
        }

        void WizardManager_CanPreviousExecute(object sender, WizardCanExecuteEventArgs e)
        {
            // Previous is always disabled, so the user cannot go back to Identification once the
            // download step opens.
            e.CanExecute = false;
        }

        void WizardManager_CanNextExecute(object sender, WizardCanExecuteEventArgs e)
        {
            // Next is enabled only on Identification, since the download step moves on by itself.
            if (WizardManager.CurrentStep.Id == Identification)
                e.CanExecute = true;
            else
                e.CanExecute = false;
        }
        private void InitWizardWaitManager()
        {
            WizardWaitManager = new WizardWaitManager();
            WizardWaitManager.TreatmentFinished += WizardWaitManager_TreatmentFinished;
            WizardWaitManager.UniqueTreatmentCallback = TreatmentCallback;
            // The wait has no measurable progress, and hiding Cancel stops the download from being
            // interrupted on the wait screen.
            WizardWaitManager.IsWaitIndeterminate = true;
            WizardWaitManager.VisibilityButtonCancel = System.Windows.Visibility.Hidden;
        }

        private void WizardWaitManager_TreatmentFinished(object sender, EventArgs e)
        {
            // The error is checked before the count. If the count was set and a later check then
            // threw, the error message wins.
            if (this._hasErrorInDownload)
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.eLMID.ElmidForm.ErrorWhileDownloading")
                    , System.Windows.MessageBoxButton.OK);

                this.WizardWaitManager.Stop();
                this.WizardWaitManager.Dispose();
                this.WizardManager.Stop();
                return;
            }
            // With zero files the path stays empty, so ElmidForm reports Cancel.
            if (this._nbGSKDownload == 0)
            {
                DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.eLMID.ElmidForm.NoneGSKDownload")
                        , System.Windows.MessageBoxButton.OK);
                this.WizardWaitManager.Stop();
                this.WizardWaitManager.Dispose();
                this.WizardManager.Stop();
                return;
            }
            // This is the only branch that publishes a path, which makes the form's result OK.
            ElmidForm.SetImportFilePath(this._elmidManager.GetDowloadedFilePath());
            this.WizardWaitManager.Stop();
            this.WizardWaitManager.Dispose();
            this.WizardManager.Stop();
            return;
        }

        private void TreatmentCallbackMethod(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The flag is reset so a new run does not inherit an old failure.
                this._hasErrorInDownload = false;
                BusinessResult loadResult;
                var elmidSrs = ServiceInstanceHelper.ImportService.LoadSettingsSrsId(out loadResult);
                // Any exception thrown here or further down is caught below and only raises the
                // error flag.
                CheckBusinessResult(loadResult);
                var loadDrawingResult = this._elmidManager.DownloadElmidDrawing(elmidSrs);
                loadResult.Merge(loadDrawingResult);
                // The count is stored before its result is checked, so it can be nonzero on a
                // failed run.
                this._nbGSKDownload = loadDrawingResult.Value;
                CheckBusinessResult(loadDrawingResult);
            }
            catch
            {
                this._hasErrorInDownload = true;
            }
        }

        void WizardManager_StepChanged(object sender, ValueChangedEventArgs e)
        {
            // Reaching the download step, through GotoStep in the Next handler, is what starts the
            // background work.
            if (WizardManager.CurrentStep.Id == DownloadingElmidTLGs)
            {
                WizardWaitManager.Start();
            }
        }

        #endregion

        #region Event handling

        public override void OnInitialized()
        {
            base.OnInitialized();
            // Loads the data after the base initialization, when the form's constructor calls
            // OnInitialized.
            LoadDatas();
        }

        public void LoadDatas()
        {
            // new Guid throws if UserId is not in a valid GUID format.
            BusinessResult<ElmidUser> loadedResult = this.InstanceOf<IElmidService>().GetElmidUserLoginDatas(new Guid(Lanlavik.PV.Common.ClientContextHelper.ClientContext.UserId));
            this.CheckBusinessResult(loadedResult);
            // If nothing is stored or the load fails, CurrentEntity keeps its current value and
            // the user types the login.
            if (loadedResult.IsSuccess && loadedResult.Value != null)
            {
                this.CurrentEntity = loadedResult.Value;
                // The password is stored encrypted and decrypted here for editing. It is encrypted
                // again only just before saving.
                this.CurrentEntity.Password = new AESEncodingHelper().DecryptString(loadedResult.Value.Password);
            }
        }

        internal void WizardManager_NextExecuted(object sender, EventArgs e)
        {
            Manager.SaveExecutedDefault(this);
            BusinessResult<bool> checkAuthentRulesResult = this.ElmidModuleRules.CheckAuthentificationDatas(this.CurrentEntity);
            this.CheckBusinessResult(checkAuthentRulesResult);
            if (checkAuthentRulesResult.Value)
            {
                // A separate user object carries the plain password to the client, because the
                // entity's password is replaced by its encrypted form further down.
                this._elmidManager.ConfigElmidApiClient(new ElmidUser { Login = this.CurrentEntity.Login, Password = this.CurrentEntity.Password, ApplicationVersion = this._applicationVersion }, IsDifferential);
                BusinessResult<bool> checkAuthentificationResult = this._elmidManager.CheckAuthentification();
                this.CheckBusinessResult(checkAuthentificationResult);
                // Errors are attached to the view (CurrentItem) so the Login and Password fields
                // show them.
                checkAuthentRulesResult = this.ElmidModuleRules.ComputeAuthenticateResultFromElmidApi(checkAuthentificationResult, this.CurrentItem);
                this.CheckBusinessResult(checkAuthentRulesResult);
                if (checkAuthentRulesResult.Value)
                {
                    // The password is encrypted and saved only after the API accepts it, so bad
                    // credentials are never stored.
                    this.CurrentEntity.Password = new AESEncodingHelper().EncryptToString(this.CurrentEntity.Password);
                    this.CheckBusinessResult(this.InstanceOf<IElmidService>().SaveElmidUserLoginDatas(this.CurrentEntity));
                    WizardManager.GotoStep(DownloadingElmidTLGs);
                }
            }
        }

        private void WizardManager_CancelExecuted(object sender, WizardFinishEventArgs e)
        {
            // Cancelling throws away edits made in the identification step.
            this.CancelEdit();
        }

        #endregion // Event Handling
    }
}
