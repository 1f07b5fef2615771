using System.Linq;
using static Lanlavik.ApplicationResources;
using Lanlavik.Data.Task;
using Lanlavik.IC.Common;
using Lanlavik.IC.Common.Linq;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.Progiciel.Task;

namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Service permettant d'annuler la synchronisation pour l'instance d'une tâche.
	/// Le service vérifie si la synchronisation pour l'instance de la tâche est en cours d'exécution.
	/// Si oui, alors le status de la synchronisation est actualisé à Annulé.
	/// </summary>
	public sealed class FailSyncTask : MobileServiceBase<TaskIdParams, bool>
	{
		/// <summary>
		/// Exécution du service
		/// </summary>
		/// <param name="param">Id d'une tâche</param>
		public override bool Run(TaskIdParams param)
		{
			// Base
			AfterTokenAuthentication();

			// Récupération du status de la tâche
			var taskStatus = this.CheckBr(TaskManagerHelper.GetQueueTaskStatus(param.TaskPVInstanceId));

			// Only a sync that is Ready, InProgress or Waiting gets moved to Cancelled; any other
			// status is left as it is.
			switch (taskStatus)
			{
				case QueueTaskStatus.Ready:
				case QueueTaskStatus.InProgress:
				case QueueTaskStatus.Waiting:
					this.CheckBr(new TaskManagerService().UpdateQueueTasksStatus(param.TaskPVInstanceId.Yield().ToList(), QueueTaskStatus.Cancelled, ApplicationResourcesCore.Instance.GetString("Sync.Message.TaskSmartphoneCancel")));
					break;
			}

			// The result is true even when the status was not changed, so a repeated cancel
			// request does not fail.
			return true;
		}
	}
}
