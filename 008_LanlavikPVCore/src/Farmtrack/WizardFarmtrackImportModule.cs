/*
 * Drives the Farmtrack import wizard shown by the form. A FarmtrackImportVisualCommunication
 * object passed at construction supplies the parameter entity and the treatment callback, and
 * raises NeedWizardStart, NeedDisplayStep and NeedWizardStop. The module turns these into
 * WizardManager step changes and WizardWaitManager runs, and calls NextStep or Cancel back on that
 * object. Next is allowed only on the parameter step; it checks the dates, saves the values as
 * defaults and advances. Reaching ImportData starts the wait manager and pumps UI messages until
 * the treatment reports it is finished.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

using LanlavikFarmtrack = Lanlavik.PV.Common.Farmtrack;
using Lanlavik.Windows.Data;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Third.Farm;
using System.Threading;
using Lanlavik.PV.Common.Wizard;
using Lanlavik.PV.Common.List;
using System.Globalization;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Farmtrack
{
    /// <summary>
    /// Module du formulaire du wizard de configuration des paramètres de l'impor Farmtrack
    /// </summary>
    public class WizardFarmtrackImportModule : UIItemModule<LanlavikFarmtrack.FarmtrackImportParam, WizardFarmtrackImport.FarmtrackImportParamView>
    {
        #region Propriétés

        /// <summary>
        /// Gestionnaire du Wizard
        /// </summary>
        public WizardManager WizardManager { get; set; }

        /// <summary>
        /// Demande de démarrage du wizard
        /// </summary>
        public event EventHandler<EventArgs> NeedWizardStart;

        #endregion

        #region Constructeur

        /// <summary>
        /// Constructeur du module
        /// </summary>
        public WizardFarmtrackImportModule(FarmtrackImportVisualCommunication farmtrackImportVisualCommunication)
        {
            FarmtrackImportVisualCommunication = farmtrackImportVisualCommunication;
            // The manager must exist before any step is shown, because NeedDisplayStep calls
            // GotoStep on it.
            InitWizardManager();
            if (FarmtrackImportVisualCommunication != null)
            {
                FarmtrackImportVisualCommunication.NeedWizardStart += FarmtrackImportVisualCommunication_NeedWizardStart;
                FarmtrackImportVisualCommunication.NeedDisplayStep += FarmtrackImportVisualCommunication_NeedDisplayStep;
                FarmtrackImportVisualCommunication.NeedWizardStop += FarmtrackImportVisualCommunication_NeedWizardStop;

                // InitFilterInfos reads HarvestYearId and FarmId from CurrentEntity, so this
                // assignment has to come first.
                this.CurrentEntity = FarmtrackImportVisualCommunication.GetFarmtrackImportParameters();

                InitFilterInfos();
            }
            InitWizardWaitManager();

            //S'enregistre aux modifications de date en cours de paramétrage
            WizardFarmtrackImport.FarmtrackImportParamView.BeginDateProperty.Changed += DateProperty_Changed;
            // Changed belongs to the shared static property objects, not to this instance. Both
            // dates use the same handler, which clears displayed errors.
            WizardFarmtrackImport.FarmtrackImportParamView.EndDateProperty.Changed += DateProperty_Changed;
        }

        /// <summary>
        /// Initialisation du wizard manager
        /// </summary>
        private void InitWizardManager()
        {
            WizardManager = new WizardManager();
            // Button availability: Cancel is always enabled, Previous and Finish never are, and
            // Next only when the current step id is GetParameter; a null current step disables
            // Next.
            WizardManager.CanNextExecute += WizardManager_CanNextExecute;
            WizardManager.CanCancelExecute += WizardManager_CanCancelExecute;
            WizardManager.CanPreviousExecute += WizardManager_CanPreviousExecute;
            WizardManager.CanFinishExecute += WizardManager_CanFinishExecute;

            WizardManager.NextExecuted += WizardManager_NextExecuted;
            WizardManager.PreviewCancelExecuted += WizardManager_PreviewCancelExecuted;
            WizardManager.CancelExecuted += WizardManager_CancelExecuted;
            WizardManager.FinishExecuted += WizardManager_FinishExecuted;
        }

        /// <summary>
        /// Initialisation du WizardWaitManager
        /// </summary>
        private void InitWizardWaitManager()
        {
            WizardWaitManager = new WizardWaitManager();
            // The wait display offers no cancel button of its own.
            WizardWaitManager.VisibilityButtonCancel = Visibility.Hidden;
            WizardWaitManager.TreatmentFinished += WizardWaitManager_TreatmentFinished;
            // Copied now and again on each FarmtrackImportTreatmentCallbackChanged, so the wait
            // manager always runs the callback the communication object currently holds.
            WizardWaitManager.UniqueTreatmentCallback = FarmtrackImportVisualCommunication.FarmtrackImportTreatmentCallback;
            FarmtrackImportVisualCommunication.FarmtrackImportTreatmentCallbackChanged += FarmtrackImportVisualCommunication_FarmtrackImportTreatmentCallbackChanged;
        }

        private void WizardWaitManager_TreatmentFinished(object sender, EventArgs e)
        {
            // The pause happens only for a determinate wait or a canceled run. An indeterminate
            // wait that was not canceled advances at once. DoEvents lets pending UI updates draw
            // before the 500 ms sleep blocks the thread.
            if (!this.WizardWaitManager.IsWaitIndeterminate || this.WizardWaitManager.IsCanceled)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(500);
            }

            this.FarmtrackImportVisualCommunication.NextStep();
        }

        private void FarmtrackImportVisualCommunication_FarmtrackImportTreatmentCallbackChanged(object sender, EventArgs e)
        {
            if (WizardWaitManager != null)
            {
                WizardWaitManager.UniqueTreatmentCallback = FarmtrackImportVisualCommunication.FarmtrackImportTreatmentCallback;
            }
        }
        #endregion

        #region Propriétés du WizardManager

        /// <summary>
        /// Evalue si le bouton Suivant est disponible
        /// </summary>
        private void WizardManager_CanNextExecute(object sender, WizardCanExecuteEventArgs e)
        {
            // Le bouton Suivant n'est disponible que sur l'étape de saisie des paramètres
            e.CanExecute = (WizardManager.CurrentStep?.Id?.Id == LanlavikFarmtrack.FarmtrackImportStep.GetParameter);
        }

        /// <summary>
        /// Evalue si le bouton Annuler est disponible
        /// </summary>
        private void WizardManager_CanCancelExecute(object sender, WizardCanExecuteEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Evalue si le bouton Précédent est disponible
        /// </summary>
        private void WizardManager_CanPreviousExecute(object sender, WizardCanExecuteEventArgs e)
        {
            e.CanExecute = false;
        }

        /// <summary>
        /// Evalue si le bouton Terminer est disponible
        /// </summary>
        private void WizardManager_CanFinishExecute(object sender, WizardCanExecuteEventArgs e)
        {
            e.CanExecute = false;
        }
        #endregion

        #region Méthodes WizardManager

        /// <summary>
        /// Exécute le bouton Suivant
        /// </summary>
        private void WizardManager_NextExecuted(object sender, EventArgs e)
        {
            // Rejects the range when EndDate is not after BeginDate, or when it is after now,
            // using the DateTime comparison type. For example, an end equal to the begin fails,
            // and so does an end set for tomorrow.
            if (DateHelper.IsLessThanOrEqualTo(this.CurrentItem.EndDate, this.CurrentItem.BeginDate, DateComparisonType.DateTime)
                || DateHelper.IsGreaterThan(this.CurrentItem.EndDate, DateTime.Now, DateComparisonType.DateTime))
            {
                BusinessResult businessResult = new BusinessResult();
                // Both fields get the same error so both are marked. Returning keeps the wizard on
                // the parameter step until a date is edited and the check passes.
                businessResult.AddError(() => this.CurrentItem.BeginDate, Data.BusinessErrorKindsPV.FieldRef.Required, "Core.Farmtrack.WizardFarmtrackImportForm.DateError");
                businessResult.AddError(() => this.CurrentItem.EndDate, Data.BusinessErrorKindsPV.FieldRef.Required, "Core.Farmtrack.WizardFarmtrackImportForm.DateError");
                this.CheckBusinessResult(businessResult);
                return;
            }

            //On enregistre les valeurs définies sur la vue du wizard comme valeurs sélectionnées par l'utilisateur
            Manager.SaveExecutedDefault(this);

            // Reached only after the date check passes, so an invalid range is never saved as the
            // default values.
            FarmtrackImportVisualCommunication.NextStep();
        }

        /// <summary>
        /// Exécute le bouton Annuler
        /// </summary>
        private void WizardManager_PreviewCancelExecuted(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancellation is let through after discarding edits made on the view; CancelExecuted
            // then tells the communication object to cancel.
            e.Cancel = false;
            this.CancelEdit();
        }

        /// <summary>
        /// Event sur Cancel Wizard
        /// </summary>
        private void WizardManager_CancelExecuted(object sender, WizardFinishEventArgs e)
        {
            this.FarmtrackImportVisualCommunication.Cancel();
        }

        /// <summary>
        /// Event sur Finish Wizard
        /// </summary>
        private void WizardManager_FinishExecuted(object sender, WizardFinishEventArgs e)
        {
            this.WizardManager.Stop();
        }

        /// <summary>
        /// Event sur need wizard start
        /// </summary>
        private void FarmtrackImportVisualCommunication_NeedWizardStart(object sender, EventArgs e)
        {
            // With no listener, nothing happens; the form listens here to show itself as a dialog.
            if (NeedWizardStart != null)
            {
                EventArgs wizardSettingsEventArgs = new EventArgs();
                NeedWizardStart(this, wizardSettingsEventArgs);
            }
        }

        /// <summary>
        /// Event sur need display step
        /// </summary>
        private void FarmtrackImportVisualCommunication_NeedDisplayStep(object sender, StepIdEventArgs e)
        {
            // Maps the communication object's step id to a wizard step. WaitData stops the wait
            // manager without changing step. Any other id leaves stepToGo null, so the wizard
            // stays where it is.
            WizardStepId stepToGo = null;

            if (e.FarmtrackImportStepId == LanlavikFarmtrack.FarmtrackImportStep.GetParameter)
            {
                stepToGo = WizardFarmtrackImportModule.GetParameter;
            }
            else if(e.FarmtrackImportStepId == LanlavikFarmtrack.FarmtrackImportStep.ImportData)
            {
                stepToGo = WizardFarmtrackImportModule.ImportData;
            }
            else if(e.FarmtrackImportStepId == LanlavikFarmtrack.FarmtrackImportStep.WaitData)
            {
                WizardWaitManager.Stop();
            }

            if (stepToGo != null)
            {
                this.WizardManager.GotoStep(stepToGo);
            }

            // Reference comparison with the static ImportData id, so this block runs only when the
            // branch above chose it.
            if (stepToGo == WizardFarmtrackImportModule.ImportData)
            {
                //On passe des le début en " indeterminate ", le traitement doit toujours l'utiliser
                WizardWaitManager.IsAutomatic = false;
                WizardWaitManager.IsWaitIndeterminate = true;

                bool _converting = false;
                bool _startedConvert = false;

                // Blocking loop on the calling thread: Start is called once, then every 200 ms it
                // polls IsFinished and pumps messages with DoEvents so the window keeps redrawing.
                // Control stays in this handler until the treatment ends.
                while (!_converting)
                {
                    if (!_startedConvert)
                    {
                        _startedConvert = true;

                        //Lancement des traitements asynchrones
                        WizardWaitManager.Start();
                    }
                    // IsFinished is read before pumping, so one more DoEvents and 200 ms sleep run
                    // after it turns true, before the loop exits.
                    _converting = WizardWaitManager.IsFinished;
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(200);
                }

                // Passe a l'étape suivante
                this.NextStep();
            }
        }

        /// <summary>
        /// Event sur need Wizard stop
        /// </summary>
        private void FarmtrackImportVisualCommunication_NeedWizardStop(object sender, EventArgs e)
        {
            this.WizardManager.Stop();
        }

        /// <summary>
        /// Passage à l'étape suivante
        /// </summary>
        public void NextStep()
        {
            // Every advance is delegated to the communication object; the form's Loaded handler
            // calls this to enter the first step.
            this.FarmtrackImportVisualCommunication.NextStep();
        }

		private void InitFilterInfos()
		{
			// Loads just the one harvest year by id to read its YearId for the filter text.
			var harvestYearFilter = new LookupHarvestYearFilter()
			{
				LoadingLevel = LoadingLevel.Minimum,
				IdsToLoad = new HashSet<Guid>() { CurrentEntity.HarvestYearId }
			};

			BusinessResult businessResult;
			LookupHarvestYearCollection harvestYearResult = ServiceProviderHelper<List.ILoadListService>.Instance.LoadHarvestYears(harvestYearFilter, out businessResult);

			// If loading reports errors or does not return exactly one row, _yearId keeps its
			// empty value.
			if (CheckBusinessResult(businessResult) && harvestYearResult != null && harvestYearResult.Count == 1)
			{
				// Formatted with the current culture.
				_yearId = harvestYearResult[0].YearId.ToString(CultureInfo.CurrentCulture);
			}

			// Same pattern for the farm, at Medium loading level, keeping only Name;
			// businessResult is reused from the harvest year lookup.
			var farmFilter = new LookupFarmFilter()
			{
				LoadingLevel = LoadingLevel.Medium,
				IdsToLoad = new HashSet<Guid>() { CurrentEntity.FarmId }
			};
            
			LookupFarmCollection farmsResult = ServiceProviderHelper<Third.ILoadThirdService>.Instance.LoadFarms(farmFilter, out businessResult);

			if (CheckBusinessResult(businessResult) && farmsResult != null && farmsResult.Count == 1)
			{
				_farmName = farmsResult[0].Name;
			}

		}

		/// <summary>
		/// Stays empty when the lookup fails, so the filter text shows a blank instead of failing.
		/// </summary>
		private string _yearId = string.Empty;

		private string _farmName = string.Empty;

		public string GetParameterFilterInfos
		{
			// Rebuilt on every read from a resource string, with the farm name as the first
			// argument and the year as the second; both values are loaded once, at construction.
			get { return ApplicationResources.Instance.GetString("Core.Farmtrack.WizardFarmtrackImportForm.GetParameterFilterInfos", _farmName, _yearId); }
		}

		/// <summary>
		/// Identifiant de l'étape de l'assistant de chargement des paramètres
		/// </summary>
		public static readonly WizardStepId GetParameter = new WizardStepId(LanlavikFarmtrack.FarmtrackImportStep.GetParameter);

		/// <summary>
		/// Identifiant de l'étape de l'assistant de l'import
		/// </summary>
		public static readonly WizardStepId ImportData = new WizardStepId(LanlavikFarmtrack.FarmtrackImportStep.ImportData);

        /// <summary>
        /// Gestionnaire d'attente du wizard.
        /// </summary>
        public WizardWaitManager WizardWaitManager { get; set; }

        /// <summary>
        /// VisualCommunication de farmtrack
        /// </summary>
        public FarmtrackImportVisualCommunication FarmtrackImportVisualCommunication { get; private set; }
		#endregion

        #region Méthodes de la vue

        /// <summary>
        /// Event sur changement de date
        /// </summary>
        private void DateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<LanlavikFarmtrack.FarmtrackImportParam, WizardFarmtrackImport.FarmtrackImportParamView, DateTime?> e)
        {
            // Removes the date error set by WizardManager_NextExecuted as soon as either date is
            // edited.
            ClearBusinessResult();
        }
        #endregion
    }
}
