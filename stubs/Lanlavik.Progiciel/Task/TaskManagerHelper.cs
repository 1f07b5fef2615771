// Stand-in for the maker's framework class Lanlavik.Progiciel.Task.TaskManagerHelper: hands tasks and schedules to the task manager (kept in this process).
using System;
using System.Collections.Concurrent;
using Lanlavik.Data;
using Lanlavik.Data.Task;

namespace Lanlavik.Progiciel.Task
{
    public static class TaskManagerHelper
    {
        private static readonly ConcurrentQueue<TaskDescription> _queue = new ConcurrentQueue<TaskDescription>();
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
