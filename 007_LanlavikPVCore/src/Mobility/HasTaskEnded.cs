using System.Globalization;
using Lanlavik.Data.Task;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.Progiciel.Task;

namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Service permettant de confirmer si la tâche correspondant à la syncrhonisation est terminée.
	/// Le service vérifie le status pour l'instance d'une tâche retournée par le service GetQueueTaskStatus du service TaskManagerHelper.
	/// </summary>
	public sealed class HasTaskEnded : MobileServiceBase<TaskIdParams, bool>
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

			switch (taskStatus)
			{
				// Schedule is the status of a finished task, so it returns true. Any status other
				// than Schedule and Cancelled returns false.
				case QueueTaskStatus.Schedule:
					return true;

				case QueueTaskStatus.Cancelled:
					// A cancelled sync is reported as an error: P0041 with the history label, or
					// P004 alone when no label is found.
					var message = this.CheckBr(SyncDeviceHistoryService.GetSyncHistoryCurrentSyncLabel(param.TaskPVInstanceId), SmartphoneErrorCode.P004);
					if (string.IsNullOrEmpty(message))
					{
						throw InternalServerError(SmartphoneErrorCode.P004);
					}

					throw InternalServerError(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", SmartphoneErrorCode.P0041, message));
			}

			return false;
		}
	}
}
