using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.Progiciel.Task;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Mobility;
using Lanlavik.PV.Common.Task;
using Lanlavik.PV.Core.Sync;
using Lanlavik.PV.Sync;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Mobility.MobileDevice
{
    /// <summary>
    /// A mobile device's synchronisation: the device's folder was sent to the server and its task queued; the manager runs
    /// the task's synchronisation for the device's history (its farm group), then closes the queued task as it ended.
    /// </summary>
    public class MobileDeviceManager : SyncBusinessManagerBase
    {
        /// <summary>The history of the device's synchronisation run (null: none run yet).</summary>
        public SyncDeviceHistory SyncDeviceHistory { get; private set; }

        /// <summary>Runs the queued device synchronisation the parameters (a <see cref="MobileDeviceSyncTaskParameters"/>) name.</summary>
        public override void Execute(TaskPVInstance taskPVInstance, object parameters, BusinessResult businessResult)
        {
            MobileDeviceSyncTaskParameters taskParameters = (MobileDeviceSyncTaskParameters)parameters;

            BusinessResult<SyncDeviceHistoryCollection> histories = ServiceProviderHelper<ISyncDeviceHistoryService>.Instance.LoadSyncParameters(taskParameters.TaskPVInstanceId, Guid.Empty);
            businessResult.Merge(histories);
            SyncDeviceHistory = histories.Value?.FirstOrDefault();
            Synchronization synchronization = null;
            if (SyncDeviceHistory != null && !businessResult.HasViolations())
            {
                synchronization = SyncManager.GetSynchronizations(new List<Guid> { taskParameters.TaskPVId }, businessResult)?.FirstOrDefault();
            }
            if (synchronization == null || businessResult.HasViolations())
            {
                return;
            }

            businessResult.Merge(ServiceProviderHelper<ITaskManagerService>.Instance.UpdateQueueTaskStatus(taskParameters.TaskPVQueueId, QueueTaskStatus.Running));
            DeviceSyncFilter syncFilter = new DeviceSyncFilter
            {
                SyncDeviceHistoryId = SyncDeviceHistory.Id,
                DeviceSyncKind = SyncDeviceHistory.DeviceSyncKind,
                FarmGroupIds = new List<Guid> { SyncDeviceHistory.FolderId }
            };
            SyncManager.Execute(synchronization, syncFilter, businessResult);

            QueueTaskStatus status = businessResult.IsSuccess ? QueueTaskStatus.Finished : QueueTaskStatus.Error;
            businessResult.Merge(ServiceProviderHelper<ITaskManagerService>.Instance.UpdateQueueTasksStatus(new HashSet<Guid> { taskParameters.TaskPVQueueId }, status, BusinessResultManager.GetBusinessResultMessages(businessResult)));
        }
    }

    /// <summary>The queued task of a device's synchronisation: its PV task (the synchronisation), its queue entry and its instance.</summary>
    public class MobileDeviceSyncTaskParameters
    {
        public Guid TaskPVId { get; set; }

        public Guid TaskPVQueueId { get; set; }

        public Guid TaskPVInstanceId { get; set; }
    }
}
