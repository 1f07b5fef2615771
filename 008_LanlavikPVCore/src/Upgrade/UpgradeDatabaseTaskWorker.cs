/*
 * Runs a database upgrade as a sequence of steps: an optional backup, the upgrade itself and an
 * optional Ferti upgrade. Each step runs on a BackgroundWorker while the calling thread polls
 * until it ends. Each step writes its outcome to the shared _workerResult field, which the
 * launching method then returns, so steps must run one at a time. Execute drives the sequence as a
 * queued task, restores the database directly after an upgrade or Ferti failure, and reports
 * status and message through ITaskManagerService. A command-line switch can remove the backup or
 * Ferti step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Common.Upgrade;
using Lanlavik.Progiciel;
using Lanlavik.Progiciel.Task;
using Lanlavik.ServiceModel;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Upgrade
{
	public class UpgradeDatabaseTaskWorker : ITaskPVManager, IDisposable
	{
		private readonly BackgroundWorker _worker;

		private readonly IUpgradeDatabaseManager _upgradeDatabaseManager;

		private readonly ITaskManagerService _taskManagerService;

		/// <summary>
		/// Steps disabled by the /UpgradeRemoveSteps= command-line switch, read once at
		/// construction.
		/// </summary>
		private readonly UpgradeRemoveSteps _removeSteps;

		/// <summary>
		/// Stays null unless the worker was built in visual mode by the form constructor; all uses
		/// go through null-conditional calls.
		/// </summary>
		private readonly UpgradeDatabaseForm _form;

		private readonly ConfigurationType _configurationType;

		/// <summary>
		/// Written by Worker_DoWork and read by the launching thread after WaitForWorker returns;
		/// it holds only the most recent step's outcome.
		/// </summary>
		private UpgradeResult _workerResult;

        public ConfigurationType CurrentConfigurationType => _configurationType;

        public UpgradeParams UpgradeParams => _upgradeDatabaseManager.UpgradeParams;

        /// <summary>
        /// When true, each worker step loads a deployment configuration before running and reloads
        /// the default one afterwards; the injecting constructor turns this off.
        /// </summary>
        private readonly bool _loadDynamicConfig = true;

		public UpgradeDatabaseTaskWorker()
		{
			_worker = new BackgroundWorker();
			_worker.DoWork += Worker_DoWork;
			_worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
			_taskManagerService = ServiceModel.ServiceProviderHelper<ITaskManagerService>.Instance;
			_upgradeDatabaseManager = new UpgradeDatabaseManager();
			_configurationType = ServiceProvider.Instance.CurrentConfigurationType;
			_removeSteps = GetRemoveSteps();
		}

		/// <summary>
		/// The form is kept only in visual mode, so progress updates and the final close are
		/// skipped otherwise.
		/// </summary>
		public UpgradeDatabaseTaskWorker(UpgradeDatabaseForm form, OrganismMobilityMode currentOrganismMobilityMode)
			: this()
		{
			if (PVContextManager.IsVisualMode)
			{
				_form = form;
			}
			_upgradeDatabaseManager.CurrentOrganismMobilityMode = currentOrganismMobilityMode;
		}

		/// <summary>
		/// Takes its dependencies from the caller instead of the service providers, and does not
		/// switch deployment configuration around steps.
		/// </summary>
		public UpgradeDatabaseTaskWorker(IUpgradeDatabaseManager upgradeDatabaseModule, ITaskManagerService taskManagerService, ConfigurationType configurationType)
		{
			_worker = new BackgroundWorker();
			_worker.DoWork += Worker_DoWork;
			_worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
			_upgradeDatabaseManager = upgradeDatabaseModule;
			_taskManagerService = taskManagerService;
			_loadDynamicConfig = false;
			_configurationType = configurationType;
			_removeSteps = GetRemoveSteps();
        }

		private void UpdateProgressForm(string resourceStringId)
		{
			if (PVContextManager.IsVisualMode)
			{
				_form?.UpdateProgressWindow(resourceStringId);
			}
		}

		/// <summary>
		/// Blocks the caller until the background step finishes. The initial 20 ms sleep gives the
		/// worker time to report busy, then IsBusy is polled every 2 seconds.
		/// </summary>
		private void WaitForWorker()
		{
			Thread.Sleep(20);
			while (_worker.IsBusy)
			{
				Thread.Sleep(2000);
			}
		}

		/// <summary>
		/// CanUpgradeDatabase is 0 when no upgrade is needed, 1 when the user may upgrade and 2
		/// when the database is still in use.
		/// </summary>
		public bool MustDatabaseBeUpgraded()
		{
			return _upgradeDatabaseManager.CanUpgradeDatabase != 0;
		}

		public bool DoUserHaveRightToUpgradeDatabase()
		{
			return _upgradeDatabaseManager.CanUpgradeDatabase == 1;
		}

		public UpgradeResult StartUpgradeDatabase()
		{
			// In case 1 the steps are chained with &&, so a failed step stops the chain. For
			// example, a failed backup leaves _workerResult at BackupDatabaseFailed and the
			// upgrade never starts. If Ferti is removed, the result is the upgrade's own result.
			switch (_upgradeDatabaseManager.CanUpgradeDatabase)
			{
			case 0:
				return UpgradeResult.NoNeedToUpgrade;
			case 1:
				if (PVContextManager.IsVisualMode && !UpgradeDatabaseForm.ConfirmUpgradeDatabase(UpgradeParams.DatabaseVersion, UpgradeParams.DomainName))
				{
					return UpgradeResult.UsedDecisionNoUpgrade;
				}
				if (BackupDatabase() == UpgradeResult.BackupDatabaseSucceeded && LaunchUpgradeDatabase() == UpgradeResult.UpgradeDatabaseSucceeded && !_removeSteps.HasFlag(UpgradeRemoveSteps.Ferti))
				{
					LaunchFertiUpgrade();
				}
				break;
			case 2:
				return UpgradeResult.DatabaseStillUsed;
			}
			return _workerResult;
		}

		private void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				if (_loadDynamicConfig)
				{
					if (_upgradeDatabaseManager.CurrentOrganismMobilityMode == OrganismMobilityMode.Local)
					{
						DynamicDeploymentManager.LoadLocalConfig();
					}
					else
					{
						DynamicDeploymentManager.LoadDefaultConfig();
					}
				}
				// Each case first stores the failure value. If the manager call throws,
				// BackgroundWorker catches the exception and the step still reads as failed.
				switch ((UpgradeWorkStep)e.Argument)
				{
				case UpgradeWorkStep.RestoreDatabase:
					_workerResult = UpgradeResult.RestoreDatabaseFailed;
					_workerResult = (_upgradeDatabaseManager.RestoreDatabase() ? UpgradeResult.RestoreDatabaseSucceeded : UpgradeResult.RestoreDatabaseFailed);
					break;
				case UpgradeWorkStep.BackupDatabase:
					_workerResult = UpgradeResult.BackupDatabaseFailed;
					_workerResult = (_upgradeDatabaseManager.BackupDatabase() ? UpgradeResult.BackupDatabaseSucceeded : UpgradeResult.BackupDatabaseFailed);
					break;
				case UpgradeWorkStep.LaunchUpgradeDatabase:
					_workerResult = UpgradeResult.UpgradeDatabaseFailed;
					_workerResult = (_upgradeDatabaseManager.UpgradeDatabase() ? UpgradeResult.UpgradeDatabaseSucceeded : UpgradeResult.UpgradeDatabaseFailed);
					break;
				case UpgradeWorkStep.LaunchFertiUpgrade:
					_workerResult = UpgradeResult.FertiUpgradeFailed;
					// A successful Ferti upgrade is reported as UpgradeDatabaseSucceeded, so
					// Execute gives it the same message as a plain upgrade.
					_workerResult = (_upgradeDatabaseManager.FertiUpgrade() ? UpgradeResult.UpgradeDatabaseSucceeded : UpgradeResult.FertiUpgradeFailed);
					break;
				}
			}
			finally
			{
				// Runs even when a step throws, so the default configuration is back in place for
				// later code.
				if (_loadDynamicConfig)
				{
					DynamicDeploymentManager.LoadDefaultConfig();
				}
			}
		}

		/// <summary>
		/// Raised after every step, so in visual mode the progress form is closed once each step
		/// finishes.
		/// </summary>
		private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (PVContextManager.IsVisualMode)
			{
				_form?.Close();
			}
		}

		public string GetDatabaseState()
		{
			return _upgradeDatabaseManager.GetDatabaseState();
		}

		internal UpgradeResult RestoreDatabase()
		{
			_worker.RunWorkerAsync(UpgradeWorkStep.RestoreDatabase);
			UpdateProgressForm("Core.Upgrade.UpgradeDatabaseForm.RestoreDatabase");
			WaitForWorker();
			return _workerResult;
		}

		private UpgradeResult BackupDatabase()
		{
			// With Backup removed, no backup runs and success is reported, so the upgrade still
			// starts.
			if ((_removeSteps & UpgradeRemoveSteps.Backup) != UpgradeRemoveSteps.Backup)
			{
				_worker.RunWorkerAsync(UpgradeWorkStep.BackupDatabase);
				UpdateProgressForm("Core.Upgrade.UpgradeDatabaseForm.BackupDatabase");
				WaitForWorker();
				return _workerResult;
			}
			return UpgradeResult.BackupDatabaseSucceeded;
		}

		private UpgradeResult LaunchUpgradeDatabase()
		{
			_worker.RunWorkerAsync(UpgradeWorkStep.LaunchUpgradeDatabase);
			UpdateProgressForm("Core.Upgrade.UpgradeDatabaseForm.ConvertDatabaseTo");
			WaitForWorker();
			return _workerResult;
		}

		private void LaunchFertiUpgrade()
		{
			_worker.RunWorkerAsync(UpgradeWorkStep.LaunchFertiUpgrade);
			UpdateProgressForm("Core.Upgrade.UpgradeDatabaseForm.FertiUpgradeDatabase");
			WaitForWorker();
		}

		/// <summary>
		/// Parses a switch such as "/UpgradeRemoveSteps=backup,Ferti" into Backup | Ferti. Tokens
		/// are matched without regard to case, and unknown tokens are ignored. When no array is
		/// passed, the process arguments are used.
		/// </summary>
		public static UpgradeRemoveSteps GetRemoveSteps(string[] args = null)
		{
			UpgradeRemoveSteps upgradeRemoveSteps = UpgradeRemoveSteps.None;
			if (args == null)
			{
				args = Environment.GetCommandLineArgs();
			}
			// Requires more than one element because the first entry from GetCommandLineArgs is
			// the program itself.
			if (args != null && args.Count() > 1)
			{
				string text = args.FirstOrDefault((string item) => item.Contains("/UpgradeRemoveSteps="));
				if (!string.IsNullOrEmpty(text))
				{
					// Only the text between the first and second '=' is kept. An empty value, as
					// in "/UpgradeRemoveSteps=", removes nothing.
					string text2 = text.Split('=')[1];
					if (string.IsNullOrEmpty(text2))
					{
						return UpgradeRemoveSteps.None;
					}
					string[] array = text2.Split(',');
					foreach (string text3 in array)
					{
						if (text3.ToUpperInvariant() == "BACKUP")
						{
							upgradeRemoveSteps |= UpgradeRemoveSteps.Backup;
						}
						else if (text3.ToUpperInvariant() == "FERTI")
						{
							upgradeRemoveSteps |= UpgradeRemoveSteps.Ferti;
						}
					}
				}
			}
			return upgradeRemoveSteps;
		}

		public void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult)
		{
			QueueTaskStatus queueTaskStatus = QueueTaskStatus.Running;
			string message = string.Empty;
			// Marks the queue entry as Working before the blocking upgrade, so its state is
			// visible while the steps run.
			businessResult.Merge(_taskManagerService.UpdateQueueTaskStatus(taskPVInstance.TaskQueueId, QueueTaskStatus.Working));
			UpgradeResult upgradeResult = StartUpgradeDatabase();
			switch (upgradeResult)
			{
			case UpgradeResult.NoNeedToUpgrade:
				// Both a no-op and a successful upgrade set the entry back to Running rather than
				// Error.
				queueTaskStatus = QueueTaskStatus.Running;
				message = ApplicationResources.Instance.GetString("Common.Upgrade.Message.NoNeedToUpgrade");
				break;
			case UpgradeResult.UpgradeDatabaseSucceeded:
				queueTaskStatus = QueueTaskStatus.Running;
				message = ApplicationResources.Instance.GetString("Common.Upgrade.Message.UpgradeDatabaseSucceeded", UpgradeDatabaseRule.NewMillesime());
				break;
			case UpgradeResult.BackupDatabaseFailed:
				queueTaskStatus = QueueTaskStatus.Error;
				message = ApplicationResources.Instance.GetString("Common.Upgrade.Message.BackupDatabaseFailed");
				break;
			case UpgradeResult.UpgradeDatabaseFailed:
				queueTaskStatus = QueueTaskStatus.Error;
				message = ApplicationResources.Instance.GetString("Common.Upgrade.Message.UpgradeDatabaseFailed", UpgradeDatabaseRule.NewMillesime());
				break;
			case UpgradeResult.FertiUpgradeFailed:
				queueTaskStatus = QueueTaskStatus.Error;
				message = ApplicationResources.Instance.GetString("Common.Upgrade.Message.FertiUpgradeFailed");
				break;
			case UpgradeResult.RestoreDatabaseFailed:
				queueTaskStatus = QueueTaskStatus.Error;
				message = ApplicationResources.Instance.GetString("Common.Upgrade.Message.RestoreDatabaseFailed");
				break;
			case UpgradeResult.UsedDecisionNoUpgrade:
			case UpgradeResult.DatabaseStillUsed:
				queueTaskStatus = QueueTaskStatus.Error;
				message = ApplicationResources.Instance.GetString("Common.Upgrade.Message.CanNotUpgradeDatabase");
				break;
			}
			// Only upgrade and Ferti failures trigger a restore. A failed backup changes nothing,
			// and a refused upgrade never starts one. The restore runs synchronously on the
			// manager, not on the worker, and its outcome text is appended to the failure message.
			if (upgradeResult == UpgradeResult.UpgradeDatabaseFailed || upgradeResult == UpgradeResult.FertiUpgradeFailed)
			{
				if (_upgradeDatabaseManager.RestoreDatabase())
				{
					message += ApplicationResources.Instance.GetString("Common.Upgrade.Message.RestoreDatabaseSucceeded");
				}
				else
				{
					message += ApplicationResources.Instance.GetString("Common.Upgrade.Message.RestoreDatabaseFailed");
				}
			}
			// The final status and message are written once, and the results of both service calls
			// are merged into the caller's businessResult.
			businessResult.Merge(_taskManagerService.UpdateQueueTasksStatus(new HashSet<Guid>(new Guid[1] { taskPVInstance.TaskQueueId }), queueTaskStatus, message));
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the BackgroundWorker is released; the injected manager and services are left to
		/// their owner.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_worker.Dispose();
			}
		}
	}
}
