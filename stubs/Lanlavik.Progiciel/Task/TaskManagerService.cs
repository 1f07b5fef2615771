// Stand-in for the maker's framework class Lanlavik.Progiciel.Task.TaskManagerService: the task manager's record of the queued
// tasks' statuses and treatment reports, kept in this process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.Progiciel.Data.Treatment;

namespace Lanlavik.Progiciel.Task
{
    public class TaskManagerService
    {
        private static readonly ConcurrentDictionary<Guid, (QueueTaskStatus Status, string Cause)> _statuses = new ConcurrentDictionary<Guid, (QueueTaskStatus, string)>();
        private static readonly ConcurrentDictionary<Guid, (string Comment, TreatmentState State)> _reports = new ConcurrentDictionary<Guid, (string, TreatmentState)>();

        /// <summary>The status last given to a queued task, and why; null when none was given.</summary>
        public static (QueueTaskStatus Status, string Cause)? GetStatus(Guid queueTaskId) => _statuses.TryGetValue(queueTaskId, out var status) ? status : null;

        /// <summary>The status of the queued task (see TaskManagerHelper.GetQueueTaskStatus).</summary>
        public BusinessResult<QueueTaskStatus> GetQueueTaskStatus(Guid queueTaskId)
        {
            return TaskManagerHelper.GetQueueTaskStatus(queueTaskId);
        }

        public BusinessResult UpdateQueueTaskStatus(Guid queueTaskId, QueueTaskStatus status)
        {
            return UpdateQueueTasksStatus(new[] { queueTaskId }, status, null);
        }

        public BusinessResult UpdateQueueTasksStatus(IEnumerable<Guid> queueTasksIds, QueueTaskStatus status)
        {
            return UpdateQueueTasksStatus(queueTasksIds, status, null);
        }

        public BusinessResult UpdateQueueTasksStatus(IEnumerable<Guid> queueTasksIds, QueueTaskStatus status, string updateCause)
        {
            ArgumentNullException.ThrowIfNull(queueTasksIds);
            foreach (Guid id in queueTasksIds)
                _statuses[id] = (status, updateCause);
            return new BusinessResult();
        }

        /// <summary>Records the status of the queued tasks (the connection of the caller's transaction is not needed by the record).</summary>
        public BusinessResult UpdateQueueTasksStatus(IEnumerable<Guid> queueTasksIds, QueueTaskStatus status, string updateCause, ConnectBase connect)
        {
            return UpdateQueueTasksStatus(queueTasksIds, status, updateCause);
        }

        public BusinessResult UpdateTasksTreatmentReport(IEnumerable<Guid> queueTaskIds, string reportComment, TreatmentState treatmentState, ConnectBase connect)
        {
            ArgumentNullException.ThrowIfNull(queueTaskIds);
            foreach (Guid id in queueTaskIds)
                _reports[id] = (reportComment, treatmentState);
            return new BusinessResult();
        }
    }
}
