/*
 * Reports the sync state of a queued task instance to a mobile client. After token authentication
 * it reads the queue status, derives started and ended flags, and for a running or cancelled task
 * reads the current step and percentage from the sync history. A cancelled task never returns a
 * result; it ends in an exception carrying an error code.
 */
using System;
using System.Globalization;
using static Lanlavik.ApplicationResources;
using Lanlavik.Data.Task;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.Progiciel.Task;

namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Service permettant de retourner le statut de synchronisation pour l'instance d'une tâche.
	/// </summary>
	public sealed class GetSyncState : MobileServiceBase<GetSyncStateParams, GetSyncStateResult>
	{
		/// <summary>
		/// Exécution du service
		/// </summary>
		/// <param name="param">Id d'une tâche</param>
		public override GetSyncStateResult Run(GetSyncStateParams param)
		{
			// Base
			AfterTokenAuthentication();

			// CheckBr throws if the status lookup fails, so taskState holds a real status from
			// here on.
			var taskState = this.CheckBr(TaskManagerHelper.GetQueueTaskStatus(param.TaskPVInstanceId));

			// Schedule and Cancelled count as both started and ended, InProgress as started only;
			// Ready and Waiting set both flags false.
			GetSyncStateResult result = new GetSyncStateResult
			{
				TaskState = (int)taskState,
				HasTaskStarted = taskState == QueueTaskStatus.InProgress || taskState == QueueTaskStatus.Schedule || taskState == QueueTaskStatus.Cancelled,
				HasTaskEnded = taskState == QueueTaskStatus.Schedule || taskState == QueueTaskStatus.Cancelled,
			};

			// Schedule is excluded, so only InProgress and Cancelled tasks read the sync history.
			if (result.HasTaskStarted && taskState != QueueTaskStatus.Schedule)
			{
				Tuple<string, int?> syncHistoryState = this.CheckBr(SyncDeviceHistoryService.GetSyncHistoryState(param.TaskPVInstanceId));
				if (syncHistoryState == null)
				{
					throw InternalServerError(string.Empty);
				}

				// JSON conversion steps are replaced by localized messages; any other step label
				// is passed through as stored.
				if (syncHistoryState.Item1.StartsWith("ConvertJsonToPCFormat"))
				{
					result.SyncCurrentStep = ApplicationResourcesCore.Instance.GetString("Core.Mobility.MobileDevice.Message.JsonReading");
				}
				else if (syncHistoryState.Item1.StartsWith("ConvertPCFormatToJson"))
				{
					result.SyncCurrentStep = ApplicationResourcesCore.Instance.GetString("Core.Mobility.MobileDevice.Message.JsonWriting");
				}
				else
				{
					result.SyncCurrentStep = syncHistoryState.Item1;
				}

				result.SyncCurrentPercent = syncHistoryState.Item2;

				// A cancellation is raised as an error: P004 when no step is known, otherwise
				// P0041 and the raw step label joined by an underscore.
				if (taskState == QueueTaskStatus.Cancelled)
				{
					if (string.IsNullOrEmpty(result.SyncCurrentStep))
					{
						throw InternalServerError(SmartphoneErrorCode.P004);
					}

					throw InternalServerError(string.Format(CultureInfo.InvariantCulture, "{0}_{1}", SmartphoneErrorCode.P0041, syncHistoryState.Item1));
				}
			}

			return result;
		}
	}
}
