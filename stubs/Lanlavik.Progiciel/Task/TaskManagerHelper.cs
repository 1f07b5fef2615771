// Stand-in for the maker's framework class Lanlavik.Progiciel.Task.TaskManagerHelper: hands tasks and schedules to the task manager (kept in this process).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.Progiciel.Data;

namespace Lanlavik.Progiciel.Task
{
    public static class TaskManagerHelper
    {
        private static readonly ConcurrentQueue<TaskDescription> _queue = new ConcurrentQueue<TaskDescription>();
        private static readonly Dictionary<Guid, AddTaskInQueueParameters> _inQueue = new Dictionary<Guid, AddTaskInQueueParameters>();
        private static readonly ConcurrentDictionary<Guid, ScheduledTaskSetting> _schedules = new ConcurrentDictionary<Guid, ScheduledTaskSetting>();
        private static readonly ConcurrentDictionary<Guid, ScheduledTaskSetting> _maintenance = new ConcurrentDictionary<Guid, ScheduledTaskSetting>();

        /// <summary>The tasks queued so far, in order.</summary>
        public static TaskDescription[] QueuedTasks => _queue.ToArray();

        /// <summary>Queues the task for the task manager.</summary>
        public static BusinessResult AddTask(TaskDescription taskDescription)
        {
            if (taskDescription == null)
                throw new ArgumentNullException(nameof(taskDescription));
            _queue.Enqueue(taskDescription);
            return new BusinessResult();
        }

        /// <summary>
        /// Puts the task in the queue and gives its queue id; refused (AlreadyInQueueError) while the same task is queued
        /// for the same domain and token.
        /// </summary>
        public static BusinessResult<Guid> AddTaskInQueue(AddTaskInQueueParameters parameters, TaskPriority priority)
        {
            ArgumentNullException.ThrowIfNull(parameters);
            var result = new BusinessResult<Guid>();
            parameters.Priority = priority;
            lock (_inQueue)
            {
                if (_inQueue.Values.Any(p => p.TaskId == parameters.TaskId && p.DomainId == parameters.DomainId && p.Token == parameters.Token))
                {
                    result.AddError(FrameworkBusinessErrorKinds.TaskRef.AlreadyInQueueError, "Task.AlreadyInQueue");
                    return result;
                }
                result.Value = Guid.NewGuid();
                _inQueue[result.Value] = parameters;
            }
            return result;
        }

        /// <summary>
        /// The status of a queued task: the one the task manager last recorded for it, else Waiting while it is queued; an
        /// error (QueueTaskNotFound) for an id never queued.
        /// </summary>
        public static BusinessResult<QueueTaskStatus> GetQueueTaskStatus(Guid queueTaskId)
        {
            var result = new BusinessResult<QueueTaskStatus>();
            (QueueTaskStatus Status, string Cause)? recorded = TaskManagerService.GetStatus(queueTaskId);
            if (recorded.HasValue)
            {
                result.Value = recorded.Value.Status;
                return result;
            }
            lock (_inQueue)
            {
                if (_inQueue.ContainsKey(queueTaskId))
                {
                    result.Value = QueueTaskStatus.Waiting;
                    return result;
                }
            }
            result.AddError(FrameworkBusinessErrorKinds.TaskRef.QueueTaskNotFound, "Task.QueueTaskNotFound");
            return result;
        }

        /// <summary>Records (or replaces) the schedule of a task with the given priority.</summary>
        public static BusinessResult AddScheduledTaskSetting(ScheduledTaskSetting scheduledTask, TaskPriority priority, ConnectBase connect)
        {
            if (scheduledTask == null)
                throw new ArgumentNullException(nameof(scheduledTask));
            scheduledTask.Priority = priority;
            if (scheduledTask.Id == Guid.Empty)
                scheduledTask.Id = Guid.NewGuid();
            _schedules[scheduledTask.Id] = scheduledTask;
            return new BusinessResult();
        }

        /// <summary>
        /// The schedules recorded for a domain: those of one task when a task id is given, of one token when a token is given
        /// (Guid.Empty and an empty token: all of the domain's).
        /// </summary>
        public static BusinessResult<List<ScheduledTaskSetting>> LoadScheduledTaskSettings(int domainId, Guid taskId, string token, Connect connect)
        {
            return new BusinessResult<List<ScheduledTaskSetting>>
            {
                Value = _schedules.Values.Where(s => s.DomainId == domainId && (taskId == Guid.Empty || s.TaskId == taskId)
                                                     && (string.IsNullOrEmpty(token) || s.Token == token)).ToList()
            };
        }

        /// <summary>Removes a recorded schedule; an id never recorded removes nothing.</summary>
        public static BusinessResult DeleteScheduledTaskSetting(Guid scheduledTaskSettingId, Connect connect)
        {
            _schedules.TryRemove(scheduledTaskSettingId, out _);
            _maintenance.TryRemove(scheduledTaskSettingId, out _);
            return new BusinessResult();
        }

        /// <summary>Records the schedules, each with its own priority; gives the tasks scheduled.</summary>
        public static BusinessResult<IEnumerable<ScheduledTask>> ScheduleTasks(IEnumerable<ScheduledTaskSetting> scheduledTasks)
        {
            ArgumentNullException.ThrowIfNull(scheduledTasks);
            var result = new BusinessResult<IEnumerable<ScheduledTask>>();
            var scheduled = new List<ScheduledTask>();
            foreach (ScheduledTaskSetting setting in scheduledTasks)
            {
                result.Merge(AddScheduledTaskSetting(setting, setting.Priority, null));
                scheduled.Add(new ScheduledTask { ScheduledTaskSettingId = setting.Id, TaskId = setting.TaskId, DomainId = setting.DomainId, NextExecutionDate = setting.BeginDate });
            }
            result.Value = scheduled;
            return result;
        }

        /// <summary>Marks a recorded schedule as a maintenance task (run while the domain is closed to its users).</summary>
        public static BusinessResult AddMaintenanceTask(ScheduledTaskSetting scheduledTask)
        {
            ArgumentNullException.ThrowIfNull(scheduledTask);
            _maintenance[scheduledTask.Id] = scheduledTask;
            return new BusinessResult();
        }
    }
}
