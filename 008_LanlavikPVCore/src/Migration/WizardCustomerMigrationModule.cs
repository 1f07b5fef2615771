using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Migration;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Wizard;
using Lanlavik.PV.Core.Import;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Migration.WizardCustomerMigration;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Printing;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.Farm;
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
using Lanlavik.Progiciel.Windows;
using Wait=Lanlavik.Wait;


namespace Lanlavik.PV.Core.Migration
{
	public class WizardCustomerMigrationModule : UIItemModule<CustomerMigrationParameters, CustomerMigrationParametersView>
	{
		
		#region Wizard Steps

		// Page d'accueil
		public static readonly WizardStepId Welcome = new WizardStepId("Welcome");
		// Page de choix des applications 
		public static readonly WizardStepId ApplicationChoice = new WizardStepId("ApplicationChoice");
		// Page de choix du dossier à migrer
		public static readonly WizardStepId FoldersChoice = new WizardStepId("FoldersChoice");
		// Page de choix de la migration des données
		public static readonly WizardStepId DataChoice = new WizardStepId("DataChoice");
		// Page de migration
		public static readonly WizardStepId Migration = new WizardStepId("Migration");
		// Page de jauge
		public static readonly WizardStepId Gauge = new WizardStepId("Gauge");
		// Page de résumé de la migration
		public static readonly WizardStepId Log = new WizardStepId("Log");
		// Page inconnue en WizardManager
		public static readonly WizardStepId Unknown = new WizardStepId("Unknown");
		// Page d'attente d'import d'une migration
		public static readonly WizardStepId WaitImport = new WizardStepId("WaitImport");
		// Page de mise à jour du référentiel
		public static readonly WizardStepId UpdateReferential = new WizardStepId("Referential");

		#endregion

		#region Fields

		private IEVisualCommunication _importVisualCommunication;
		private CustomerMigrationVisualCommunication _customerMigrationVisualCommunication;
		private List<object> _selectedFolders;
		private Dictionary<ApplicationToMigrateKind, FolderToMigrateRequirements> _dicFoldersToMigrateRequirements;
		private bool _isGaugeFinished;
		private LocationDataProvider _locationDataProvider;
		private int _defaultStartingHarvestYear;
		private bool _isLastApplicationSelected;
		private RightType _generalErrorMessageOverrideRightType;
		private Dictionary<string, string> _dicCountryCodeIso;

		#endregion

		#region Properties

		public WizardManager WizardManager { get; set; }

		public WizardWaitManager WizardWaitManager { get; set; }

		public string StepFolderBodyTitle { get; set; }

		public RightType GeneralErrorMessageOverrideRightType
		{
			get
			{
				return this._generalErrorMessageOverrideRightType;
			}
			set
			{
				this._generalErrorMessageOverrideRightType = value;
			}
		}

		[DependOn("CurrentItem.FoldersToMigrate[AnyItems].IsSelectedToMigrate")]
		public RightType MultiFarmingErrorMessageOnSelectionOverrideRightType
		{
			get
			{
				// This visibility is shown only when more than one folder is selected and the user
				// does not have multi-farming rights. _selectedFolders must already exist, which
				// the FoldersChoice step guarantees.
				return (this.CurrentItem != null && this.CurrentItem.FoldersToMigrate != null && this._selectedFolders.Count > 1 && !WizardCustomerMigrationModule.IsMultiFarming()) ? RightType.FullAccess : RightType.NoAccess;
			}
		}

		public RightType DataChoiceOverrideRightType
		{
			get
			{
				// First throws if no application is selected, so this property and the ones below
				// may be read only after an application has been chosen.
				return (CurrentEntity.ApplicationToMigrates.First(item => item.IsApplicationSelected).ApplicationToMigrateKind == ApplicationToMigrateKind.Group) ? RightType.FullAccess : RightType.ReadOnly;
			}
		}

		public List<object> SelectedFolders
		{
			get
			{
				return this._selectedFolders;
			}
			set
			{
				if (value != this._selectedFolders)
				{
					this._selectedFolders = value;
				}
			}
		}

		[DependOn("CurrentItem.DataToMigrate")]
		public string DataChoiceCheckDataLabel
		{
			get
			{
				if (CurrentEntity.ApplicationToMigrates.First(item => item.IsApplicationSelected).ApplicationToMigrateKind == ApplicationToMigrateKind.Group)
				{
					return ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.DataChoiceLockedLabel");
				}
				else
				{
					if (CurrentItem.DataToMigrate == DataToMigrateKind.Plot)
					{
						return ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.DataChoiceCheckOnlyPlotsLabel");
					}
					else
					{
						return ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.DataChoiceCheckPlotsAndActionsLabel");
					}
				}
			}
		}

		[DependOn("CurrentItem.StartingHarvestYear")]
		public Visibility StartingHarvestYearRecommandationVisibility
		{
			get
			{
				Boolean isExploitationApplication = CurrentEntity.ApplicationToMigrates.First(item => item.IsApplicationSelected).ApplicationToMigrateKind != ApplicationToMigrateKind.Group;
				Boolean isEqualOrOverDefaultStartingHarvestYear = this.CurrentItem.StartingHarvestYear >= this._defaultStartingHarvestYear;
				return isExploitationApplication && isEqualOrOverDefaultStartingHarvestYear ? Visibility.Visible : Visibility.Hidden;
			}
		}

		[DependOn("CurrentItem.StartingHarvestYear")]
		public Visibility DataChoiceRecommandationLabelVisibility
		{
			get
			{
				// The recommendation appears when the chosen year is earlier than the computed
				// default. The other label covers the opposite case, at or after the default, for
				// non-group applications.
				Boolean isOverDefaultStartingHarvestYear = this.CurrentItem.StartingHarvestYear < this._defaultStartingHarvestYear;
				return isOverDefaultStartingHarvestYear ? Visibility.Visible : Visibility.Hidden;
			}
		}

		#endregion

		#region Events

		public event EventHandler<EventArgs> NeedWizardStart;

		public event EventHandler<EventArgs> ReportClosed;

		#endregion

		#region Constructors

		/// <summary>
		/// Création du module wizard pour les migrations clients
		/// </summary>
		/// <param name="ieVisualCommunication">Dialogue avec la PVIEngine</param>
		/// <param name="customerMigrationVisualCommunication">Dialogue avec la PVCoreEngine</param>
		public WizardCustomerMigrationModule(IEVisualCommunication ieVisualCommunication, CustomerMigrationVisualCommunication customerMigrationVisualCommunication)
		{
			// Dialogues avec l'engine
			this._importVisualCommunication = ieVisualCommunication;
			this._customerMigrationVisualCommunication = customerMigrationVisualCommunication;

			// The farm cache is reset before the parameters are loaded, so the lookups reload
			// farms that the migration may create.
			this.ClearFarmCache();

			// Initialimentation des manager
			this.InitWizardManager();

			// Evenements liés au dialogue avec le PVCoreEngine
			if (this._customerMigrationVisualCommunication != null)
			{
				this._customerMigrationVisualCommunication.NeedWizardStart += this.CustomerMigrationVisualCommunication_NeedWizardStart;
				this._customerMigrationVisualCommunication.NeedDisplayStep += this.CustomerMigrationVisualCommunication_NeedDisplayStep;
				// The parameters come from the migration engine only when it is present. Otherwise
				// CurrentEntity keeps its base value.
				this.CurrentEntity = this._customerMigrationVisualCommunication.GetCustomerMigrationParameters();
			}
			if (this._importVisualCommunication != null)
			{
				this._importVisualCommunication.NeedDisplayStep += this.ImportVisualCommunication_NeedDisplayStep;
			}
			this._locationDataProvider = new LocationDataProvider();

			this.InitFolderRequirements();
			this.InitFolderChoiceStepTitle();

			// Evenement de choix de dossier
			FolderView.IsSelectedToMigrateProperty.Changed += this.IsSelectedToMigrateProperty_Changed;

			// Module de gauge de traitement
			this.WizardWaitManager = new WizardWaitManager();
			this.WizardWaitManager.MessageCancel = ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.GaugeStepInterruptConfirmationWarning");
			this.WizardWaitManager.TreatmentFinished += this.WizardWaitManager_TreatmentFinished;
			this.WizardWaitManager.IsCancelledChanged += this.WizardWaitManager_IsCancelledChanged;
			this.WizardWaitManager.UniqueTreatmentCallback = this.MigrationTreatmentCallback;
			// This subscription is not guarded by the null check above, so the import
			// communication is required.
			this._importVisualCommunication.IETreatmentCallbackChanged += this.ImportVisualCommunication_IETreatmentCallbackChanged;

			// Evenement d'initialisation du LookUp : permet de définir l'année de démarrage conseillé
			LookupMigrationHarvestYearModule.LookupEvents[CustomerMigrationParametersView.StartingHarvestYearProperty].Initialize += this.LookupEventsManager_Initialize;
		}

		private void LookupEventsManager_Initialize(object sender, InitializeLookupModuleEventArgs<LookupMigrationHarvestYearFilter> e)
		{
			e.Params.StartingHarvestYear = ((NeedCustomerMigrationParametersEventArgs)this._customerMigrationVisualCommunication.GetStartingHarvestYear()).CustomerMigrationParameters.StartingHarvestYear;
			e.Params.EndingHarvestYear = ((NeedCustomerMigrationParametersEventArgs)this._customerMigrationVisualCommunication.GetEndingHarvestYear()).CustomerMigrationParameters.EndingHarvestYear;
			// Each time the lookup initializes, it takes the engine's year range and resets the
			// starting year to the computed default. Any year the user chose earlier is
			// overwritten when the lookup is reinitialized.
			this.CurrentEntity.StartingHarvestYear = this._defaultStartingHarvestYear;
		}

		#endregion

		/// <summary>
		/// Vide le cache des exploitations
		/// </summary>
		private void ClearFarmCache()
		{
			DataChangedNotifierEventArgs args = new DataChangedNotifierEventArgs();
			args.Action = StateContextInfoLevel.Reset;
			this.InstanceFor<UINotifier<DataChangedNotifierEventArgs>>(ThirdDataChangedNotifierDescriptions.FarmDataNotifierChangedDescription).Notify(args);
			this.InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).Clear();
		}

		/// <summary>
		/// Mise à jour de la liste des dossiers sélectionnés
		/// </summary>
		private void IsSelectedToMigrateProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Folder, WizardCustomerMigration.FolderView, bool?> e)
		{
			// e.CurrentValue is read with .Value, so a null selection value is not expected. A
			// folder can be added twice if it is set to true twice without being set to false in
			// between.
			if (e.CurrentValue.Value)
			{
				this._selectedFolders.Add(e.EntityView);
			}
			else
			{
				this._selectedFolders.Remove(e.EntityView);
			}
		}

		/// <summary>
		/// Initialisation du titre de l'étape de choix du dossier
		/// </summary>
		private void InitFolderChoiceStepTitle()
		{
			if(WizardCustomerMigrationModule.IsMultiFarming())
			{
				this.StepFolderBodyTitle = ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.FoldersChoiceStepBodyMultiFarming");
			}
			else
			{
				this.StepFolderBodyTitle = ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.FoldersChoiceStepMonoFarming");
			}
		}

		/// <summary>
		/// Initialisation du WizardManager
		/// </summary>
		private void InitWizardManager()
		{
			this.WizardManager = new WizardManager();

			this.WizardManager.CanNextExecute += this.WizardManager_CanNextExecute;
			this.WizardManager.CanCancelExecute += this.WizardManager_CanCancelExecute;
			this.WizardManager.CanPreviousExecute += this.WizardManager_CanPreviousExecute;
			this.WizardManager.CanFinishExecute += this.WizardManager_CanFinishExecute;
			this.WizardManager.NextExecuted += this.WizardManager_NextExecuted;
			this.WizardManager.PreviewCancelExecuted += this.WizardManager_PreviewCancelExecuted;
			this.WizardManager.CancelExecuted += this.WizardManager_CancelExecuted;
			this.WizardManager.AfterPrevious += this.WizardManager_AfterPrevious;
			this.WizardManager.FinishExecuted += this.WizardManager_FinishExecuted;
		}

		/// <summary>
		/// Récupération des demandes du moteur d'import
		/// </summary>
		private void ImportVisualCommunication_NeedDisplayStep(object sender, Lanlavik.PV.Core.Import.StepIdEventArgs e)
		{
			WizardStepId stepId = null;

			// On cherche quelle page est demandée
			switch (e.StepId)
			{
				// Page d'attente d'import d'une migration
				case "WaitImport":
					{
						stepId = WizardCustomerMigrationModule.Gauge;
						break;
					}

				// Page de résumé de la migration
				case "Log":
					{
						// On annule le gauge si l'import est terminé
						this.WizardWaitManager.Stop();

						// On fait le traitement si l'import à été annulé et on affiche la page de jauge
						if (this._importVisualCommunication.IsUserCancelled)
						{
							// The Log page is shown only when the user canceled the import. A
							// normal end of import stops the gauge and leaves the display to the
							// migration engine's own "Log" request.
							stepId = WizardCustomerMigrationModule.Log;

							// On signale un arrêt utilisateur dans le PVCoreEngine
							this._customerMigrationVisualCommunication.IsUserCancelled = true;
							// The report comes from the migration engine but is marked as canceled
							// before it is computed, so the summary shows a cancel state rather
							// than the engine's own outcome.
							LogVisualInfos infos = this._customerMigrationVisualCommunication.OnNeedReport();
							infos.IsCanceled = true;
							infos.MigrationStateInfos = CustomerMigrationState.Cancel;
							this.CurrentItem.ComputeReportInfos(infos);
						}
						break;
					}
			}

			// Si on a une étape, on modifie l'affichage
			if (stepId != null)
			{
				this.WizardManager.GotoStep(stepId);
			}

			// S'il n'y a pas de page à afficher, on continue
			if (stepId == WizardCustomerMigrationModule.Unknown)
			{
				// stepId is only ever null, Gauge or Log in this handler, so this branch does not
				// run here. Only CustomerMigrationVisualCommunication_NeedDisplayStep produces
				// Unknown.
				this._importVisualCommunication.NextStep();
			}

			// Affichage de la page de jauge
			if (stepId == WizardCustomerMigrationModule.Gauge)
			{
				Boolean isWaitStarted = false;
				this.WizardWaitManager.IsAutomatic = false;
				this.WizardWaitManager.IsWaitIndeterminate = true;
				// The current mobility mode is passed as the argument the treatment callback
				// receives when the wait manager starts it.
				this.WizardWaitManager.ArgumentTreatmentCallback = OrganismMobilityModeManager.CurrentMode;
				this._isGaugeFinished = false;
				// _isGaugeFinished is reset just above, so a finished flag left over from an
				// earlier gauge run cannot skip this loop.
				while (!this._isGaugeFinished)
				{
					// On démarre le module de gestion de traitement et la jauge
					if (!isWaitStarted)
					{
						isWaitStarted = true;
						this.WizardWaitManager.Start();
					}

					this._isGaugeFinished = this.WizardWaitManager.IsFinished || this.WizardWaitManager.IsCanceled;
					System.Windows.Forms.Application.DoEvents();
					// The gauge step blocks here in a polling loop instead of returning. DoEvents
					// keeps the UI responsive and lets the wait manager raise its events. The 200
					// ms sleep limits how often the loop checks. The loop ends only when the wait
					// manager reports finished or canceled, so a treatment that never sets either
					// keeps this handler spinning.
					Thread.Sleep(200);
				}

				System.Windows.Forms.Application.DoEvents();
				// Only after the gauge loop has ended and pending messages are pumped is the
				// import engine told to move on, so it never advances while the gauge is still
				// running.
				this._importVisualCommunication.NextStep();
			}
		}

		/// <summary>
		/// Récupération des demandes du moteur de migration lors d'une migration client
		/// </summary>
		private void CustomerMigrationVisualCommunication_NeedDisplayStep(object sender, StepIdEventArgs e)
		{
			// On cherche quelle page est demandée
			WizardStepId stepId = null;
			switch (e.MigrationStepId)
			{
				// Page de mise à jour du log sans affichage de page
				case "BeforeStartingVisualMode":
					{
						stepId = WizardCustomerMigrationModule.UpdateReferential;
						break;
					}

				// Page d'accueil
				case "Welcome":
					{
						stepId = WizardCustomerMigrationModule.Welcome;
						break;
					}

				// Page de choix d'applications
				case "ApplicationChoice":
					{
						stepId = WizardCustomerMigrationModule.ApplicationChoice;
						break;
					}

				// Page de choix du dossier à migrer
				case "FoldersChoice":
					{
						stepId = WizardCustomerMigrationModule.FoldersChoice;
						// When the user comes back to the same application and the folders are
						// already loaded, the existing selection is kept. Otherwise the selection
						// list and the general error flag are rebuilt from scratch.
						if (this.CurrentItem.FoldersToMigrate != null && this._isLastApplicationSelected)
						{
							break;
						}
						
						// Réinitialisation des variables de contrôle de sélection
						this._selectedFolders = new List<object>();
						this._generalErrorMessageOverrideRightType = RightType.NoAccess;

						// Sélection par défaut le dossier s'il n'y en a qu'un seul ou s'il n'y a pas de dossier disponible
						if (this.CurrentItem.FoldersToMigrate != null && this.CurrentItem.FoldersToMigrate.Count(item => item.IsAvailableToMigrate) == 1)
						{
							// The selection is wrapped in BeginEdit/EndEdit so the property change
							// fires IsSelectedToMigrateProperty_Changed and adds the folder to
							// _selectedFolders.
							this.CurrentItem.FoldersToMigrate.First(item => item.IsAvailableToMigrate).BeginEdit();
							this.CurrentItem.FoldersToMigrate.First(item => item.IsAvailableToMigrate).IsSelectedToMigrate = true;
							this.CurrentItem.FoldersToMigrate.First(item => item.IsAvailableToMigrate).EndEdit();
						}

						break;
					}	

				// Page de choix de migration des données (liens et/ou plots)
				case "DataChoice":
					{
						stepId = WizardCustomerMigrationModule.DataChoice;

						// Every time this step is entered, the data scope is reset to plots and
						// actions.
						this.CurrentEntity.DataToMigrate = DataToMigrateKind.PlotAndAction;
						
						// Définition de l'année de démarrage conseillée
						if(DateTime.Today.Month < 8) // Pour std : on commence en août
						{
							this._defaultStartingHarvestYear = DateTime.Today.Year - 5;
						}
						else
						{
							this._defaultStartingHarvestYear = DateTime.Today.Year - 4;
						}
						
						int startingHarvestYear = ((NeedCustomerMigrationParametersEventArgs)this._customerMigrationVisualCommunication.GetStartingHarvestYear()).CustomerMigrationParameters.StartingHarvestYear;
						int endingHarvestYear = ((NeedCustomerMigrationParametersEventArgs)this._customerMigrationVisualCommunication.GetEndingHarvestYear()).CustomerMigrationParameters.EndingHarvestYear;

						// The default is clamped to the range the engine reports. If the engine's
						// first year is later than the default, or a group application is
						// selected, the engine's first year is used. If the engine's last year is
						// earlier than the default, that last year is used. For example, with a
						// default of 2019 and a range of 2021–2023, the result is 2021.
						if (startingHarvestYear > this._defaultStartingHarvestYear || this.CurrentEntity.ApplicationToMigrates.First(item => item.IsApplicationSelected).ApplicationToMigrateKind == ApplicationToMigrateKind.Group)
						{
							this._defaultStartingHarvestYear = startingHarvestYear;
						}
						else if (endingHarvestYear < this._defaultStartingHarvestYear)
						{
							this._defaultStartingHarvestYear = endingHarvestYear;
						}

						// The harvest year lookup cache is cleared so that the list is rebuilt for
						// the new range before the starting year is set.
						this.InstanceFor<Cache<int, LookupMigrationHarvestYear>>(LookupMigrationHarvestYearModule.LookupMigrationHarvestYearCacheDescription).Clear();
						this.CurrentEntity.StartingHarvestYear = this._defaultStartingHarvestYear;

						break;
					}

				// Page de migration
				case "Migration":
					{
						stepId = WizardCustomerMigrationModule.Migration;

						break;
					}

				// Page de résumé de la migration
				case "Log":
					{	
						// On annule le gauge si le traitement est terminé
						this.WizardWaitManager.Stop();

						stepId = WizardCustomerMigrationModule.Log;

						// On ajoute les données des log avec le descriptif en page résumé
						this.CurrentItem.ComputeReportInfos(this._customerMigrationVisualCommunication.OnNeedReport());
						break;
					}

				// Page inconnue donc on continue
				default:
					{
						stepId = WizardCustomerMigrationModule.Unknown;
						break;
					}
			}

			// Si c'est la page de mise à jour du log
			if (stepId == WizardCustomerMigrationModule.UpdateReferential)
			{
				// Mise à jour du référentiel
                var businessResult = TaskPVLauncherManager.ExecuteTaskPV(TaskPVRule.ReferentialSyncId, new TaskPVParameters { TaskPVExecutionMode = TaskPVExecutionMode.Continuous });
			    this.CurrentItem.BeginEdit();
				// The referential is considered OK only when the sync result has no violations.
				// The flag is set inside BeginEdit/EndEdit so the change goes through the item's
				// edit cycle.
				this.CurrentItem.IsUpdateReferentialOK = !businessResult.HasViolations();
				this.CurrentItem.EndEdit();

				// On avance plus loin dans le wizard
				this.WizardManager_NextExecuted(null, null);
			}
			else
			{
				this.WizardManager.GotoStep(stepId);
			}
		}

		/// <summary>
		/// Envoi de l'évènement de lancement du wizard
		/// </summary>
		private void CustomerMigrationVisualCommunication_NeedWizardStart(object sender, EventArgs e)
		{
			// Lancement du wizard
			if (this.NeedWizardStart != null)
			{
				EventArgs args = new EventArgs();
				this.NeedWizardStart(this, args);
			}
		}

		#region WizardPages Commands

		/// <summary>
		/// Envoi de l'évènement de changement d'étape au moteur
		/// </summary>
		public void NextStep()
		{
			this._customerMigrationVisualCommunication.NextStep();
		}

		#endregion

		#region WizardManager Commands

		/// <summary>
		/// Indique si le bouton Suivant est autorisé en fonction de la page active
		/// </summary>
		private void WizardManager_CanNextExecute(object sender, WizardCanExecuteEventArgs e)
		{
			e.CanExecute = false;

			if (this.WizardManager.CurrentStep != null && this.WizardManager.CurrentStep.Id != null)
			{
				switch (this.WizardManager.CurrentStep.Id.Id)
				{
					case "Welcome":
						{
							e.CanExecute = true;
							break;
						}

					case "ApplicationChoice":
						{
							e.CanExecute = true;
							break;
						}

					case "FoldersChoice":
						{
							// On vérifie qu'un dossier à migrer a été sélectionné
							if (this._selectedFolders.Count > 0)
							{
								e.CanExecute = true;
							}
							
							break;
						}

					case "DataChoice":
						{
							e.CanExecute = true;
							break;
						}

					case "Migration":
						{
							e.CanExecute = false;
							break;
						}

					case "Gauge":
						{
							e.CanExecute = false;
							break;
						}

					case "Log":
						{
							e.CanExecute = false;
							break;
						}
				}
			}
		}

		/// <summary>
		/// Indique si le bouton Annuler est autorisé en fonction de la page active
		/// </summary>
		private void WizardManager_CanCancelExecute(object sender, WizardCanExecuteEventArgs e)
		{
			e.CanExecute = false;

			if (this.WizardManager.CurrentStep != null && this.WizardManager.CurrentStep.Id != null)
			{
				switch (this.WizardManager.CurrentStep.Id.Id)
				{
					case "Welcome":
						{
							e.CanExecute = true;
							break;
						}

					case "ApplicationChoice":
						{
							e.CanExecute = true;
							break;
						}

					case "FoldersChoice":
						{
							e.CanExecute = true;
							break;
						}

					case "DataChoice":
						{
							e.CanExecute = true;
							break;
						}

					case "Migration":
						{
							e.CanExecute = true;
							break;
						}

					case "Gauge":
						{
							e.CanExecute = false;
							break;
						}

					case "Log":
						{
							e.CanExecute = false;
							break;
						}
				}
			}
		}

		/// <summary>
		/// Indique si le bouton Précédent est autorisé en fonction de la page active
		/// </summary>
		private void WizardManager_CanPreviousExecute(object sender, WizardCanExecuteEventArgs e)
		{
			e.CanExecute = false;

			if (this.WizardManager.CurrentStep != null && this.WizardManager.CurrentStep.Id != null)
			{
				switch (this.WizardManager.CurrentStep.Id.Id)
				{
					case "Welcome":
						{
							e.CanExecute = false;
							break;
						}

					case "ApplicationChoice":
						{
							e.CanExecute = true;
							break;
						}

					case "FoldersChoice":
						{
							e.CanExecute = true;
							break;
						}

					case "DataChoice":
						{
							e.CanExecute = true;
							break;
						}

					case "Migration":
						{
							e.CanExecute = true;
							break;
						}

					case "Gauge":
						{
							e.CanExecute = false;
							break;
						}

					case "Log":
						{
							e.CanExecute = false;
							break;
						}
				}
			}
		}

		/// <summary>
		/// Indique si le bouton Terminer est autorisé en fonction de la page active
		/// </summary>
		private void WizardManager_CanFinishExecute(object sender, WizardCanExecuteEventArgs e)
		{
			e.CanExecute = false;

			if (this.WizardManager.CurrentStep != null && this.WizardManager.CurrentStep.Id != null)
			{
				if (this.WizardManager.CurrentStep.Id.Id == "Log")
				{
					e.CanExecute = true;
				}
			}
		}

		/// <summary>
		/// Comportement associé à l'évènement NextExecuted lié au bouton Suivant
		/// </summary>
		private void WizardManager_NextExecuted(object sender, EventArgs e)
		{
			// Sélection de l'application uniquement en prévisualisation
			if (this.WizardManager.CurrentStep != null && this.WizardManager.CurrentStep.Id.Id == "ApplicationChoice")
			{
				foreach (ApplicationToMigrate appli in this.CurrentEntity.ApplicationToMigrates)
				{
					// Only the application under the list cursor stays selected, and all others
					// are cleared. _isLastApplicationSelected records whether that same
					// application was already selected, which lets FoldersChoice keep its previous
					// selection.
					if (this.CurrentItem.ApplicationToMigrates.CurrentItem.ApplicationToMigrateKind == appli.ApplicationToMigrateKind)
					{
						if (appli.IsApplicationSelected)
						{
							this._isLastApplicationSelected = true;
						}
						else
						{
							appli.IsApplicationSelected = true;
							this._isLastApplicationSelected = false;
						}
					}
					else
					{
						appli.IsApplicationSelected = false;
					}
				}
			}

			// Sauve l'état de l'Instance avant le premier changement
			this.Manager.SaveExecutedDefault(this);

			try
			{
				// The wait status is always turned off in the finally block, even if the engine
				// throws.
				Wait.EnableWaitStatus();

				this._customerMigrationVisualCommunication.NextStep();
			}
			finally
			{
				Wait.DisableWaitStatus();
			}
		}

		/// <summary>
		/// Comportement associé à l'évènement WizardManagerPreviewCancelExecuted
		/// </summary>
		private void WizardManager_PreviewCancelExecuted(object sender, CancelEventArgs e)
		{
			// Confirming the cancel also cancels the pending edit before the engine is told to
			// stop. Declining keeps the wizard where it is.
			if (DialogBox.ShowCancelingWarning(String.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.CancelConfirmationWarning"), InformationHelper.GetApplicationName())) == MessageBoxResult.Yes)
			{
				e.Cancel = false;
				this.CancelEdit();
			}
			else
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Comportement associé à l'évènement WizardManagerCancelExecuted
		/// </summary>
		private void WizardManager_CancelExecuted(object sender, WizardFinishEventArgs e)
		{
			// avertissement du moteur pour arrêter la migration client
			this._customerMigrationVisualCommunication.Cancel();
		}

		/// <summary>
		/// Comportement associé à l'évènement WizardManagerAfterPrevious
		/// </summary>
		private void WizardManager_AfterPrevious(object sender, EventArgs e)
		{
			// On envoi au CoreEngine l'étape sur laquelle on revient
			this._customerMigrationVisualCommunication.PreviousStep(this.WizardManager.CurrentStep.Id.Id);

			// Going back ends any open folder edit so that the previous page starts from a
			// committed state.
			if (this.CurrentItem.FoldersToMigrate != null && this.CurrentItem.FoldersToMigrate.EditState != EditState.None)
			{
				this.CurrentItem.FoldersToMigrate.EndEdit();
			}
		}

		/// <summary>
		/// Comportement associé à l'évènement WizardManager_FinishExecuted
		/// </summary>
		private void WizardManager_FinishExecuted(object sender, WizardFinishEventArgs e)
		{
			// On stoppe le wizard
			this.WizardManager.Stop();
		}

		#endregion

		#region Folder methods

		/// <summary>
		/// Indique si l'utilisateur gère plusieurs exploitation
		/// </summary>
		/// <returns></returns>
		private static bool IsMultiFarming()
		{
			Boolean isFunctionPackageElevageOrAremoniaExists;
			var def = FunctionManagerClientHelper.GetSolutionCustomerKind();
			if (def == CustomerKind.InformaticProvider)
			{
				// Fonction élevage
				if (FunctionManager.Instance.GetFunction("19").RightType == RightType.NoAccess)
				{
					isFunctionPackageElevageOrAremoniaExists = false;
				}
				else
				{
					isFunctionPackageElevageOrAremoniaExists = true;
				}
			}
			else if (def == CustomerKind.Farming)
			{
				if (FunctionManagerClientHelper.GetUserThirdUserKind(FunctionManager.Instance) == ThirdUserKind.Provider) // provider
				{
					if (FunctionManager.Instance.GetFunction("19").RightType == RightType.NoAccess)
					{
						isFunctionPackageElevageOrAremoniaExists = false;
					}
					else
					{
						isFunctionPackageElevageOrAremoniaExists = true;
					}
				}
				else if (FunctionManagerClientHelper.GetUserThirdUserKind(FunctionManager.Instance) == ThirdUserKind.Farmer) // farmer
				{
					if ((FunctionManager.Instance.GetFunction("19").RightType == RightType.NoAccess) && (FunctionManager.Instance.GetFunction("127").RightType == RightType.NoAccess))
					{
						isFunctionPackageElevageOrAremoniaExists = false;
					}
					else
					{
						isFunctionPackageElevageOrAremoniaExists = true;
					}
				}
				else // Scientist ou non spécifié
				{
					isFunctionPackageElevageOrAremoniaExists = false;
				}
			}
			else
			{
				isFunctionPackageElevageOrAremoniaExists = false;
			}

			return isFunctionPackageElevageOrAremoniaExists;
		}

		/// <summary>
		/// Initialise les dossiers à migrer 
		/// </summary>
		private void InitFolderRequirements()
		{
			// Dictionnaire des exigences pour permettre l'affichage des dossiers
			this._dicFoldersToMigrateRequirements = new Dictionary<ApplicationToMigrateKind, FolderToMigrateRequirements>();

			// Initialisation du dictionnaire
			this._dicFoldersToMigrateRequirements.Add(ApplicationToMigrateKind.AremoniaExploitation, new FolderToMigrateRequirements(new List<string>() { "FRA", "FR" }, new Version(8, 19), true));
			// Each application kind maps to its accepted country codes and minimum folder version.
			// The mobile solution accepts only the solution's own country code.
			this._dicFoldersToMigrateRequirements.Add(ApplicationToMigrateKind.GenesExploitation, new FolderToMigrateRequirements(new List<string>() { "FRA", "FR" }, new Version(8, 19), true));
			this._dicFoldersToMigrateRequirements.Add(ApplicationToMigrateKind.Group, new FolderToMigrateRequirements(new List<string>() { "FRA", "FR" }, new Version(13, 0), true));
			this._dicFoldersToMigrateRequirements.Add(ApplicationToMigrateKind.MobileSolutionExploitation, new FolderToMigrateRequirements(new List<string>() {FunctionManagerClientHelper.GetSolutionCountryCode()}, new Version(8,49), true));
		}

		/// <summary>
		/// Vérifie que le dossier correspond au pré-requis de migration selon le type d'application
		/// ou un message d'erreur est renseigné
		/// </summary>
		/// <param name="appli">Application sélectionnée</param>
		/// <param name="folderViewToMatch">Dossier candidat à la migration</param>
		public Boolean MatchFolder(ApplicationToMigrate appli, FolderView folderViewToMatch)
		{
			// Récupère les pré-requis en fonction du type d'application
			FolderToMigrateRequirements requirements = this._dicFoldersToMigrateRequirements[appli.ApplicationToMigrateKind];

			// Si le pays du dossier ne correspond pas à ceux attendus
			// -> Alerte : indique que la migration ne doit pas se passer, car les locations seront corrumpus
			string folderCountryCodeIso = null;
			// A three-character country code is converted to its ISO code through the service. Any
			// other length is compared as it is.
			if(folderViewToMatch.Country.Length == 3)
			{
				folderCountryCodeIso = ServiceProviderHelper<ICustomerMigrationService>.Instance.GetCountryCodeIso(folderViewToMatch.Country).Value;
			}
			else
			{
				folderCountryCodeIso = folderViewToMatch.Country;
			}

			// Checks stop at the first failure. Each failure sets the message, turns the row red
			// and raises the general error flag. The flag is never cleared here, so one bad folder
			// keeps it raised until FoldersChoice resets it.
			if (!requirements.CountryCodesSupported.Contains(folderCountryCodeIso))
			{
				// Message d'erreur
				folderViewToMatch.ErrorMessage = ComputeCountryFolderErrorMessage(folderViewToMatch);
				folderViewToMatch.Foreground = System.Drawing.Color.Red.Name;

				// Message d'erreur de niveau 1
				ComputeGeneralErrorMessageOverrideRightType(true);
				return false;
			}

			// Si le numéro de version est inférieur au minimum : incompatible migration client
			if (requirements.VersionMin.CompareTo(new Version(folderViewToMatch.Version)) > 0)
			{
				// Message d'erreur
				folderViewToMatch.ErrorMessage = ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.FoldersChoiceStepVersionError", appli.Name);
				folderViewToMatch.Foreground = System.Drawing.Color.Red.Name;

				// Message d'erreur de niveau 1
				ComputeGeneralErrorMessageOverrideRightType(true);
				return false;
			}

			// Si le dossier n'est pas préparé : incompatible migration client
			if (!folderViewToMatch.IsMigrationPrepared.Value)
			{
				// Message d'erreur
				folderViewToMatch.ErrorMessage = ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.FoldersChoiceStepPreparationError", appli.Name);
				folderViewToMatch.Foreground = System.Drawing.Color.Red.Name;

				// Message d'erreur de niveau 1
				ComputeGeneralErrorMessageOverrideRightType(true);
				return false;
			}

			// Si la valeur de mono/multi exploitation est vide : incompatible migration client
			if (!folderViewToMatch.IsMultiFarming.HasValue)
			{
				// Message d'erreur
				folderViewToMatch.ErrorMessage = ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.FoldersChoiceStepMonoFarmingError", appli.Name);
				folderViewToMatch.Foreground = System.Drawing.Color.Red.Name;

				// Message d'erreur de niveau 1
				ComputeGeneralErrorMessageOverrideRightType(true);
				return false;
			}

			// Si le dossier est en multi exploitation : incompatible migration client
			if (folderViewToMatch.IsMultiFarming.Value)
			{
				if (!WizardCustomerMigrationModule.IsMultiFarming())
				{
					// Message d'erreur
					folderViewToMatch.ErrorMessage = ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.FoldersChoiceStepMonoFarmingError", appli.Name);
					folderViewToMatch.Foreground = System.Drawing.Color.Red.Name;

					// Message d'erreur de niveau 1
					ComputeGeneralErrorMessageOverrideRightType(true);
					return false;
				}
			}

			// Vérification du dossier agriculture et de son domaine
			if (FunctionManagerClientHelper.GetSolutionCustomerKind() == CustomerKind.Farming)
			{
                // Si l'exploitation n'est pas dans le domaine : on ne peut pas migrer vers cette exploitation
                // -> Alerte : indique que la migration ne doit pas se passer, car l'exploitation n'appartient pas au domaine
				if (!folderViewToMatch.IsFarmInDomain.Value)
				{
					// Message d'erreur
					folderViewToMatch.ErrorMessage = ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.FoldersChoiceStepFarmingMissingError", folderViewToMatch.Exploitations[0].Siret);
					folderViewToMatch.Foreground = System.Drawing.Color.Red.Name;

					// Message d'erreur de niveau 1
					ComputeGeneralErrorMessageOverrideRightType(true);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Calcul du message d'erreur lié à une incompatibilité sur le code ISO du dossier
		/// </summary>
		private string ComputeCountryFolderErrorMessage(FolderView folderViewToMatch)
		{
			// Récupération du code ISO
			String countryCodeIso = String.Empty;
			// Converted codes are cached for the module's lifetime. Only non-empty results are
			// stored, so a failed lookup is retried the next time.
			if (this._dicCountryCodeIso == null)
			{
				this._dicCountryCodeIso = new Dictionary<string, string>();
			}

			// Si le code du pays a déjà été converti
			if (this._dicCountryCodeIso.ContainsKey(folderViewToMatch.Country))
			{
				countryCodeIso = this._dicCountryCodeIso[folderViewToMatch.Country];
			}
			else
			{
				// Si le code du pays est un code numérique, on récupère le code ISO 3166-1 alpha2 associé
				if (folderViewToMatch.Country.Length == 3)
				{
					var result = ServiceProviderHelper<ICustomerMigrationService>.Instance.GetCountryCodeIso(folderViewToMatch.Country);
					if (!result.HasViolations() && !String.IsNullOrEmpty(result.Value))
					{
						countryCodeIso = result.Value;
					}
				}
				else
				{
					countryCodeIso = folderViewToMatch.Country;
				}

				// Enregistrement de la valeur dans le dictionnaire
				if (!String.IsNullOrEmpty(countryCodeIso))
				{
					this._dicCountryCodeIso.Add(folderViewToMatch.Country, countryCodeIso);
				}
			}

			// Composition du message d'erreur
			return ApplicationResources.Instance.GetString("Core.Migration.WizardCustomerMigrationForm.FoldersChoiceStepCountryError", this._locationDataProvider.GetCountry(countryCodeIso).Value.Name, this._locationDataProvider.GetCountry(FunctionManagerClientHelper.GetSolutionCountryCode()).Value.Name);
		}

		/// <summary>
		/// Informe la gestion des droits relative à un message d'erreur générale lié au dossier
		/// </summary>
		/// <param name="hasError">True si un message d'erreur est levé pour l'un des dossiers</param>
		private void ComputeGeneralErrorMessageOverrideRightType(Boolean hasError)
		{
			if (hasError)
			{
				this.GeneralErrorMessageOverrideRightType = RightType.FullAccess;
			}
			else
			{
				this.GeneralErrorMessageOverrideRightType = RightType.NoAccess;
			}
		}

		#endregion

		#region Gauge methods

		/// <summary>
		/// Lancement de la jauge si le traitement se termine alors que celle-ci n'est pas affichée
		/// </summary>
		private void WizardWaitManager_TreatmentFinished(object sender, EventArgs e)
		{
			// Si le traitement se termine avant que la jauge ne s'affiche l'utilisateur doit voir la jauge
			if (!this.WizardWaitManager.IsWaitIndeterminate || this.WizardWaitManager.IsCanceled)
			{
				System.Windows.Forms.Application.DoEvents();
				Thread.Sleep(500);
			}
		}

		/// <summary>
		/// Lors d'une demande d'annulation de jauge, on transmet l'information au engine
		/// </summary>
		private void WizardWaitManager_IsCancelledChanged(object sender, EventArgs e)
		{
			// Pour prévenir que l'utilisateur a annulé, parce que parfois on a du mal à le savoir
			this._importVisualCommunication.IsUserCancelled = true;
			this._customerMigrationVisualCommunication.IsUserCancelled = true;
		}

		/// <summary>
		/// Remplacement du callback du traitement au niveau de la gauge du module
		/// </summary>
		private void ImportVisualCommunication_IETreatmentCallbackChanged(object sender, EventArgs e)
		{
			if (this.WizardWaitManager != null)
			{
				// The callback is read again whenever the import engine changes it, so the gauge
				// always runs the engine's current treatment.
				this.WizardWaitManager.UniqueTreatmentCallback = this.MigrationTreatmentCallback;
			}
		}

		/// <summary>
		/// Permet de récupérer la méthode de callback du moteur d'import/export pour les gauges de traitement sur les import/export
		/// </summary>
		public DoWorkEventHandler MigrationTreatmentCallback
		{
			get
			{
				if (this._importVisualCommunication != null)
				{
					return this._importVisualCommunication.IETreatmentCallback;
				}
				else
				{
					return null;
				}
			}
		}

		#endregion

		#region Report methods

		/// <summary>
		/// Déclenchement de l'évènement ReportClosed
		/// </summary>
		private void OnReportClosed()
		{
			if (this.ReportClosed != null)
			{
				EventArgs e = new EventArgs();
				this.ReportClosed(this, e);
			}
		}

		/// <summary>
		/// Command Property d'entités liée: Rapport associé à une migration client
		/// </summary>
		public ViewCommand ReportButtonCommand
		{
			get
			{
				return this.GetValue(ReportButtonCommandProperty);
			}
		}
		public static readonly ViewBase<ItemOfEntity<CustomerMigrationParameters>>.ViewCommandProperty<WizardCustomerMigrationModule> ReportButtonCommandProperty = new ViewBase<ItemOfEntity<CustomerMigrationParameters>>.ViewCommandProperty<WizardCustomerMigrationModule>
		(
		"ReportButtonCommand",
		delegate(object sender, ViewCommandExecutedEventArgs<WizardCustomerMigrationModule> e)
		{
			// Création du post-traitant associé au rapport
			BusinessResult result;
			DocumentParametersBase docParam = new DocumentParametersBase();
			// The document is looked up by its code. If the lookup reports violations, no preview
			// is launched and ReportClosed is not raised.
			Guid documentId = e.EntityView.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).CodeToKey(EnumHelperPV.StringValueOf(DocumentCodes.CustomerMigrationDocument), out result);

			// Ajout du log migration client comme filtre des documents appelés
			Guid idTaskPVLog = e.EntityView._customerMigrationVisualCommunication.GetTaskPVLogId();
			SelectedConceptParameters dicConcept = new SelectedConceptParameters { ReportConceptKind = ReportConceptKinds.Category, SelectedIds = new List<Guid> { e.EntityView.CurrentItem.Id }, SortedColumns = null };
			docParam.SelectedConceptDictionary = new Dictionary<ReportConceptKinds, SelectedConceptParameters>();
			docParam.SelectedConceptDictionary.Add(ReportConceptKinds.Category, dicConcept);
			docParam.DataContext = null;

			// Ajout des données complémentaires
			UniqueFieldsParameters ufp = new UniqueFieldsParameters();
			// The plain text of the summary document is passed to the report as the migration
			// status.
			ufp.MigrationStatut = new TextRange(e.EntityView.CurrentItem.ReportDocument.ContentStart, e.EntityView.CurrentItem.ReportDocument.ContentEnd).Text;
			ufp.PageNumberDisplayed = 1;

			string[] argv = Environment.GetCommandLineArgs();
			if (argv != null)
			{
				foreach (string arg in argv)
				{
					// SetSystemDateTime is set only when the process was started with exactly this
					// argument.
					if (arg == "/R:SetSystemDateTime")
					{
						ufp.SetSystemDateTime = 1;
					}
				}
			}

			// Version de l'application
			Version applicationVersion = ((ApplicationBase)Lanlavik.Progiciel.Windows.Application.Current).ApplicationVersion;
			// Only major.minor is printed, for example "8.49".
			ufp.ApplicationVersion = applicationVersion.Major.ToString(CultureInfo.CurrentCulture) + "." + applicationVersion.Minor.ToString(CultureInfo.CurrentCulture);

			docParam.UniqueFieldsParameters = ufp;

			// paramètres d'appels
			TaskPVParameters taskPVParameters = new PrintingTaskPVParameters();

			// lancement du wizard d'impression si un document est trouvé
			if (!result.HasViolations())
			{
				string documentName = e.EntityView.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(documentId).Name;

				docParam.DocumentIds = new List<Guid>() { documentId };
				docParam.TaskPVLogIds = new List<Guid>() { idTaskPVLog };

				// Envoi de la NCI
				((PrintingTaskPVParameters)taskPVParameters).DocumentParameters = docParam;
				((TaskPVParameters)taskPVParameters).TaskPVId = documentId;
				((PrintingTaskPVParameters)taskPVParameters).DocumentName = documentName;
				((PrintingTaskPVParameters)taskPVParameters).PrintingKind = PrintingKinds.Preview;
				((PrintingTaskPVParameters)taskPVParameters).DocumentKind = DocumentKinds.MigrationTrace;

				result = TaskPVLauncherManager.ExecuteTaskPV(((TaskPVParameters)taskPVParameters).TaskPVId, (TaskPVParameters)taskPVParameters);

				(sender as WizardCustomerMigrationModule).OnReportClosed();
			}
		}
		);
		#endregion
	}
}
