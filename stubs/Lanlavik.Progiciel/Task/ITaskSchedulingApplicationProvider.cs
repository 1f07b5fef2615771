// Stand-in for the maker's framework interface Lanlavik.Progiciel.Task.ITaskSchedulingApplicationProvider: the tasks an
// application lets its users schedule, and how it schedules them.
using System;
using System.Collections.Generic;
using Lanlavik.Data;

namespace Lanlavik.Progiciel.Task
{
    public interface ITaskSchedulingApplicationProvider
    {
        /// <summary>The date the task is scheduled at, from the date asked for.</summary>
        DateTime GetDateTime(DateTime dateTime, Guid taskId);

        /// <summary>Schedules the task asked for.</summary>
        BusinessResult<IEnumerable<ScheduledTask>> CreateScheduling(Scheduling planificationRequest);

        /// <summary>The tasks that can be scheduled.</summary>
        BusinessResult<IEnumerable<SchedulableTask>> GetSchedulableTasks();

        /// <summary>The report of a queued run of a scheduled task.</summary>
        BusinessResult<TaskReport> GetScheduledTaskReport(int domainId, Guid queueTaskIdAssociatedToAScheduledTask);
    }
}
