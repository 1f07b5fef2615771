// Stand-in for the maker's framework class Lanlavik.Progiciel.Task.TaskManagerService: the task manager's record of the queued
// tasks' statuses and treatment reports, and of the scheduled task settings (when a task runs), kept in this process.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.Progiciel.Data.Treatment;

namespace Lanlavik.Progiciel.Task
{
    public class TaskManagerService : ITaskManagerService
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

        private static readonly ConcurrentDictionary<Guid, ScheduledTaskSetting> _scheduledTaskSettings = new ConcurrentDictionary<Guid, ScheduledTaskSetting>();
        private static readonly ConcurrentDictionary<Guid, Guid> _queuedScheduledTasks = new ConcurrentDictionary<Guid, Guid>();

        /// <summary>Records a new scheduled task setting (a new id when it has none). The priority given to the task when it
        /// runs out of its schedule is kept on the setting when the setting has none.</summary>
        public BusinessResult AddScheduledTaskSetting(ScheduledTaskSetting scheduledTaskSetting, TaskPriority irregularityToShowPriority = TaskPriority.Normal)
        {
            ArgumentNullException.ThrowIfNull(scheduledTaskSetting);
            if (scheduledTaskSetting.Id == Guid.Empty)
                scheduledTaskSetting.Id = Guid.NewGuid();
            if (!_scheduledTaskSettings.TryAdd(scheduledTaskSetting.Id, scheduledTaskSetting))
            {
                var result = new BusinessResult();
                result.AddError(BusinessErrorKinds.DatabaseRef.PrimaryKeyError, "The scheduled task setting already exists.");
                return result;
            }
            return new BusinessResult();
        }

        /// <summary>Replaces a recorded scheduled task setting; an error when none of its id is recorded.</summary>
        public BusinessResult UpdateScheduledTaskSetting(ScheduledTaskSetting scheduledTaskSetting, TaskPriority irregularityToShowPriority = TaskPriority.Normal)
        {
            ArgumentNullException.ThrowIfNull(scheduledTaskSetting);
            var result = new BusinessResult();
            if (!_scheduledTaskSettings.ContainsKey(scheduledTaskSetting.Id))
                result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, "The scheduled task setting does not exist.");
            else
                _scheduledTaskSettings[scheduledTaskSetting.Id] = scheduledTaskSetting;
            return result;
        }

        /// <summary>Forgets a scheduled task setting and its queued tasks (nothing when none of that id is recorded).</summary>
        public BusinessResult DeleteScheduledTaskSetting(Guid scheduledTaskSettingId)
        {
            _scheduledTaskSettings.TryRemove(scheduledTaskSettingId, out _);
            foreach (var queued in _queuedScheduledTasks.Where(item => item.Value == scheduledTaskSettingId).ToList())
                _queuedScheduledTasks.TryRemove(queued.Key, out _);
            return new BusinessResult();
        }

        /// <summary>Queues a run of a recorded scheduled task setting; the id of the queued task.</summary>
        public BusinessResult<Guid> QueueScheduledTask(Guid scheduledTaskSettingId)
        {
            var result = new BusinessResult<Guid>();
            if (!_scheduledTaskSettings.ContainsKey(scheduledTaskSettingId))
            {
                result.AddError(BusinessErrorKinds.DatabaseRef.SqlExecutionError, "The scheduled task setting does not exist.");
                return result;
            }
            result.Value = Guid.NewGuid();
            _queuedScheduledTasks[result.Value] = scheduledTaskSettingId;
            return result;
        }

        /// <summary>The scheduled task setting a queued task of the domain runs; null (no error) when the queued task is
        /// none of a recorded setting of that domain.</summary>
        public BusinessResult<ScheduledTaskSetting> GetAssociatedScheduledTask(int domainId, Guid queueTaskId)
        {
            var result = new BusinessResult<ScheduledTaskSetting>();
            if (_queuedScheduledTasks.TryGetValue(queueTaskId, out Guid settingId)
                && _scheduledTaskSettings.TryGetValue(settingId, out ScheduledTaskSetting setting)
                && setting.DomainId == domainId)
            {
                result.Value = setting;
            }
            return result;
        }

        /// <summary>Puts the task in the queue at the priority its parameters give (see TaskManagerHelper.AddTaskInQueue); the id
        /// of the queued task.</summary>
        public BusinessResult<Guid> AddTaskInQueue(AddTaskInQueueParameters parameters)
        {
            ArgumentNullException.ThrowIfNull(parameters);
            return TaskManagerHelper.AddTaskInQueue(parameters, parameters.Priority);
        }

        /// <summary>The scheduled task settings of a domain an owner (a user) has, for a client.</summary>
        public BusinessResult<List<ScheduledTaskSetting>> LoadScheduledTaskSettings(int domainId, Guid ownerId, string clientId)
        {
            return new BusinessResult<List<ScheduledTaskSetting>>
            {
                Value = _scheduledTaskSettings.Values.Where(item => item.DomainId == domainId && item.OwnerId == ownerId).ToList()
            };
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
