// Stand-in for the maker's framework class Lanlavik.Progiciel.Task.TaskManagerHelper: hands tasks and schedules to the task manager (kept in this process).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Task;

namespace Lanlavik.Progiciel.Task
{
    public static class TaskManagerHelper
    {
        private static readonly ConcurrentQueue<TaskDescription> _queue = new ConcurrentQueue<TaskDescription>();
        private static readonly Dictionary<Guid, AddTaskInQueueParameters> _inQueue = new Dictionary<Guid, AddTaskInQueueParameters>();
        private static readonly ConcurrentDictionary<Guid, ScheduledTaskSetting> _schedules = new ConcurrentDictionary<Guid, ScheduledTaskSetting>();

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
    }
}
