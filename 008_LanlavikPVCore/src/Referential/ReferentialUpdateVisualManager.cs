/*
 * Runs a referential synchronization as a scheduled task, silently in asynchronous mode or through
 * a wizard dialog in the other modes. Execute checks the user's right for the task, then validates
 * versions with CheckReferentialVersions. It stores the returned synchronization and service
 * providers on the instance, where ParamChanged and the report command later read them. During a
 * run, the SyncManager handlers update the concept name and progress, notify list views of changed
 * data, and either move the wizard to the report step or press Finish. In asynchronous mode the
 * queue task status is written back at the end.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Runtime.InteropServices;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.Progiciel.Task;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Sync;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.Target;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Host;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Lanlavik.PV.Core.Referential
{
	public class ReferentialUpdateVisualManager : ReferentialUpdateManager, ITaskPVManager
	{
		#region Constantes
		/// <summary>
		/// The two wizard steps used here: progress while synchronizing, and report after errors or
		/// violations. Step comparisons elsewhere use their inner Id.
		/// </summary>
		public static readonly WizardStepId ReportStepId = new WizardStepId("ReportStepId");
		public static readonly WizardStepId ProgressStepId = new WizardStepId("ProgressStepId");
		#endregion

		#region Attributs
		private ReferentialUpdateForm _referentialUpdateForm = null;
		/// <summary>
		/// Set by Execute from CheckReferentialVersions. ParamChanged reads it to run the
		/// synchronization, and the report command reads it for its id.
		/// </summary>
		private Synchronization _synchronization = null;

		private WizardManager _wizardManager = null;

		private UIDelegateCommand _referentialUpdateReportCommand = null;

		#endregion

		#region Propriétés
		/// <summary>
		/// Filled by CheckReferentialVersions and passed to both SyncManager.Execute calls in this
		/// class.
		/// </summary>
		protected ServiceProvider SyncClientServiceProvider { get; set; }
		protected ServiceProvider SyncServerServiceProvider { get; set; }

		public UIDelegateCommand ReferentialUpdateReportCommand
		{
			get
			{
				if (_referentialUpdateReportCommand == null)
				{
					// The handler builds the synchronization report and depends on
					// _synchronization having been set by Execute.
					_referentialUpdateReportCommand = new UIDelegateCommand("ReferentialUpdateReportCommand", typeof(ReferentialUpdateVisualManager), ReferentialUpdateReportCommandExecuted);
				}
				return _referentialUpdateReportCommand;
			}
		}
		public ReferentialUpdateForm ReferentialUpdateForm
		{
			get
			{
				// Created on first access. The constructor touches this property and
				// WizardManager, so both exist before Execute runs.
				if (_referentialUpdateForm == null)
				{
					_referentialUpdateForm = new ReferentialUpdateForm();
				}
				return _referentialUpdateForm;
			}
		}

		public WizardManager WizardManager
		{
			get
			{
				if (_wizardManager == null)
				{
					_wizardManager = new WizardManager();
				}
				return _wizardManager;
			}
		}
		#endregion

		#region Constructeurs
		/// <summary>
		/// Wires form, SyncManager and wizard events once per instance and starts the wizard on the
		/// progress step, so an opened dialog shows progress first.
		/// </summary>
		public ReferentialUpdateVisualManager()
			: base()
		{
			// Écoute des événements
			ReferentialUpdateForm.ParamChanged += new EventHandler<ParamChangeEventArgs>(this.ReferentialUpdateForm_ParamChanged);

			// Écoute des événements du SyncManager
			SyncManager.ErrorOccured += new EventHandler<ErrorOccuredEventArgs>(SyncManager_ErrorOccured);
			SyncManager.TaskExecuted += new EventHandler<TaskExecutedEventArgs>(SyncManager_TaskExecuted);
			SyncManager.TaskExecuting += new EventHandler<TaskExecutingEventArgs>(SyncManager_TaskExecuting);
			SyncManager.SynchronizationExecuted += new EventHandler<SynchronizationExecutedEventArgs>(SyncManager_SynchronizationExecuted);

			// WizardManager
			WizardManager.CanCancelExecute += new EventHandler<WizardCanExecuteEventArgs>(WizardManager_CanCancelExecute);
			WizardManager.CanPreviousExecute += new EventHandler<WizardCanExecuteEventArgs>(WizardManager_CanPreviousExecute);
			WizardManager.CanNextExecute += new EventHandler<WizardCanExecuteEventArgs>(WizardManager_CanNextExecute);
			WizardManager.CanFinishExecute += new EventHandler<WizardCanExecuteEventArgs>(this.WizardManager_CanFinishExecute);

			// Etape de synchro
			WizardManager.GotoStep(ProgressStepId);
		}
		#endregion

		#region Méthodes publiques
		public void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult)
		{
			ParameterHelper.CheckNullParameter(parameters, "parameters");

			// Récupération de l'élément de planification
			TaskPVParameters taskParameters = parameters as TaskPVParameters;

			Guid queueId = taskPVInstance.TaskQueueId;

			Rights.Function visualisationFunction = null;
			// Each task id maps to a function code, and the user's right on that function gates
			// the whole run. Any other task id, or no right at all, ends Execute before the queue
			// status is touched.
			if(taskPVInstance.TaskPV.Id == TaskPVRule.PreReferentialSyncId)
			{
				visualisationFunction = FunctionManager.Instance.GetFunction("10255");
			}
			else if (taskPVInstance.TaskPV.Id == TaskPVRule.ReferentialSyncId)
			{
				visualisationFunction = FunctionManager.Instance.GetFunction("10233");
			}

			//gestion droits
			if (visualisationFunction == null || visualisationFunction.RightType == Rights.RightType.None)
				return;

			//Si mode silencieux et que la tâche fonctionne en asynchrone, on passe la planification en mode exécution à l'état "En cours"
			if (taskParameters.TaskPVExecutionMode == TaskPVExecutionMode.Asynchronous)
			{
				businessResult.Merge(ServiceProviderHelper<ITaskManagerService>.Instance.UpdateQueueTaskStatus(queueId, QueueTaskStatus.Running));
			}

			//On récupère les versions (demande synchro ferme, versions du référentiel serveur)
			Synchronization sync = null;
			String errorMessage = "";
			ServiceProvider syncClientServiceProvider = null;
			ServiceProvider syncServerServiceProvider = null;
			Boolean isValid;

			try
			{
				// The wait cursor covers only the version check. The inner finally turns it off
				// even if the check throws.
				Wait.EnableWaitStatus();
				try
				{
					// The check returns the synchronization and both providers through ref
					// parameters. They are kept on the instance because event handlers and the
					// report command run later without access to these locals.
					isValid = CheckReferentialVersions(taskPVInstance.TaskPV.Id, taskPVInstance.Id, taskParameters, ref sync, ref syncClientServiceProvider, ref syncServerServiceProvider, ref errorMessage, businessResult);
					this._synchronization = sync;
					this.SyncClientServiceProvider = syncClientServiceProvider;
					this.SyncServerServiceProvider = syncServerServiceProvider;
				}
				finally
				{
					Wait.DisableWaitStatus();
				}

				// The form's DataContext is this manager and its wizard control's Manager is
				// WizardManager, so bindings inside the form resolve against these objects.
				Binding bindingReferential = new Binding();
				bindingReferential.Source = this;
				ReferentialUpdateForm.SetBinding(FrameworkElement.DataContextProperty, bindingReferential);
				Binding binding = new Binding();
				binding.Source = WizardManager;
				ReferentialUpdateForm.xWizard.SetBinding(WizardControl.ManagerProperty, binding);

				//Préparation et exécution de la task
				Lanlavik.Data.Task.QueueTaskStatus status = QueueTaskStatus.Waiting;
				string report = string.Empty;

				// A failed check with violations is an error. Without violations, an asynchronous
				// run ends Finished, not Error, with the message as its report.
				if (!isValid)
				{
					if (businessResult.HasViolations())
					{
						if (taskParameters.TaskPVExecutionMode == TaskPVExecutionMode.Asynchronous)
						{
							status = QueueTaskStatus.Error;
							report = ApplicationResources.Instance.GetString("Core.Referential.Message.ReferentialUpdateImpossible");
						}
						else
						{
							// Non-asynchronous modes open the dialog directly on the report step
							// so the violations are visible.
							WizardManager.GotoStep(ReportStepId);
							ReferentialUpdateForm.ShowDialog(DialogHostButton.OK);
						}
					}
					else
					{
						//Si mode visuel manuel OU asynchronous (MAJ OK) - alors affichage des erreurs
						switch (taskParameters.TaskPVExecutionMode)
						{
							// Synchronous mode has no case here, so a failed check without
							// violations ends with no message and no status change.
							case TaskPVExecutionMode.Manual:
								{
									//Si le mode silencieux ou le mode de réception de message silencieux est activé on ne valide pas les messages
									if (PVContextManager.IsSilentMode)
										break;

									String text = String.Empty;

									// The message from the check is used only when a client
									// referential exists; otherwise the generic update-impossible
									// text is shown.
									if (SyncClientReferential != null)
									{
										text = errorMessage;
									}
									else
									{
										text = ApplicationResources.Instance.GetString("Core.Referential.Message.ReferentialUpdateImpossible");
									}

									DialogBox.ShowMessage(text);
								}
								break;
							case TaskPVExecutionMode.Asynchronous:
								{
									//On met à jour la queuetask avec un message d'erreur
									status = QueueTaskStatus.Finished;

									if (SyncClientReferential != null)
									{
										report = errorMessage;
									}
									else
									{
										report = ApplicationResources.Instance.GetString("Core.Referential.Message.ReferentialUpdateImpossible");
									}
								}

								break;
						}
					}
				}
				else
				{
					// Only an interactive synchronous run asks for confirmation. Declining returns
					// before any synchronization, and the outer finally still closes the form.
					if (taskParameters.TaskPVExecutionMode == TaskPVExecutionMode.Synchronous && PVContextManager.IsVisualMode && !PVContextManager.IsSilentMode)
					{
						if (DialogBox.Confirm(ApplicationResources.Instance.GetString("Core.Referential.Message.ReferentialUpdateValidation")) != MessageBoxResult.OK)
						{
							return;
						}
					}

					//Si la task est exécutée de manière silencieuse, on réalise une synchronisation forcée sans affichage d'erreur
					if (taskParameters.TaskPVExecutionMode == TaskPVExecutionMode.Asynchronous)
					{
						// Synchronizes directly without showing the form. The first task with
						// status Failed switches the outcome to Error and stops the scan.
						Dictionary<SyncTask, TaskExecutionInfos> resultSync = SyncManager.Execute(this._synchronization, new SyncFilter(), SyncClientServiceProvider, SyncServerServiceProvider, businessResult);

						//Si une erreur est survenue lors de la synchro, on bascule le report en erreur
						foreach (SyncTask syncTask in resultSync.Keys)
						{
							if (resultSync[syncTask].Status == SyncTaskStatus.Failed)
							{
								status = QueueTaskStatus.Error;
								report = ApplicationResources.Instance.GetString("Core.Referential.Message.ReferentialUpdateFailed");
								break;
							}
						}
					}
					else
					{
						// Other modes open the wizard on its progress step. The only other
						// synchronization call in this class is in
						// ReferentialUpdateForm_ParamChanged, and the SyncManager handlers then
						// move the wizard on.
						ReferentialUpdateForm.ShowDialog(DialogHostButton.OK);
					}

					if (taskParameters.TaskPVExecutionMode == TaskPVExecutionMode.Asynchronous && status == QueueTaskStatus.Waiting)
					{
						status = QueueTaskStatus.Finished;
						report = ApplicationResources.Instance.GetString("Core.Referential.Message.ReferentialUpdateSucceeded");
					}
				}

				//on met à jour la queue task
				if (taskParameters.TaskPVExecutionMode == TaskPVExecutionMode.Asynchronous)
				{
					businessResult.Merge(ServiceProviderHelper<ITaskManagerService>.Instance.UpdateQueueTasksStatus(new HashSet<Guid>(new Guid[] { queueId }), status, report));
				}
			}
			finally
			{
				// Runs on every exit from inside the try, including the return after a declined
				// confirmation and any exception.
				ReferentialUpdateForm.Close();
			}
		}

		private void ReferentialUpdateForm_ParamChanged(object sender, ParamChangeEventArgs e)
		{
			// Synchronizes only while the wizard is on the progress step, so a parameter change on
			// the report step starts no new run.
			if (WizardManager.CurrentStep.Id.Id == ProgressStepId.Id)
			{
				BusinessResult businessResult = new BusinessResult();

				SyncManager.Execute(this._synchronization, new SyncFilter(), this.SyncClientServiceProvider, this.SyncServerServiceProvider, businessResult);
			}
		}

		#endregion

		#region Gestion du SyncManager
		void SyncManager_SynchronizationExecuted(object sender, SynchronizationExecutedEventArgs e)
		{
			// Violations keep the dialog on the report step. A clean result stops the wizard and
			// runs the bound wizard control's Finish command.
			if (e.BusinessResult.HasViolations())
			{
				this.WizardManager.GotoStep(ReportStepId);
			}
			else
			{
				this.WizardManager.Stop();

				(this.WizardManager.WizardControl as WizardControl).FinishCommand.Execute(null);
			}
		}

		void SyncManager_TaskExecuting(object sender, TaskExecutingEventArgs e)
		{
			// Shows the localized name of the concept being synchronized and refreshes the wizard
			// so the label changes during the run.
			ReferentialUpdateForm.ConceptName = EnumHelper.GetResourceString(e.Task.Concept);

			ReferentialUpdateForm.xWizard.RefreshVisual();
		}

		void SyncManager_TaskExecuted(object sender, TaskExecutedEventArgs e)
		{
			//Si la synchro inversée a réalisé des items alors on notifie les vues
			if (e.Task.Direction != SyncDirection.ToClient)
			{
				switch (e.Task.Concept)
				{
					case SyncConcept.Crop:
						SyncManager.InstanceFor(ListDataChangedNotifierDescriptions.CropDataNotifierChangedDescription).Notify(new CropDataChangedNotifierEventArgs());
						break;
					case SyncConcept.Variety:
						SyncManager.InstanceFor(ListDataChangedNotifierDescriptions.VarietyDataNotifierChangedDescription).Notify(new VarietyDataChangedNotifierEventArgs());
						break;
					case SyncConcept.GrowthStage:
						SyncManager.InstanceFor(ListDataChangedNotifierDescriptions.GrowthStageDataNotifierChangedDescription).Notify(new GrowthStageDataChangedNotifierEventArgs());
						break;
					case SyncConcept.Phyto:
						SyncManager.InstanceFor(SupplyDataChangedNotifierDescriptions.PhytoDataChangedNotifierDescription).Notify(new DataChangedNotifierEventArgs()
						{
							Action = StateContextInfoLevel.Reference,
						});
						break;
					case SyncConcept.Fertilizer:
						SyncManager.InstanceFor(SupplyDataChangedNotifierDescriptions.FertilizerDataChangedNotifierDescription).Notify(new DataChangedNotifierEventArgs()
						{
							Action = StateContextInfoLevel.Reference,
						});
						break;
					case SyncConcept.Target:
						SyncManager.InstanceFor(ListDataChangedNotifierDescriptions.TargetDataNotifierChangedDescription).Notify(new TargetDataChangedNotifierEventArgs());
						break;
				}
			}
			ReferentialUpdateForm.Position = e.StatePercent;
			ReferentialUpdateForm.xWizard.RefreshVisual();
		}

		void SyncManager_ErrorOccured(object sender, ErrorOccuredEventArgs e)
		{
			// Any SyncManager error moves the wizard to the report step, where CanFinishExecute
			// allows Finish.
			this.WizardManager.GotoStep(ReportStepId);
		}
		#endregion

		#region Gestion des commandes
		private void ReferentialUpdateReportCommandExecuted(object parameter)
		{
			String firstName = String.Empty;
			String userName = String.Empty;

			// Récupération de l'utilisateur authentifié
			if (PVContextManager.AuthenticatedUser != null && !String.IsNullOrEmpty(PVContextManager.AuthenticatedUser.FirstName))
			{
				firstName = PVContextManager.AuthenticatedUser.FirstName;
			}
			if (PVContextManager.AuthenticatedUser != null && !String.IsNullOrEmpty(PVContextManager.AuthenticatedUser.LastName))
			{
				userName = PVContextManager.AuthenticatedUser.LastName;
			}

			// The report covers only the synchronization kept by Execute. Violations from building
			// it are shown, and focus then returns to the form.
			BusinessResult result = SyncUIHelper.ShowReport(new List<Guid>
			{
				this._synchronization.Id
			}, new UniqueFieldsParameters()
			{
				UserFullName = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0} {1}", firstName, userName),
				PageNumberDisplayed = 1
			}, DocumentCodes.Synchronization, ReportConceptKinds.Synchronization);

			UIBusinessResultHelper.ShowViolations(result, false);

			FocusHelper.DelayedFocus((UIElement)ReferentialUpdateForm);
		}
		#endregion

		#region WizardManager
		void WizardManager_CanFinishExecute(object sender, WizardCanExecuteEventArgs e)
		{
			// Finish is allowed on the report step or once the wizard reports IsFinished. The null
			// checks cover the state before any step is current.
			if (this.WizardManager.CurrentStep != null && this.WizardManager.CurrentStep.Id != null && this.WizardManager.CurrentStep.Id.Id == ReportStepId.Id)
			{
				e.CanExecute = true;
			}
			else if (this.WizardManager.IsFinished)
			{
				e.CanExecute = true;
			}
			else
			{
				e.CanExecute = false;
			}
		}

		void WizardManager_CanNextExecute(object sender, WizardCanExecuteEventArgs e)
		{
			// Next, Previous and Cancel are always disabled, so Finish is the only wizard button
			// that can become enabled.
			e.CanExecute = false;
		}

		void WizardManager_CanPreviousExecute(object sender, WizardCanExecuteEventArgs e)
		{
			e.CanExecute = false;
		}

		void WizardManager_CanCancelExecute(object sender, WizardCanExecuteEventArgs e)
		{
			e.CanExecute = false;
		}
		#endregion
	}
}
