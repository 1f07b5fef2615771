using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.Progiciel.Data.Treatment;

namespace Lanlavik.PV.Common.Task
{
    /// <summary>
    /// Contract of the task service (TaskPVManagerService): the task log ("tableau de suivi") and its technical,
    /// business and synthetic entries; the status and report of the queued tasks.
    /// </summary>
    public interface ITaskPVManagerService
    {
        void AddTaskPVLog(Guid taskPVInstanceId, Guid taskPVLogId, DateTime dateLog, out BusinessResult businessResult);

        void AddTaskPVTechnicalLogging(List<TaskPVTechnicalLogging> technicalInfos, out BusinessResult businessResult);

        void SaveTaskPVBusinessLoggings(List<TaskPVBusinessLogging> businessInfos, out BusinessResult businessResult);

        BusinessResult SaveTaskPVBusinessSyntheticLoggings(TaskPVBusinessSyntheticLoggingCollection businessSyntheticInfos);

        BusinessResult<TaskPVTechnicalLoggingCollection> LoadTaskPVTechnicalLogs(Guid taskPVLogId);

        BusinessResult<List<TaskPVBusinessLogging>> LoadTaskPVBusinessLogs(Guid taskPVLogId, ConnectBase connect = null);

        BusinessResult<TaskPV> GetTaskPV(Guid taskPVId);

        BusinessResult<Guid> GetLastExecuteTaskId(TaskPVKind taskPVKind);

        BusinessResult<Guid> AddTaskPVInstance(TaskPVInstance taskPVInstance);

        BusinessResult<Guid> GetDomainTaskId(TaskPVKind taskPVKind);

        BusinessResult<Guid> GetLanlavikDomainTaskId(TaskPVKind taskPVKind);

        BusinessResult<List<Lanlavik.PV.Common.Import.TaskPVLog>> LoadTaskPVLogs(Guid taskPVId, ConnectBase connect = null);

        BusinessResult<List<Guid>> LoadTaskPVLogIds(Guid taskPVId);

        BusinessResult<Guid> AddTaskInQueue(int domainId, TaskPVInstance taskPVInstance, string dataSetLabel);

        BusinessResult<Guid> AddTaskInQueue(int domainId, TaskPVInstance taskPVInstance, string dataSetLabel, TaskPriority taskPriority);

        BusinessResult<Guid> AddTaskInQueue(Threshold.ThresholdConcept thresholdConcept, TaskPVKind taskPVKind, TaskPriority priority, Guid folderId, out Sync.SyncTaskDecline taskDecline);

        BusinessResult<int> KillSyncTask(bool onlyUser);

        /// <summary>Sets the status of a queued task.</summary>
        BusinessResult UpdateQueueTaskStatus(Guid queueTaskId, QueueTaskStatus status);

        /// <summary>Sets the status of queued tasks.</summary>
        BusinessResult UpdateQueueTasksStatus(IEnumerable<Guid> queueTasksIds, QueueTaskStatus status);

        /// <summary>Sets the status of queued tasks, with the cause of the change.</summary>
        BusinessResult UpdateQueueTasksStatus(IEnumerable<Guid> queueTasksIds, QueueTaskStatus status, string updateCause);

        /// <summary>Writes a report and a final state in the execution records of queued tasks.</summary>
        BusinessResult UpdateTasksTreatmentReport(IEnumerable<Guid> queueTaskIds, string reportComment, TreatmentState treatmentState);
    }
}
